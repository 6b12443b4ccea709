/*
 * Calls each NBioScan wrapper method against its native library and checks the returned error code
 * and outputs. xUnit creates a new instance for each test, so every test gets a fresh wrapper from
 * the field initialiser; tests that need a device open it through OpenAuto first. Dispose calls
 * Finger.Remove, which deletes the PGM written by Finger.Place and clears NBIOSCAN_FINGER, so each
 * test starts with no finger on the sensor. Finger.Image draws gradient fingers in fixed column
 * bands, and the expected templates, segment corners and finger counts follow from those band
 * positions.
 */
using System;
using System.Collections.Generic;
using NITGEN.SDK.NBioScan;
using Xunit;

/// <summary>
/// The wrapper's jobs, each run through the stand-in native library.
/// </summary>
public class NBioScanTests : IDisposable
{
	private NBioScan m_NBioScan = new NBioScan();

	public void Dispose()
	{
		Finger.Remove();
	}

	/// <summary>
	/// Also checks that m_dwResult is NONE on a wrapper that has not made any call yet.
	/// </summary>
	private void OpenAuto()
	{
		Assert.Equal(NBioScan.Error.NONE, m_NBioScan.m_dwResult);
		Assert.Equal(NBioScan.Error.NONE, m_NBioScan.OpenDevice(NBioScan.Type.DEVICE_ID.AUTO));
	}

	[Fact]
	public void Version_AndInitSettings_AreReadBack()
	{
		NBioScan.Type.VERSION Version;
		Assert.Equal(NBioScan.Error.NONE, m_NBioScan.GetVersion(out Version));
		Assert.True(Version.Major > 0);

		NBioScan.Type.INIT_INFO_0 InitInfo;
		Assert.Equal(NBioScan.Error.NONE, m_NBioScan.GetInitInfo(out InitInfo));
		// 40 is the capture quality the library reports before any SetInitInfo call.
		Assert.Equal(40u, InitInfo.CaptureImageQuality);

		InitInfo.DefaultTimeout = 5000;
		InitInfo.RollComposeType = (uint)NBioScan.Type.ROLL_PROC_METHOD.ROLL_PROC_METHOD_LIGHT;
		Assert.Equal(NBioScan.Error.NONE, m_NBioScan.SetInitInfo(InitInfo));

		NBioScan.Type.INIT_INFO_0 ReadBack;
		m_NBioScan.GetInitInfo(out ReadBack);
		Assert.Equal(5000u, ReadBack.DefaultTimeout);
		// The test expects ROLL_PROC_METHOD_LIGHT to be read back as 1.
		Assert.Equal(1u, ReadBack.RollComposeType);
	}

	[Fact]
	public void EnumerateDevice_BothOverloads_GiveTheDevices()
	{
		uint NumDevice;
		Int16[] DeviceID;
		NBioScan.Type.DEVICE_INFO_EX[] DeviceInfoEx;
		Assert.Equal(NBioScan.Error.NONE, m_NBioScan.EnumerateDevice(out NumDevice, out DeviceID, out DeviceInfoEx));

		Assert.Equal(2u, NumDevice);
		Assert.Equal(2, DeviceInfoEx.Length);
		// For example, NameID 2 with Instance 1 gives 2 + (1 << 8) = 258.
		for (int i = 0; i < 2; i++)
		{
			// The ID packs the instance into the high byte, as MainWindow computes it.
			Assert.Equal((Int16)(DeviceInfoEx[i].NameID + (DeviceInfoEx[i].Instance << 8)), DeviceID[i]);
			Assert.StartsWith("Simulated", DeviceInfoEx[i].Name);
			Assert.NotEmpty(DeviceInfoEx[i].Description);
		}
		Assert.Equal(NBioScan.Type.TRUE, DeviceInfoEx[0].bSupportRoll);
		Assert.Equal(50u, DeviceInfoEx[1].Gain);

		uint NumDevice2;
		Int16[] DeviceID2;
		// The two-argument overload leaves out the device details but must give the same count and
		// IDs in the same order.
		Assert.Equal(NBioScan.Error.NONE, m_NBioScan.EnumerateDevice(out NumDevice2, out DeviceID2));
		Assert.Equal(NumDevice, NumDevice2);
		Assert.Equal(DeviceID, DeviceID2);
	}

