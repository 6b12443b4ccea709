/* Stand-in for the scanner's native library NBioScan.dll: a plain simulation that lets the wrapper run without the device. */
/*
 * Built into libNBioScan.so, which Mono loads for DllImport("NBioScan.dll"). It exports only what
 * the wrapper's methods call. The finger on the sensor is the 8-bit binary PGM (P5) file named by
 * NBIOSCAN_FINGER, read at each call; no variable or no file means no finger. Every rule here is
 * the stand-in's own.
 */
#include <errno.h>
#include <math.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

/* Codes of NBioScan.Error */
#define ERR_NONE						0x0000
#define ERR_INVALID_HANDLE				0x0001
#define ERR_INVALID_PARAM				0x0002
#define ERR_OUT_OF_MEMORY				0x0003
#define ERR_INVALID_STRUCT_TYPE			0x0006
#define ERR_INVALID_DEFAULT_TIMEOUT		0x0007
#define ERR_INVALID_CAPTURE_QUALITY		0x0008
#define ERR_INVALID_TEMPLATE_TYPE		0x001A
#define ERR_INVALID_CPATURE_OPTION		0x001B
#define ERR_INVALID_COMPOSE_TYPE		0x001C
#define ERR_DEVICE_ALREADY_OPENED		0x0101
#define ERR_INVALID_DEVICE_ID			0x0102
#define ERR_WRONG_DEVICE_ID				0x0103
#define ERR_DEVICE_NOT_OPENED			0x0105
#define ERR_DEVICE_BRIGHTNESS			0x0107
#define ERR_DEVICE_CONTRAST				0x0108
#define ERR_NOT_SUPPORT_AUTOON			0x010A
#define ERR_CAPTURE_TIMEOUT				0x010C
#define ERR_CAPTURE_FAIL				0x010E
#define ERR_EXTRACTION_FAIL				0x0200
#define ERR_VERIFICATION_FAIL			0x0201
#define ERR_SEGMENT_NO_FINGER			0x0202

#define DEVICE_ID_NONE					0x0000
#define DEVICE_ID_AUTO					0x00FF
#define VALUE_DEFAULT					0xFFFFFFFF
#define TIMEOUT_NO_TIMEOUT				0x0000FFFF
#define CF_ROLL_SINGLE					0
#define COMPOSE_START					100
#define COMPOSE_ING						62
#define USER_STOP						1
#define MAX_REGION						10
#define GRID							16
#define TEMPLATE_LENGTH					(1 + GRID * GRID)

/* Mirrors of the wrapper's structures, field for field */
typedef struct { uint32_t Major, Minor; } NBioScan_VERSION;

typedef struct
{
	uint32_t StructureType, DefaultTimeout, CaptureImageQuality, RollPriviewStopQuality, RollComposeType, CheckSensorNoiseLevel;
} NBioScan_INIT_INFO_0;

typedef struct
{
	int16_t NameID;
	uint16_t Instance;
	char Name[64], Description[256], Dll[64], Sys[64];
	int32_t bSupportAutoOn, bSupportRoll;
	uint32_t Brightness, Contrast, Gain;
} NBioScan_DEVICE_INFO_EX;

typedef struct
{
	uint32_t StructureType, ImageFlatWidth, ImageFlatHeight, ImageRollWidth, ImageRollHeight;
	int32_t bSupportAutoOn, bSupportRoll;
	uint32_t Brightness, Contrast, Gain;
} NBioScan_DEVICE_INFO_0;

typedef struct { uint32_t Width, Height; int32_t CFType; uint8_t *Image; } NBioScan_CAPTURED_IMAGE;
typedef struct { uint32_t DeviceError, Quality; uint8_t *Image; } NBioScan_CAPTURE_CALLBACK_PARAM;
typedef uint32_t (*NBioScan_CAPTURE_CALLBACK)(NBioScan_CAPTURE_CALLBACK_PARAM *pParam, void *pUserParam);

typedef struct
{
	void *FingerDrawWnd;
	uint32_t TimeOut, ImageQuality, RollPreviewStopQuality;
	int32_t CFType;
	NBioScan_CAPTURE_CALLBACK CallBackFunction;
	void *UserParam;
} NBioScan_CAPTURE_OPTION;

typedef struct { int32_t TemplateType; int32_t FingerID[10]; } NBioScan_PROCESS_OPTION;
typedef struct { int32_t FingerID; uint32_t Length; uint8_t *Data; } NBioScan_TEMPLATE_DATA;
typedef struct { int32_t TemplateType; uint8_t TemplateCount; NBioScan_TEMPLATE_DATA *TemplateData; } NBioScan_TEMPLATES_DATA;
typedef struct { int32_t TopLeft[2], TopRight[2], BottomLeft[2], BottomRight[2]; } NBioScan_SEGMENT_EDGE_PT;
typedef struct { NBioScan_SEGMENT_EDGE_PT EdgePoint; uint32_t ImageWidth, ImageHeight; uint8_t *Image; } NBioScan_SEGMENT_IMAGE;
typedef struct { uint8_t ImageCount; NBioScan_SEGMENT_IMAGE *SegmentImages; } NBioScan_SEGMENT_IMAGES;
typedef struct { uint8_t StructureType, FingerCount, Quality[10]; } NBioScan_QUALITY_INFO_0;

/* The two simulated scanners: the first rolls and senses a finger by itself, the second is flat-only. */
#define DEVICE_COUNT 2
static const struct
{
	int16_t NameID;
	uint16_t Instance;
	const char *Name, *Description;
	uint32_t FlatWidth, FlatHeight, RollWidth, RollHeight;
	int32_t bSupportAutoOn, bSupportRoll;
} DEVICES[DEVICE_COUNT] =
{
	{ 0x02, 1, "Simulated roll scanner", "Stand-in scanner with roll capture and auto-on", 400, 500, 800, 750, 1, 1 },
	{ 0x03, 1, "Simulated flat scanner", "Stand-in scanner with flat capture only", 400, 500, 0, 0, 0, 0 },
};

/* What a handle points to */
typedef struct
{
	NBioScan_INIT_INFO_0 InitInfo;
	int nOpened;								/* index of the open scanner, -1 for none */
	uint32_t Brightness[DEVICE_COUNT], Contrast[DEVICE_COUNT], Gain[DEVICE_COUNT];
	uint8_t Memory[256];
	int16_t DeviceID[DEVICE_COUNT];				/* the arrays EnumerateDevice hands out */
	NBioScan_DEVICE_INFO_EX DeviceInfoEx[DEVICE_COUNT];
} STATE;

typedef struct { int x0, y0, x1, y1; } REGION;

static int16_t device_id(int i)
{
	return (int16_t)(DEVICES[i].NameID + (DEVICES[i].Instance << 8));
}

/* The finger file, opened; NULL when there is no finger. */
static FILE *open_finger(void)
{
	const char *path = getenv("NBIOSCAN_FINGER");
	return path ? fopen(path, "rb") : NULL;
}

/* Reads the finger file into a new pixel buffer; NULL when there is no finger. */
static uint8_t *read_finger(uint32_t *pWidth, uint32_t *pHeight)
{
	FILE *f = open_finger();
	uint8_t *pixels = NULL;
	unsigned w, h, maxval;
	int c;

	if (!f)
		return NULL;
	if (fgetc(f) == 'P' && fgetc(f) == '5')
	{
		unsigned *fields[3] = { &w, &h, &maxval };
		int ok = 1;
		for (int i = 0; i < 3 && ok; i++)
		{
			while ((c = fgetc(f)) == '#' || (c != EOF && c <= ' '))
				if (c == '#')
					while ((c = fgetc(f)) != EOF && c != '\n')
						;
			ok = c != EOF && ungetc(c, f) != EOF && fscanf(f, "%u", fields[i]) == 1;
		}
		if (ok && fgetc(f) != EOF && w > 0 && h > 0 && maxval > 0 && maxval < 256 && (pixels = malloc((size_t)w * h)) != NULL)
		{
			if (fread(pixels, 1, (size_t)w * h, f) == (size_t)w * h)
			{
				*pWidth = w;
				*pHeight = h;
			}
			else
			{
				free(pixels);
				pixels = NULL;
			}
		}
	}
	fclose(f);
	return pixels;
}

/* Quality 0-100 of a rectangle: the spread (standard deviation) of its grey values. */
static uint32_t quality(const uint8_t *image, uint32_t width, int x0, int y0, int x1, int y1)
{
	double sum = 0, sum2 = 0, n = (double)(x1 - x0 + 1) * (y1 - y0 + 1), q;

	for (int y = y0; y <= y1; y++)
		for (int x = x0; x <= x1; x++)
		{
			sum += image[(size_t)y * width + x];
			sum2 += (double)image[(size_t)y * width + x] * image[(size_t)y * width + x];
		}
	q = sqrt(fmax(0, sum2 / n - (sum / n) * (sum / n))) * 100.0 / 127.5;
	return q > 100 ? 100 : (uint32_t)(q + 0.5);
}