	[Fact]
	public void OpenDevice_OpenedDeviceID_CloseDevice()
	{
		uint NumDevice;
		Int16[] DeviceID;
		m_NBioScan.EnumerateDevice(out NumDevice, out DeviceID);

		// No device is open before the first OpenDevice, so NONE is expected.
		Assert.Equal(NBioScan.Type.DEVICE_ID.NONE, m_NBioScan.GetOpenedDeviceID());
		Assert.Equal(NBioScan.Error.NONE, m_NBioScan.OpenDevice(DeviceID[1]));
		Assert.Equal(DeviceID[1], m_NBioScan.GetOpenedDeviceID());
		// A second open, or a close with a different ID, fails and leaves DeviceID[1] open. After
		// the real close, closing with AUTO reports DEVICE_NOT_OPENED.
		Assert.Equal(NBioScan.Error.DEVICE_ALREADY_OPENED, m_NBioScan.OpenDevice(DeviceID[0]));
		Assert.Equal(NBioScan.Error.WRONG_DEVICE_ID, m_NBioScan.CloseDevice(DeviceID[0]));
		Assert.Equal(NBioScan.Error.NONE, m_NBioScan.CloseDevice(DeviceID[1]));
		Assert.Equal(NBioScan.Type.DEVICE_ID.NONE, m_NBioScan.GetOpenedDeviceID());
		Assert.Equal(NBioScan.Error.DEVICE_NOT_OPENED, m_NBioScan.CloseDevice(NBioScan.Type.DEVICE_ID.AUTO));
	}

	[Fact]
	public void DeviceInfo_IsSetAndReadBack()
	{
		OpenAuto();
		NBioScan.Type.DEVICE_INFO_0 DeviceInfo;
		Assert.Equal(NBioScan.Error.NONE, m_NBioScan.GetDeviceInfo(NBioScan.Type.DEVICE_ID.AUTO, out DeviceInfo));
		Assert.True(DeviceInfo.ImageFlatWidth > 0);

		DeviceInfo.Brightness = 70;
		DeviceInfo.Contrast = 20;
		Assert.Equal(NBioScan.Error.NONE, m_NBioScan.SetDeviceInfo(NBioScan.Type.DEVICE_ID.AUTO, DeviceInfo));

		NBioScan.Type.DEVICE_INFO_0 ReadBack;
		// The read uses the ID that AUTO actually opened, so it reads the same device that was set
		// through AUTO.
		m_NBioScan.GetDeviceInfo(m_NBioScan.GetOpenedDeviceID(), out ReadBack);
		Assert.Equal(70u, ReadBack.Brightness);
		Assert.Equal(20u, ReadBack.Contrast);
	}

	[Fact]
	public void DeviceMemory_ReadGivesWhatWasWritten()
	{
		OpenAuto();
		// The value written to address 7 is read back from the same address.
		Assert.Equal(NBioScan.Error.NONE, m_NBioScan.WriteDataToDevice(7, 0xA5));

		byte nData;
		Assert.Equal(NBioScan.Error.NONE, m_NBioScan.ReadDataFromDevice(7, out nData));
		Assert.Equal(0xA5, nData);
	}

	[Fact]
	public void DeviceIoControl_ReturnsTheDeviceAnswer()
	{
		OpenAuto();
		byte[] lpOutBuffer;
		// The test expects the device's answer to equal the three input bytes.
		Assert.Equal(NBioScan.Error.NONE, m_NBioScan.DeviceIoControl(0x10, new byte[] { 1, 2, 3 }, out lpOutBuffer));
		Assert.Equal(new byte[] { 1, 2, 3 }, lpOutBuffer);
	}

	[Fact]
	public void CheckFinger_SeesTheFinger()
	{
		OpenAuto();
		bool bExistFinger;
		Assert.Equal(NBioScan.Error.NONE, m_NBioScan.CheckFinger(out bExistFinger));
		// There is no finger yet because Dispose removed it after the previous test. Only after
		// Finger.Place does the check report a finger.
		Assert.False(bExistFinger);

		Finger.Place(Finger.Image(20));
		m_NBioScan.CheckFinger(out bExistFinger);
		Assert.True(bExistFinger);
	}