/* Finger regions: runs of columns holding dark pixels, each with its bounding box. */
static int find_regions(const NBioScan_CAPTURED_IMAGE *img, REGION *regions)
{
	int count = 0;
	REGION *r = NULL;

	for (int x = 0; x < (int)img->Width; x++)
	{
		int top = -1, bottom = -1;
		for (int y = 0; y < (int)img->Height; y++)
			if (img->Image[(size_t)y * img->Width + x] < 128)
			{
				if (top < 0)
					top = y;
				bottom = y;
			}
		if (top < 0)
			r = NULL;
		else if (r)
		{
			r->x1 = x;
			r->y0 = top < r->y0 ? top : r->y0;
			r->y1 = bottom > r->y1 ? bottom : r->y1;
		}
		else if (count < MAX_REGION)
		{
			r = &regions[count++];
			*r = (REGION){ x, top, x, bottom };
		}
		else
			break;
	}
	return count;
}

/* Feature block of a region: the template type, then a GRID x GRID grid of block means. */
static void extract(const NBioScan_CAPTURED_IMAGE *img, const REGION *r, int32_t type, uint8_t *data)
{
	int w = r->x1 - r->x0 + 1, h = r->y1 - r->y0 + 1;

	data[0] = (uint8_t)type;
	for (int gy = 0; gy < GRID; gy++)
		for (int gx = 0; gx < GRID; gx++)
		{
			int xa = r->x0 + gx * w / GRID, xb = r->x0 + ((gx + 1) * w + GRID - 1) / GRID;
			int ya = r->y0 + gy * h / GRID, yb = r->y0 + ((gy + 1) * h + GRID - 1) / GRID;
			unsigned long sum = 0, n = 0;
			for (int y = ya; y < yb; y++)
				for (int x = xa; x < xb; x++, n++)
					sum += img->Image[(size_t)y * img->Width + x];
			data[1 + gy * GRID + gx] = (uint8_t)(sum / n);
		}
}

/* Score 0-100 (normalized correlation of the block means) and the number of cells that agree. */
static int32_t match(const uint8_t *a, const uint8_t *b, int32_t *pnHitNumber)
{
	double ma = 0, mb = 0, sab = 0, saa = 0, sbb = 0;
	int32_t hits = 0;

	for (int i = 1; i < TEMPLATE_LENGTH; i++)
	{
		ma += a[i];
		mb += b[i];
		hits += abs(a[i] - b[i]) < 16;
	}
	ma /= GRID * GRID;
	mb /= GRID * GRID;
	for (int i = 1; i < TEMPLATE_LENGTH; i++)
	{
		sab += (a[i] - ma) * (b[i] - mb);
		saa += (a[i] - ma) * (a[i] - ma);
		sbb += (b[i] - mb) * (b[i] - mb);
	}
	if (pnHitNumber)
		*pnHitNumber = hits;
	if (saa == 0 || sbb == 0)
		return memcmp(a + 1, b + 1, GRID * GRID) == 0 ? 100 : 0;
	return sab <= 0 ? 0 : (int32_t)(100.0 * sab / sqrt(saa * sbb) + 0.5);
}

/* Template types ANSI, ISO, MAX400 and MAX600 */
static int valid_type(int32_t type)
{
	return type >= 0 && type <= 3;
}

static int valid_template(int32_t type, const NBioScan_TEMPLATE_DATA *t)
{
	return t && t->Data && t->Length == TEMPLATE_LENGTH && valid_type(type);
}

static double now_ms(void)
{
	struct timespec ts;
	clock_gettime(CLOCK_MONOTONIC, &ts);
	return ts.tv_sec * 1000.0 + ts.tv_nsec / 1e6;
}

/* Index of the scanner that a device call names: AUTO or the open scanner's ID. */
static uint32_t opened_device(STATE *h, int16_t nDeviceID, int *pIndex)
{
	if (!h)
		return ERR_INVALID_HANDLE;
	if (h->nOpened < 0)
		return ERR_DEVICE_NOT_OPENED;
	if (nDeviceID != DEVICE_ID_AUTO && nDeviceID != device_id(h->nOpened))
		return ERR_WRONG_DEVICE_ID;
	*pIndex = h->nOpened;
	return ERR_NONE;
}

uint32_t NBioScan_Init(STATE **phNBioScan)
{
	STATE *h;

	if (!phNBioScan)
		return ERR_INVALID_PARAM;
	if ((h = calloc(1, sizeof(STATE))) == NULL)
		return ERR_OUT_OF_MEMORY;
	h->InitInfo = (NBioScan_INIT_INFO_0){ 0, 10000, 40, 30, 0, 0 };
	h->nOpened = -1;
	for (int i = 0; i < DEVICE_COUNT; i++)
	{
		h->Brightness[i] = h->Contrast[i] = h->Gain[i] = 50;
		h->DeviceID[i] = device_id(i);
	}
	*phNBioScan = h;
	return ERR_NONE;
}

uint32_t NBioScan_Terminate(STATE **phNBioScan)
{
	if (!phNBioScan || !*phNBioScan)
		return ERR_INVALID_HANDLE;
	free(*phNBioScan);
	*phNBioScan = NULL;
	return ERR_NONE;
}

uint32_t NBioScan_GetVersion(STATE *h, NBioScan_VERSION *pVersion)
{
	if (!h)
		return ERR_INVALID_HANDLE;
	if (!pVersion)
		return ERR_INVALID_PARAM;
	*pVersion = (NBioScan_VERSION){ 1, 0 };
	return ERR_NONE;
}

uint32_t NBioScan_GetInitInfo(STATE *h, uint8_t nStructureType, NBioScan_INIT_INFO_0 *pInitInfo)
{
	if (!h)
		return ERR_INVALID_HANDLE;
	if (nStructureType != 0)
		return ERR_INVALID_STRUCT_TYPE;
	if (!pInitInfo)
		return ERR_INVALID_PARAM;
	*pInitInfo = h->InitInfo;
	return ERR_NONE;
}

uint32_t NBioScan_SetInitInfo(STATE *h, uint8_t nStructureType, const NBioScan_INIT_INFO_0 *pInitInfo)
{
	if (!h)
		return ERR_INVALID_HANDLE;
	if (nStructureType != 0)
		return ERR_INVALID_STRUCT_TYPE;
	if (!pInitInfo)
		return ERR_INVALID_PARAM;
	if (pInitInfo->DefaultTimeout == 0)
		return ERR_INVALID_DEFAULT_TIMEOUT;
	if (pInitInfo->CaptureImageQuality > 100)
		return ERR_INVALID_CAPTURE_QUALITY;
	if (pInitInfo->RollComposeType > 1)
		return ERR_INVALID_COMPOSE_TYPE;
	h->InitInfo = *pInitInfo;
	return ERR_NONE;
}

uint32_t NBioScan_EnumerateDevice(STATE *h, uint32_t *pNumDevice, int16_t **ppDeviceID, NBioScan_DEVICE_INFO_EX **ppDeviceInfoEx)
{
	if (!h)
		return ERR_INVALID_HANDLE;
	if (!pNumDevice || !ppDeviceID || !ppDeviceInfoEx)
		return ERR_INVALID_PARAM;
	for (int i = 0; i < DEVICE_COUNT; i++)
	{
		NBioScan_DEVICE_INFO_EX *e = &h->DeviceInfoEx[i];
		memset(e, 0, sizeof(*e));
		e->NameID = DEVICES[i].NameID;
		e->Instance = DEVICES[i].Instance;
		snprintf(e->Name, sizeof(e->Name), "%s", DEVICES[i].Name);
		snprintf(e->Description, sizeof(e->Description), "%s", DEVICES[i].Description);
		snprintf(e->Dll, sizeof(e->Dll), "libNBioScan.so");
		e->bSupportAutoOn = DEVICES[i].bSupportAutoOn;
		e->bSupportRoll = DEVICES[i].bSupportRoll;
		e->Brightness = h->Brightness[i];
		e->Contrast = h->Contrast[i];
		e->Gain = h->Gain[i];
	}
	*pNumDevice = DEVICE_COUNT;
	*ppDeviceID = h->DeviceID;
	*ppDeviceInfoEx = h->DeviceInfoEx;
	return ERR_NONE;
}