	[Fact]
	public void Capture_FlatAndRoll_GiveTheImageAndCallTheCallback()
	{
		OpenAuto();
		NBioScan.Type.CAPTURED_IMAGE Finger1 = Finger.Image(20);
		Finger.Place(Finger1);
		List<uint> Seen = new List<uint>();
		NBioScan.Type.CAPTURE_OPTION CaptureOption = new NBioScan.Type.CAPTURE_OPTION();
		CaptureOption.CallBackFunction = delegate(ref NBioScan.Type.CAPTURE_CALLBACK_PARAM pParam, IntPtr pUserParam)
		{
			// Compose messages get 1000 added to their quality, so they can be told apart from
			// preview frames in one list.
			Seen.Add(pParam.DeviceError == NBioScan.Type.CAPTURE_CALLBACK_MSG.COMPOSE_ING ? 1000 + pParam.Quality : pParam.Quality);
			return 0;
		};

		NBioScan.Type.CAPTURED_IMAGE CapturedImage;
		Assert.Equal(NBioScan.Error.NONE, m_NBioScan.Capture(out CapturedImage, CaptureOption));
		Assert.Equal(Finger1.Image, CapturedImage.Image);
		Assert.Equal(NBioScan.Type.CF_TYPE.FLAT_SINGLE, CapturedImage.CFType);
		Assert.Single(Seen);
		// The flat capture calls back exactly once, with a quality from 41 to 100.
		Assert.InRange(Seen[0], 41u, 100u);

		// The roll preview stops at its stop quality, then the callback hears of the compose.
		Seen.Clear();
		CaptureOption.CFType = NBioScan.Type.CF_TYPE.ROLL_SINGLE;
		Assert.Equal(NBioScan.Error.NONE, m_NBioScan.Capture(out CapturedImage, CaptureOption));
		Assert.Equal(NBioScan.Type.CF_TYPE.ROLL_SINGLE, CapturedImage.CFType);
		// The list must be one preview quality q followed by 1000 + q for the compose, e.g. [60,
		// 1060].
		Assert.Equal(new uint[] { Seen[0], 1000 + Seen[0] }, Seen);

		// A flat capture asking for more than the finger gives ends when the callback returns 1.
		int nFrames = 0;
		CaptureOption.CFType = NBioScan.Type.CF_TYPE.FLAT_SINGLE;
		// The finger never reaches quality 100. Returning 1 on the third call is what ends the
		// loop, and the image still comes back with NONE.
		CaptureOption.ImageQuality = 100;
		CaptureOption.CallBackFunction = delegate(ref NBioScan.Type.CAPTURE_CALLBACK_PARAM pParam, IntPtr pUserParam)
		{
			return (uint)(++nFrames == 3 ? 1 : 0);
		};
		Assert.Equal(NBioScan.Error.NONE, m_NBioScan.Capture(out CapturedImage, CaptureOption));
		Assert.Equal(3, nFrames);
		Assert.Equal(Finger1.Image, CapturedImage.Image);
	}

	[Fact]
	public void Capture_WithNoFinger_TimesOut()
	{
		OpenAuto();
		NBioScan.Type.CAPTURE_OPTION CaptureOption = new NBioScan.Type.CAPTURE_OPTION();
		// No finger is placed, so the capture can only end when this timeout runs out. The image
		// out value is null on that error.
		CaptureOption.TimeOut = 300;

		NBioScan.Type.CAPTURED_IMAGE CapturedImage;
		Assert.Equal(NBioScan.Error.CAPTURE_TIMEOUT, m_NBioScan.Capture(out CapturedImage, CaptureOption));
		Assert.Null(CapturedImage);
	}