uint32_t NBioScan_OpenDevice(STATE *h, int16_t nDeviceID)
{
	if (!h)
		return ERR_INVALID_HANDLE;
	if (h->nOpened >= 0)
		return ERR_DEVICE_ALREADY_OPENED;
	for (int i = 0; i < DEVICE_COUNT; i++)
		if (nDeviceID == DEVICE_ID_AUTO || nDeviceID == device_id(i))
		{
			h->nOpened = i;
			return ERR_NONE;
		}
	return ERR_INVALID_DEVICE_ID;
}

uint32_t NBioScan_CloseDevice(STATE *h, int16_t nDeviceID)
{
	int i;
	uint32_t ret = opened_device(h, nDeviceID, &i);

	if (ret == ERR_NONE)
		h->nOpened = -1;
	return ret;
}

int16_t NBioScan_GetOpenedDeviceID(STATE *h)
{
	return (h && h->nOpened >= 0) ? device_id(h->nOpened) : DEVICE_ID_NONE;
}

uint32_t NBioScan_GetDeviceInfo(STATE *h, int16_t nDeviceID, uint8_t nStructureType, NBioScan_DEVICE_INFO_0 *pDeviceInfo)
{
	int i;
	uint32_t ret = opened_device(h, nDeviceID, &i);

	if (ret != ERR_NONE)
		return ret;
	if (nStructureType != 0)
		return ERR_INVALID_STRUCT_TYPE;
	if (!pDeviceInfo)
		return ERR_INVALID_PARAM;
	*pDeviceInfo = (NBioScan_DEVICE_INFO_0){ 0, DEVICES[i].FlatWidth, DEVICES[i].FlatHeight, DEVICES[i].RollWidth, DEVICES[i].RollHeight,
		DEVICES[i].bSupportAutoOn, DEVICES[i].bSupportRoll, h->Brightness[i], h->Contrast[i], h->Gain[i] };
	return ERR_NONE;
}

uint32_t NBioScan_SetDeviceInfo(STATE *h, int16_t nDeviceID, uint8_t nStructureType, const NBioScan_DEVICE_INFO_0 *pDeviceInfo)
{
	int i;
	uint32_t ret = opened_device(h, nDeviceID, &i);

	if (ret != ERR_NONE)
		return ret;
	if (nStructureType != 0)
		return ERR_INVALID_STRUCT_TYPE;
	if (!pDeviceInfo)
		return ERR_INVALID_PARAM;
	if (pDeviceInfo->Brightness > 100)
		return ERR_DEVICE_BRIGHTNESS;
	if (pDeviceInfo->Contrast > 100)
		return ERR_DEVICE_CONTRAST;
	h->Brightness[i] = pDeviceInfo->Brightness;
	h->Contrast[i] = pDeviceInfo->Contrast;
	h->Gain[i] = pDeviceInfo->Gain;
	return ERR_NONE;
}

uint32_t NBioScan_WriteDataToDevice(STATE *h, uint8_t nIndex, uint8_t nData)
{
	int i;
	uint32_t ret = opened_device(h, DEVICE_ID_AUTO, &i);

	if (ret == ERR_NONE)
		h->Memory[nIndex] = nData;
	return ret;
}

uint32_t NBioScan_ReadDataFromDevice(STATE *h, uint8_t nIndex, uint8_t *pnData)
{
	int i;
	uint32_t ret = opened_device(h, DEVICE_ID_AUTO, &i);

	if (ret != ERR_NONE)
		return ret;
	if (!pnData)
		return ERR_INVALID_PARAM;
	*pnData = h->Memory[nIndex];
	return ERR_NONE;
}

/* The simulated device answers every control code with the input bytes. */
uint32_t NBioScan_DeviceIoControl(STATE *h, uint32_t dwIoControlCode, const void *lpInBuffer, uint32_t nInBufferSize,
	void *lpOutBuffer, uint32_t nOutBufferSize, uint32_t *lpBytesReturned)
{
	int i;
	uint32_t ret = opened_device(h, DEVICE_ID_AUTO, &i), n = nInBufferSize < nOutBufferSize ? nInBufferSize : nOutBufferSize;

	(void)dwIoControlCode;
	if (ret != ERR_NONE)
		return ret;
	if ((n > 0 && (!lpInBuffer || !lpOutBuffer)) || !lpBytesReturned)
		return ERR_INVALID_PARAM;
	memcpy(lpOutBuffer, lpInBuffer, n);
	*lpBytesReturned = n;
	return ERR_NONE;
}

uint32_t NBioScan_CheckFinger(STATE *h, int32_t *pbFingerExist)
{
	int i;
	uint32_t ret = opened_device(h, DEVICE_ID_AUTO, &i);
	FILE *f;

	if (ret != ERR_NONE)
		return ret;
	if (!DEVICES[i].bSupportAutoOn)
		return ERR_NOT_SUPPORT_AUTOON;
	if (!pbFingerExist)
		return ERR_INVALID_PARAM;
	*pbFingerExist = (f = open_finger()) != NULL && fclose(f) == 0;
	return ERR_NONE;
}

uint32_t NBioScan_Capture(STATE *h, NBioScan_CAPTURED_IMAGE *pImage, const NBioScan_CAPTURE_OPTION *pOption)
{
	int i;
	uint32_t ret = opened_device(h, DEVICE_ID_AUTO, &i), width = 0, height = 0, q, cb;
	uint32_t imageQuality, stopQuality, timeout;
	double start = now_ms();
	uint8_t *frame = NULL;

	if (ret != ERR_NONE)
		return ret;
	if (!pImage || !pOption)
		return ERR_INVALID_PARAM;
	if (pOption->CFType < 0 || pOption->CFType > 2 || (pOption->CFType == CF_ROLL_SINGLE && !DEVICES[i].bSupportRoll))
		return ERR_INVALID_CPATURE_OPTION;
	if ((pOption->ImageQuality > 100 && pOption->ImageQuality != VALUE_DEFAULT)
		|| (pOption->RollPreviewStopQuality > 100 && pOption->RollPreviewStopQuality != VALUE_DEFAULT))
		return ERR_INVALID_CAPTURE_QUALITY;
	imageQuality = pOption->ImageQuality == VALUE_DEFAULT ? h->InitInfo.CaptureImageQuality : pOption->ImageQuality;
	stopQuality = pOption->RollPreviewStopQuality == VALUE_DEFAULT ? h->InitInfo.RollPriviewStopQuality : pOption->RollPreviewStopQuality;
	timeout = pOption->TimeOut == VALUE_DEFAULT ? h->InitInfo.DefaultTimeout : pOption->TimeOut;

	/* One frame about every 100 ms until the capture ends */
	for (;;)
	{
		free(frame);
		frame = read_finger(&width, &height);
		q = frame ? quality(frame, width, 0, 0, (int)width - 1, (int)height - 1) : 0;
		cb = 0;
		if (pOption->CallBackFunction)
		{
			NBioScan_CAPTURE_CALLBACK_PARAM param = { 0, q, frame };
			cb = pOption->CallBackFunction(&param, pOption->UserParam);
		}
		if (pOption->CFType == CF_ROLL_SINGLE)
		{
			if ((stopQuality != 0 && q >= stopQuality) || cb == COMPOSE_START)
			{
				NBioScan_CAPTURE_CALLBACK_PARAM param = { COMPOSE_ING, q, frame };
				if (pOption->CallBackFunction)
					pOption->CallBackFunction(&param, pOption->UserParam);
				break;
			}
		}
		else if (q >= imageQuality || cb == USER_STOP)
			break;
		if (timeout != TIMEOUT_NO_TIMEOUT && now_ms() - start >= timeout)
		{
			free(frame);
			return ERR_CAPTURE_TIMEOUT;
		}
		for (struct timespec wait = { 0, 100 * 1000000L }; nanosleep(&wait, &wait) != 0 && errno == EINTR; )
			;
	}
	if (!frame)
		return ERR_CAPTURE_FAIL;
	*pImage = (NBioScan_CAPTURED_IMAGE){ width, height, pOption->CFType, frame };
	return ERR_NONE;
}

uint32_t NBioScan_FreeImage(STATE *h, NBioScan_CAPTURED_IMAGE *pImage)
{
	if (!h)
		return ERR_INVALID_HANDLE;
	if (!pImage)
		return ERR_INVALID_PARAM;
	free(pImage->Image);
	pImage->Image = NULL;
	return ERR_NONE;
}