	[Fact]
	public void Process_ThenCompareTwo_MatchesTheSameFingerOnly()
	{
		NBioScan.Type.PROCESS_OPTION ProcessOption = new NBioScan.Type.PROCESS_OPTION();
		ProcessOption.TemplateType = NBioScan.Type.TEMPLATE_TYPE.ISO;
		ProcessOption.FingerID[0] = NBioScan.Type.FINGER_ID.RIGHT_INDEX;
		ProcessOption.FingerID[1] = NBioScan.Type.FINGER_ID.RIGHT_MIDDLE;

		NBioScan.Type.TEMPLATES_DATA Stored;
		// Image(10, 90) has two fingers. The one in columns 10-59 darkens top to bottom and gets
		// RIGHT_INDEX; the one in columns 90-139 darkens left to right and gets RIGHT_MIDDLE.
		Assert.Equal(NBioScan.Error.NONE, m_NBioScan.Process(ProcessOption, Finger.Image(10, 90), out Stored));
		Assert.Equal(2, Stored.TemplateCount);
		Assert.Equal(NBioScan.Type.TEMPLATE_TYPE.ISO, Stored.TemplateType);
		Assert.Equal(NBioScan.Type.FINGER_ID.RIGHT_MIDDLE, Stored.TemplateData[1].FingerID);

		// An unknown finger takes the ID of the stored template it matches best.
		ProcessOption.FingerID[0] = NBioScan.Type.FINGER_ID.UNKNOWN;
		NBioScan.Type.TEMPLATES_DATA Processed;
		// Image(30) has a single finger with a top-to-bottom gradient, like the stored RIGHT_INDEX
		// finger, so the match against Stored names it RIGHT_INDEX.
		Assert.Equal(NBioScan.Error.NONE, m_NBioScan.Process(ProcessOption, Finger.Image(30), out Processed, Stored));
		Assert.Equal(1, Processed.TemplateCount);
		Assert.Equal(NBioScan.Type.FINGER_ID.RIGHT_INDEX, Processed.TemplateData[0].FingerID);

		int nMatchScore, nHitNumber;
		Assert.Equal(NBioScan.Error.NONE, m_NBioScan.CompareTwo(Stored.TemplateType, Stored.TemplateData[0], Processed.TemplateType, Processed.TemplateData[0], NBioScan.Type.SECURITY_LEVEL.HIGHEST, out nMatchScore, out nHitNumber));
		Assert.Equal(100, nMatchScore);
		Assert.True(nHitNumber > 0);

		// The left-to-right RIGHT_MIDDLE finger does not match the top-to-bottom finger at HIGH,
		// and the score is expected below 70.
		Assert.Equal(NBioScan.Error.VERIFICATION_FAIL, m_NBioScan.CompareTwo(Stored.TemplateType, Stored.TemplateData[1], Processed.TemplateType, Processed.TemplateData[0], NBioScan.Type.SECURITY_LEVEL.HIGH, out nMatchScore, out nHitNumber));
		Assert.True(nMatchScore < 70);
	}

	[Fact]
	public void SegmentImage_CutsOneSegmentPerFinger()
	{
		NBioScan.Type.SEGMENT_IMAGES SegImage;
		// The segment is requested as 60 wide and 100 high. The test expects one segment for each
		// finger band in Image(10, 90).
		Assert.Equal(NBioScan.Error.NONE, m_NBioScan.SegmentImage(Finger.Image(10, 90), 60, 100, out SegImage));

		Assert.Equal(2, SegImage.ImageCount);
		NBioScan.Type.SEGMENT_IMAGE Second = SegImage.SegmentImages[1];
		// The corners are inclusive: left = 115 − 30 = 85, right = 85 + 60 − 1 = 144, top = 90 −
		// 50 = 40, bottom = 40 + 100 − 1 = 139.
		Assert.Equal(60u, Second.ImageWidth);
		Assert.Equal(100u, Second.ImageHeight);
		Assert.Equal(60 * 100, Second.Image.Length);
		// The finger spans columns 90-139 and rows 30-149, so its segment is centred on (115, 90).
		Assert.Equal(new[] { 85, 40 }, Second.EdgePoint.TopLeft);
		Assert.Equal(new[] { 144, 40 }, Second.EdgePoint.TopRight);
		Assert.Equal(new[] { 85, 139 }, Second.EdgePoint.BottomLeft);
		Assert.Equal(new[] { 144, 139 }, Second.EdgePoint.BottomRight);
	}