uint32_t NBioScan_Process(STATE *h, const NBioScan_PROCESS_OPTION *pOption, const NBioScan_CAPTURED_IMAGE *pImage,
	NBioScan_TEMPLATES_DATA *pTemplateData, const NBioScan_TEMPLATES_DATA *pStoredTemplates)
{
	REGION regions[MAX_REGION];
	int count;

	if (!h)
		return ERR_INVALID_HANDLE;
	if (!pOption || !pImage || !pImage->Image || !pTemplateData)
		return ERR_INVALID_PARAM;
	if (!valid_type(pOption->TemplateType))
		return ERR_INVALID_TEMPLATE_TYPE;
	if ((count = find_regions(pImage, regions)) == 0)
		return ERR_EXTRACTION_FAIL;
	pTemplateData->TemplateType = pOption->TemplateType;
	pTemplateData->TemplateCount = (uint8_t)count;
	pTemplateData->TemplateData = calloc((size_t)count, sizeof(NBioScan_TEMPLATE_DATA));
	if (!pTemplateData->TemplateData)
		return ERR_OUT_OF_MEMORY;
	for (int r = 0; r < count; r++)
	{
		NBioScan_TEMPLATE_DATA *t = &pTemplateData->TemplateData[r];
		if ((t->Data = malloc(TEMPLATE_LENGTH)) == NULL)
		{
			while (r-- > 0)
				free(pTemplateData->TemplateData[r].Data);
			free(pTemplateData->TemplateData);
			return ERR_OUT_OF_MEMORY;
		}
		t->Length = TEMPLATE_LENGTH;
		t->FingerID = pOption->FingerID[r];
		extract(pImage, &regions[r], pOption->TemplateType, t->Data);

		/* An unknown finger takes the ID of the stored template it matches best. */
		if (t->FingerID == 0 && pStoredTemplates)
		{
			int32_t best = -1;
			for (int s = 0; s < pStoredTemplates->TemplateCount; s++)
			{
				const NBioScan_TEMPLATE_DATA *st = &pStoredTemplates->TemplateData[s];
				int32_t score = valid_template(pStoredTemplates->TemplateType, st) ? match(t->Data, st->Data, NULL) : -1;
				if (score > best)
				{
					best = score;
					t->FingerID = st->FingerID;
				}
			}
		}
	}
	return ERR_NONE;
}

uint32_t NBioScan_FreeTemplates(STATE *h, NBioScan_TEMPLATES_DATA *pTemplatesData)
{
	if (!h)
		return ERR_INVALID_HANDLE;
	if (!pTemplatesData)
		return ERR_INVALID_PARAM;
	for (int i = 0; pTemplatesData->TemplateData && i < pTemplatesData->TemplateCount; i++)
		free(pTemplatesData->TemplateData[i].Data);
	free(pTemplatesData->TemplateData);
	pTemplatesData->TemplateData = NULL;
	pTemplatesData->TemplateCount = 0;
	return ERR_NONE;
}

uint32_t NBioScan_CompareTwo(STATE *h, int32_t nStoredType, const NBioScan_TEMPLATE_DATA *pStoredTemplate, int32_t nProcessedType,
	const NBioScan_TEMPLATE_DATA *pProcessedTemplate, int32_t nSecuLevel, int32_t *pnMatchScore, int32_t *pnHitNumber)
{
	if (!h)
		return ERR_INVALID_HANDLE;
	if (!valid_type(nStoredType) || !valid_type(nProcessedType))
		return ERR_INVALID_TEMPLATE_TYPE;
	if (!valid_template(nStoredType, pStoredTemplate) || !valid_template(nProcessedType, pProcessedTemplate) || !pnMatchScore || !pnHitNumber)
		return ERR_INVALID_PARAM;
	*pnMatchScore = match(pStoredTemplate->Data, pProcessedTemplate->Data, pnHitNumber);
	return *pnMatchScore >= nSecuLevel * 10 ? ERR_NONE : ERR_VERIFICATION_FAIL;
}