	[Fact]
	public void RotationImage_By90_TurnsThePixelsClockwise()
	{
		NBioScan.Type.CAPTURED_IMAGE CapturedImage = new NBioScan.Type.CAPTURED_IMAGE();
		CapturedImage.Width = 3;
		CapturedImage.Height = 2;
		CapturedImage.Image = new byte[] { 1, 2, 3, 4, 5, 6 };

		NBioScan.Type.CAPTURED_IMAGE Rotated;
		Assert.Equal(NBioScan.Error.NONE, m_NBioScan.RotationImage(CapturedImage, NBioScan.Type.ROTATION_VALUE.ANGLE_90, out Rotated));
		Assert.Equal(2u, Rotated.Width);
		Assert.Equal(3u, Rotated.Height);
		// The source rows are [1 2 3] and [4 5 6]. Turning them clockwise gives a 2-wide, 3-high
		// image with rows [4 1], [5 2], [6 3].
		Assert.Equal(new byte[] { 4, 1, 5, 2, 6, 3 }, Rotated.Image);
	}

	[Fact]
	public void GetQualityInfo_CountsTheFingers()
	{
		NBioScan.Type.QUALITY_INFO_0 QualityInfo;
		// The bands are 5-54, 58-107 and 110-159. The last ends exactly at the 160-pixel width, so
		// all three fingers are counted.
		Assert.Equal(NBioScan.Error.NONE, m_NBioScan.GetQualityInfo(Finger.Image(5, 58, 110), out QualityInfo));
		Assert.Equal(3, QualityInfo.FingerCount);
		Assert.True(QualityInfo.Quality[2] > 0);
		// The quality array has 10 entries, and slots past the counted fingers stay 0.
		Assert.Equal(0, QualityInfo.Quality[3]);
	}

	[Fact]
	public void NullArguments_GiveInvalidParam_AndTheEmptyOutputs()
	{
		NBioScan.Type.CAPTURED_IMAGE CapturedImage;
		// Each call given a null argument still assigns its out values. They hold a null image,
		// zero counts, zero scores or a zero-filled quality array.
		Assert.Equal(NBioScan.Error.INVALID_PARAM, m_NBioScan.Capture(out CapturedImage, null));
		Assert.Null(CapturedImage);

		NBioScan.Type.TEMPLATES_DATA TemplateData;
		Assert.Equal(NBioScan.Error.INVALID_PARAM, m_NBioScan.Process(null, Finger.Image(20), out TemplateData));
		Assert.Equal(0, TemplateData.TemplateCount);
		Assert.Equal(NBioScan.Error.INVALID_PARAM, m_NBioScan.Process(new NBioScan.Type.PROCESS_OPTION(), null, out TemplateData, null));
		Assert.Null(TemplateData.TemplateData);

		int nMatchScore, nHitNumber;
		Assert.Equal(NBioScan.Error.INVALID_PARAM, m_NBioScan.CompareTwo(0, null, 0, new NBioScan.Type.TEMPLATE_DATA(), NBioScan.Type.SECURITY_LEVEL.NORMAL, out nMatchScore, out nHitNumber));
		Assert.Equal(0, nMatchScore);
		Assert.Equal(0, nHitNumber);

		NBioScan.Type.SEGMENT_IMAGES SegImage;
		Assert.Equal(NBioScan.Error.INVALID_PARAM, m_NBioScan.SegmentImage(null, 10, 10, out SegImage));
		Assert.Equal(0, SegImage.ImageCount);

		NBioScan.Type.CAPTURED_IMAGE Rotated;
		Assert.Equal(NBioScan.Error.INVALID_PARAM, m_NBioScan.RotationImage(null, NBioScan.Type.ROTATION_VALUE.ANGLE_180, out Rotated));
		Assert.Equal(0u, Rotated.Width);
		Assert.Null(Rotated.Image);

		NBioScan.Type.QUALITY_INFO_0 QualityInfo;
		Assert.Equal(NBioScan.Error.INVALID_PARAM, m_NBioScan.GetQualityInfo(null, out QualityInfo));
		Assert.Equal(0, QualityInfo.FingerCount);
		Assert.Equal(new byte[10], QualityInfo.Quality);
	}

	[Fact]
	public void GetErrorDescription_NamesKnownCodes_AndUnknownOnes()
	{
		Assert.Equal("ERROR_NOT_SUPPORT_AUTOON", NBioScan.Error.GetErrorDescription(NBioScan.Error.NOT_SUPPORT_AUTOON));
		// A known code gives its constant name with an ERROR_ prefix. A code that is not listed,
		// such as 0x999, gives ERROR_UNKNOWN.
		Assert.Equal("ERROR_UNKNOWN", NBioScan.Error.GetErrorDescription(0x999));
	}
}