uint32_t NBioScan_SegmentImage(STATE *h, const NBioScan_CAPTURED_IMAGE *pImage, uint32_t nSegWidth, uint32_t nSegHeight, NBioScan_SEGMENT_IMAGES *pSegImage)
{
	REGION regions[MAX_REGION];
	int count;

	if (!h)
		return ERR_INVALID_HANDLE;
	if (!pImage || !pImage->Image || !pSegImage || nSegWidth == 0 || nSegHeight == 0)
		return ERR_INVALID_PARAM;
	if ((count = find_regions(pImage, regions)) == 0)
		return ERR_SEGMENT_NO_FINGER;
	if ((pSegImage->SegmentImages = calloc((size_t)count, sizeof(NBioScan_SEGMENT_IMAGE))) == NULL)
		return ERR_OUT_OF_MEMORY;
	pSegImage->ImageCount = (uint8_t)count;
	for (int r = 0; r < count; r++)
	{
		NBioScan_SEGMENT_IMAGE *s = &pSegImage->SegmentImages[r];
		int left = (regions[r].x0 + regions[r].x1 + 1) / 2 - (int)nSegWidth / 2;
		int top = (regions[r].y0 + regions[r].y1 + 1) / 2 - (int)nSegHeight / 2;
		int right = left + (int)nSegWidth - 1, bottom = top + (int)nSegHeight - 1;

		if ((s->Image = malloc((size_t)nSegWidth * nSegHeight)) == NULL)
		{
			pSegImage->ImageCount = (uint8_t)r;
			return ERR_OUT_OF_MEMORY;
		}
		s->ImageWidth = nSegWidth;
		s->ImageHeight = nSegHeight;
		s->EdgePoint = (NBioScan_SEGMENT_EDGE_PT){ { left, top }, { right, top }, { left, bottom }, { right, bottom } };
		for (int y = 0; y < (int)nSegHeight; y++)
			for (int x = 0; x < (int)nSegWidth; x++)
			{
				int sx = left + x, sy = top + y;
				s->Image[(size_t)y * nSegWidth + x] = (sx < 0 || sy < 0 || sx >= (int)pImage->Width || sy >= (int)pImage->Height)
					? 255 : pImage->Image[(size_t)sy * pImage->Width + sx];
			}
	}
	return ERR_NONE;
}

uint32_t NBioScan_FreeSegImage(STATE *h, NBioScan_SEGMENT_IMAGES *pSegImage)
{
	if (!h)
		return ERR_INVALID_HANDLE;
	if (!pSegImage)
		return ERR_INVALID_PARAM;
	for (int i = 0; pSegImage->SegmentImages && i < pSegImage->ImageCount; i++)
		free(pSegImage->SegmentImages[i].Image);
	free(pSegImage->SegmentImages);
	pSegImage->SegmentImages = NULL;
	pSegImage->ImageCount = 0;
	return ERR_NONE;
}

/* Turns the pixels clockwise by 0, 90, 180 or 270 degrees. */
uint32_t NBioScan_RotationImage(STATE *h, const NBioScan_CAPTURED_IMAGE *pImage, int32_t nAngleValue, NBioScan_CAPTURED_IMAGE *pRotationImage)
{
	uint32_t w, hgt;

	if (!h)
		return ERR_INVALID_HANDLE;
	if (!pImage || !pImage->Image || !pRotationImage || nAngleValue < 0 || nAngleValue > 3)
		return ERR_INVALID_PARAM;
	w = pImage->Width;
	hgt = pImage->Height;
	*pRotationImage = (NBioScan_CAPTURED_IMAGE){ nAngleValue % 2 ? hgt : w, nAngleValue % 2 ? w : hgt, pImage->CFType, malloc((size_t)w * hgt) };
	if (!pRotationImage->Image)
		return ERR_OUT_OF_MEMORY;
	for (uint32_t y = 0; y < hgt; y++)
		for (uint32_t x = 0; x < w; x++)
		{
			uint32_t nx = x, ny = y;
			if (nAngleValue == 1)
			{
				nx = hgt - 1 - y;
				ny = x;
			}
			else if (nAngleValue == 2)
			{
				nx = w - 1 - x;
				ny = hgt - 1 - y;
			}
			else if (nAngleValue == 3)
			{
				nx = y;
				ny = w - 1 - x;
			}
			pRotationImage->Image[(size_t)ny * pRotationImage->Width + nx] = pImage->Image[(size_t)y * w + x];
		}
	return ERR_NONE;
}

uint32_t NBioScan_GetQualityInfo(STATE *h, const NBioScan_CAPTURED_IMAGE *pImage, uint8_t nStructureType, NBioScan_QUALITY_INFO_0 *pQualityInfo)
{
	REGION regions[MAX_REGION];
	int count;

	if (!h)
		return ERR_INVALID_HANDLE;
	if (nStructureType != 0)
		return ERR_INVALID_STRUCT_TYPE;
	if (!pImage || !pImage->Image || !pQualityInfo)
		return ERR_INVALID_PARAM;
	count = find_regions(pImage, regions);
	memset(pQualityInfo, 0, sizeof(*pQualityInfo));
	pQualityInfo->FingerCount = (uint8_t)count;
	for (int r = 0; r < count; r++)
		pQualityInfo->Quality[r] = (uint8_t)quality(pImage->Image, pImage->Width, regions[r].x0, regions[r].y0, regions[r].x1, regions[r].y1);
	return ERR_NONE;
}
