/*
 * Wraps a native fingerprint-scanner library for .NET through P/Invoke, turning its C-style calls
 * into methods on one NBioScan object. The constructor obtains a library handle into m_hNBioScan,
 * every wrapper passes it first to the native entry point, and each status-returning wrapper
 * stores its status in m_dwResult and returns it, with zero meaning success. Public classes under
 * Type are the caller-facing shapes, while the internal _NBioScan_ structs mirror the native
 * memory layout, spelling fixed arrays out as numbered fields. Each wrapper copies managed input
 * into stack or HGlobal memory, calls the library, copies any result into new managed arrays, and
 * then frees library-owned results with the matching free call and its own HGlobal blocks with
 * FreeHGlobal. A CAPTURED_IMAGE returned by Capture is the input that Process, SegmentImage,
 * RotationImage and GetQualityInfo take.
 */
using System;
using System.Runtime.InteropServices;

namespace NITGEN.SDK.NBioScan
{
	public partial class NBioScan
	{
		#region Error

		/// <summary>
		/// Status codes shared by the native calls and the wrappers, grouped by range: small values
		/// for general and parameter errors, the 0x100 range for device and capture errors, and the
		/// 0x200 range for extraction, matching and segmentation.
		/// </summary>
		public class Error
		{
			public const uint NONE								= 0x00000000;
			public const uint INVALID_HANDLE					= 0x00000001;
			public const uint INVALID_PARAM						= 0x00000002;
			public const uint OUT_OF_MEMORY						= 0x00000003;
			public const uint INVALID_LICENSE					= 0x00000004;
			public const uint EXPIRED_LICENSE					= 0x00000005;
			public const uint INVALID_STRUCT_TYPE				= 0x00000006;
			public const uint INVALID_DEFAULT_TIMEOUT			= 0x00000007;
			public const uint INVALID_CAPTURE_QUALITY			= 0x00000008;
			public const uint FUNCTION_FAIL						= 0x00000009;

			public const uint INVALID_TEMPLATE_TYPE				= 0x0000001A;
			public const uint INVALID_CPATURE_OPTION			= 0x0000001B;

			public const uint INVALID_COMPOSE_TYPE				= 0x0000001C;
			public const uint INVALID_SENSOR_NOISE_LEVEL		= 0x0000001D;

			public const uint DEVICE_OPEN_FAIL					= 0x00000100;
			public const uint DEVICE_ALREADY_OPENED				= 0x00000101;
			public const uint INVALID_DEVICE_ID					= 0x00000102;
			public const uint WRONG_DEVICE_ID					= 0x00000103;
			public const uint DEVICE_INIT_FAIL					= 0x00000104;
			public const uint DEVICE_NOT_OPENED					= 0x00000105;
			public const uint GET_DEVICE_INFO					= 0x00000106;
			public const uint DEVICE_BRIGHTNESS					= 0x00000107;
			public const uint DEVICE_CONTRAST					= 0x00000108;
			public const uint NOT_SUPPORT_DEVICEIOCONTROL		= 0x00000109;
			public const uint NOT_SUPPORT_AUTOON				= 0x0000010A;
			public const uint SET_CALLBACK						= 0x0000010B;
			public const uint CAPTURE_TIMEOUT					= 0x0000010C;
			public const uint LOST_DEVICE						= 0x0000010D;
			public const uint CAPTURE_FAIL						= 0x0000010E;
			public const uint CAPTURE_REMOVE_FINGER				= 0x0000010F;
			public const uint CAPTURE_DIRTY_SENSOR				= 0x00000110;
			public const uint CAPTURE_FINGER_SLIDING			= 0x00000111;

			public const uint NOT_SUPPORT_ADJUST				= 0x00000112;

			public const uint EXTRACTION_FAIL					= 0x00000200;
			public const uint VERIFICATION_FAIL					= 0x00000201;
			public const uint SEGMENT_NO_FINGER					= 0x00000202;
			public const uint SEGMENT_MANY_FINGER				= 0x00000203;
			public const uint SEGMENT_ONE_FINGER				= 0x00000204;
			public const uint SEGMENT_TWO_FINGER				= 0x00000205;

			/// <summary>
			/// Turns a status code into its constant's name with an "ERROR_" prefix, so 0x10C gives
			/// "ERROR_CAPTURE_TIMEOUT". Any value without a case, including the gap from 0x0A to
			/// 0x19, gives "ERROR_UNKNOWN".
			/// </summary>
			public static string GetErrorDescription(uint nRet)
			{
				switch (nRet)
				{
					case NONE						:	return "ERROR_NONE";
					case INVALID_HANDLE				:	return "ERROR_INVALID_HANDLE";
					case INVALID_PARAM				:	return "ERROR_INVALID_PARAM";
					case OUT_OF_MEMORY				:	return "ERROR_OUT_OF_MEMORY";
					case INVALID_LICENSE			:	return "ERROR_INVALID_LICENSE";
					case EXPIRED_LICENSE			:	return "ERROR_EXPIRED_LICENSE";
					case INVALID_STRUCT_TYPE		:	return "ERROR_INVALID_STRUCT_TYPE";
					case INVALID_DEFAULT_TIMEOUT	:	return "ERROR_INVALID_DEFAULT_TIMEOUT";
					case INVALID_CAPTURE_QUALITY	:	return "ERROR_INVALID_CAPTURE_QUALITY";
					case FUNCTION_FAIL				:	return "ERROR_FUNCTION_FAIL";

					case INVALID_TEMPLATE_TYPE		:	return "ERROR_INVALID_TEMPLATE_TYPE";
					case INVALID_CPATURE_OPTION		:	return "ERROR_INVALID_CPATURE_OPTION";

					case INVALID_COMPOSE_TYPE		:	return "ERROR_INVALID_COMPOSE_TYPE";
					case INVALID_SENSOR_NOISE_LEVEL	:	return "ERROR_INVALID_SENSOR_NOISE_LEVEL";

					case DEVICE_OPEN_FAIL			:	return "ERROR_DEVICE_OPEN_FAIL";
					case DEVICE_ALREADY_OPENED		:	return "ERROR_DEVICE_ALREADY_OPENED";
					case INVALID_DEVICE_ID			:	return "ERROR_INVALID_DEVICE_ID";
					case WRONG_DEVICE_ID			:	return "ERROR_WRONG_DEVICE_ID";
					case DEVICE_INIT_FAIL			:	return "ERROR_DEVICE_INIT_FAIL";
					case DEVICE_NOT_OPENED			:	return "ERROR_DEVICE_NOT_OPENED";
					case GET_DEVICE_INFO			:	return "ERROR_GET_DEVICE_INFO";
					case DEVICE_BRIGHTNESS			:	return "ERROR_DEVICE_BRIGHTNESS";
					case DEVICE_CONTRAST			:	return "ERROR_DEVICE_CONTRAST";

					case NOT_SUPPORT_DEVICEIOCONTROL:	return "ERROR_NOT_SUPPORT_DEVICEIOCONTROL";
					case NOT_SUPPORT_AUTOON			:	return "ERROR_NOT_SUPPORT_AUTOON";
					case SET_CALLBACK				:	return "ERROR_SET_CALLBACK";
					case CAPTURE_TIMEOUT			:	return "ERROR_CAPTURE_TIMEOUT";
					case LOST_DEVICE				:	return "ERROR_LOST_DEVICE";
					case CAPTURE_FAIL				:	return "ERROR_CAPTURE_FAIL";
					case CAPTURE_REMOVE_FINGER		:	return "ERROR_CAPTURE_REMOVE_FINGER";
					case CAPTURE_DIRTY_SENSOR		:	return "ERROR_CAPTURE_DIRTY_SENSOR";
					case CAPTURE_FINGER_SLIDING		:	return "ERROR_CAPTURE_FINGER_SLIDING";

					case NOT_SUPPORT_ADJUST			:	return "ERROR_NOT_SUPPORT_ADJUST";

					case EXTRACTION_FAIL			:	return "ERROR_EXTRACTION_FAIL";
					case VERIFICATION_FAIL			:	return "ERROR_VERIFICATION_FAIL";
					case SEGMENT_NO_FINGER			:	return "ERROR_SEGMENT_NO_FINGER";
					case SEGMENT_MANY_FINGER		:	return "ERROR_SEGMENT_MANY_FINGER";
					case SEGMENT_ONE_FINGER			:	return "ERROR_SEGMENT_ONE_FINGER";
					case SEGMENT_TWO_FINGER			:	return "ERROR_SEGMENT_TWO_FINGER";
					default							:	return "ERROR_UNKNOWN";
				}
			}
		}

		#endregion

		/// <summary>
		/// Constants, enums, structs and delegates that callers use to talk to the wrapper; several
		/// must keep their field order because they are copied or marshalled into the native
		/// structs below.
		/// </summary>
		public class Type
		{
			/// <summary>
			/// The native side uses 32-bit integers for booleans; CheckFinger compares its result
			/// against TRUE.
			/// </summary>
			public const Int32 FALSE									= 0x00000000;
			public const Int32 TRUE										= 0x00000001;

			/// <summary>
			/// A zero handle; the finalizer compares m_hNBioScan with IntPtr.Zero before calling
			/// Terminate.
			/// </summary>
			public const Int32 INVALID_HANDLE							= 0x00000000;

			public const Int32 MAX_DEVICE_NUM							= 254;

			/// <summary>
			/// Same Int16 type as the device IDs that EnumerateDevice returns and OpenDevice,
			/// CloseDevice and GetOpenedDeviceID take or return.
			/// </summary>
			public class DEVICE_ID
			{
				public const Int16 NONE									= 0x0000;
				public const Int16 AUTO									= 0x00FF;
			}

			public class DEVICE_NAME
			{
				public const byte SCANF									= 0x01;
				public const byte DFDU500								= 0x02;
				public const byte DFDU500P								= 0x03;
			}

			public class QUALITY
			{
				public const uint DEFAULT								= 0xFFFFFFFF;
			}

			/// <summary>
			/// The CAPTURE_OPTION constructor starts TimeOut at DEFAULT, so a capture gets this
			/// value unless the caller sets another.
			/// </summary>
			public class TIMEOUT
			{
				public const uint DEFAULT								= 0xFFFFFFFF;
				public const uint NO_TIMEOUT							= 0x0000FFFF;
			}

			/// <summary>
			/// Backed by int so that it takes four bytes inside _NBioScan_CAPTURED_IMAGE and
			/// _NBioScan_CAPTURE_OPTION, matching the native field width.
			/// </summary>
			public enum CF_TYPE : int
			{
				ROLL_SINGLE												= 0x0000,
				FLAT_SINGLE												= 0x0001,
				FLAT_SLAP_2												= 0x0002,
			}
			
			/// <summary>
			/// Passed by value to NBioScan_CompareTwo and stored as the first four-byte field of
			/// the native process-option and templates structs.
			/// </summary>
			public enum TEMPLATE_TYPE : int
			{
				ANSI													= 0x0000,
				ISO														= 0x0001,
				MAX400													= 0x0002,
				MAX600													= 0x0003,
			}

			/// <summary>
			/// Passed by value to NBioScan_RotationImage; the members count quarter turns from 0 to
			/// 3.
			/// </summary>
			public enum ROTATION_VALUE : int
			{
				ANGLE_0													= 0x0000,
				ANGLE_90												= 0x0001,
				ANGLE_180												= 0x0002,
				ANGLE_270												= 0x0003,
			}

			/// <summary>
			/// Goes into INIT_INFO_0.RollComposeType.
			/// </summary>
			public enum ROLL_PROC_METHOD : int
			{
				ROLL_PROC_METHOD_REGULAR								= 0x0000,
				ROLL_PROC_METHOD_LIGHT									= 0x0001,
			}

			/// <summary>
			/// PROCESS_OPTION holds ten of these, which Process copies into FingerID01 to
			/// FingerID10 in order.
			/// </summary>
			public enum FINGER_ID : int
			{
				UNKNOWN													= 0x0000,
				RIGHT_THUMB												= 0x0001,
				RIGHT_INDEX												= 0x0002,
				RIGHT_MIDDLE											= 0x0003,
				RIGHT_RING												= 0x0004,
				RIGHT_LITTLE											= 0x0005,
				LEFT_THUMB												= 0x0006,
				LEFT_INDEX												= 0x0007,
				LEFT_MIDDLE												= 0x0008,
				LEFT_RING												= 0x0009,
				LEFT_LITTLE												= 0x000A,
			}

			/// <summary>
			/// Passed to NBioScan_CompareTwo; the levels run from 1 to 9 with no member for 0, so
			/// default(SECURITY_LEVEL) is not a named level.
			/// </summary>
			public enum SECURITY_LEVEL : int
			{
				LOWEST													= 0x00000001,
				LOWER													= 0x00000002,
				LOW														= 0x00000003,
				BELOW_NORMAL											= 0x00000004,
				NORMAL													= 0x00000005,
				ABOVE_NORMAL											= 0x00000006,
				HIGH													= 0x00000007,
				HIGHER													= 0x00000008,
				HIGHEST													= 0x00000009,
			}

			/// <summary>
			/// Filled by GetVersion through a pointer to a stack copy; its two sequential uints
			/// must match the native version struct.
			/// </summary>
			public struct VERSION
			{
				public uint Major;
				public uint Minor;
			}

			/// <summary>
			/// Blittable, so Get/SetInitInfo pass its address directly; both force StructureType to
			/// 0 to agree with the 0 they pass as nStructureType.
			/// </summary>
			public struct INIT_INFO_0
			{
				public uint StructureType;
				public uint DefaultTimeout;
				public uint CaptureImageQuality;
				public uint RollPriviewStopQuality;
				public uint RollComposeType;
				public uint CheckSensorNoiseLevel;
			}

			/// <summary>
			/// Managed copy of _NBioScan_DEVICE_INFO_EX that EnumerateDevice fills, with the four
			/// fixed character buffers decoded into strings.
			/// </summary>
			public struct DEVICE_INFO_EX
			{
				public short NameID;
				public ushort Instance;
				public string Name;
				public string Description;
				public string Dll;
				public string Sys;
				public Int32 bSupportAutoOn;
				public Int32 bSupportRoll;
				public uint Brightness;
				public uint Contrast;
				public uint Gain;

			}

			/// <summary>
			/// The native call writes every field through a pointer, but C# code can set only the
			/// non-readonly ones, so a caller changes Brightness, Contrast or Gain on a value taken
			/// from GetDeviceInfo and passes it to SetDeviceInfo, which sends the readonly fields
			/// back as they were received.
			/// </summary>
			public struct DEVICE_INFO_0
			{
				public uint StructureType;
				public readonly uint ImageFlatWidth;
				public readonly uint ImageFlatHeight;
				public readonly uint ImageRollWidth;
				public readonly uint ImageRollHeight;
				public readonly Int32 bSupportAutoOn;
				public readonly Int32 bSupportRoll;
				public uint Brightness;
				public uint Contrast;
				public uint Gain;
			}

			/// <summary>
			/// Mirrors _NBioScan_ADJUST_OPTION field for field, with the callback held as a
			/// delegate that the marshaller turns into a function pointer.
			/// </summary>
			[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
				public class ADJUST_OPTION
			{
				public IntPtr FingerDrawWnd;
				/// <summary>
				/// Marshalled as a raw function pointer to an stdcall ADJUST_CALLBACK_FUNC.
				/// </summary>
				[MarshalAs(UnmanagedType.FunctionPtr)]
				public ADJUST_CALLBACK_FUNC CallBackFunction;
				public IntPtr UserParam;

				/// <summary>
				/// Starts with no window, no callback and no user parameter, so each pointer
				/// marshals as zero unless set.
				/// </summary>
				public ADJUST_OPTION()
				{
					FingerDrawWnd = IntPtr.Zero;
					CallBackFunction = null;
					UserParam = IntPtr.Zero;
				}
			}

			public class CAPTURE_CALLBACK_MSG
			{
				public const uint COMPOSE_START				= 0x00000064;
				public const uint COMPOSE_ING					= 0x0000003e;
			}

			/// <summary>
			/// Image holds one byte per pixel, Width times Height bytes in all; a 400 by 500 image
			/// carries 200000 bytes. The wrappers copy exactly Width * Height bytes from Image, so
			/// a shorter array makes Marshal.Copy throw.
			/// </summary>
			public class CAPTURED_IMAGE
			{
				public uint Width;
				public uint Height;
				public CF_TYPE CFType;
				public byte[] Image;
			}

			/// <summary>
			/// Its fields must stay in the order of _NBioScan_CAPTURE_OPTION, because Capture
			/// marshals an instance into raw bytes and reads those bytes back as that native
			/// struct.
			/// </summary>
			[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
				public class CAPTURE_OPTION
			{
				public IntPtr FingerDrawWnd;
				public uint TimeOut;
				public uint ImageQuality;
				public uint RollPreviewStopQuality;
				public CF_TYPE CFType;
				/// <summary>
				/// Marshalled as a function pointer; the library gets only this pointer, which is
				/// why Capture keeps the option object alive during the call.
				/// </summary>
				[MarshalAs(UnmanagedType.FunctionPtr)]
				public CAPTURE_CALLBACK_FUNC CallBackFunction;
				public IntPtr UserParam;

				/// <summary>
				/// Defaults for a single flat capture with no window and no callback; callers
				/// change only the fields they need.
				/// </summary>
				public CAPTURE_OPTION()
				{
					FingerDrawWnd = IntPtr.Zero;
					TimeOut = NBioScan.Type.TIMEOUT.DEFAULT;
					ImageQuality = 40;
					RollPreviewStopQuality = 30;
					CFType = CF_TYPE.FLAT_SINGLE;
					CallBackFunction = null;
					UserParam = IntPtr.Zero;
				}
			}

			/// <summary>
			/// FingerID must keep at least ten entries, since Process reads indices 0 to 9 without
			/// checking the length.
			/// </summary>
			public class PROCESS_OPTION
			{
				public TEMPLATE_TYPE TemplateType;
				public FINGER_ID[] FingerID = new FINGER_ID[10];
			}

			public class TEMPLATE_DATA
			{
				public FINGER_ID FingerID;
				public byte[] Data;
			}

			/// <summary>
			/// TemplateCount, a byte and so at most 255, drives the loops in Process; TemplateData
			/// must hold at least that many entries, each with non-null Data.
			/// </summary>
			public class TEMPLATES_DATA
			{
				public TEMPLATE_TYPE TemplateType;
				public byte TemplateCount;
				public TEMPLATE_DATA[] TemplateData;
			}

			/// <summary>
			/// Each corner is a two-element array: index 0 comes from the native ...01 field and
			/// index 1 from the ...02 field.
			/// </summary>
			public class SEGMENT_EDGE_PT
			{
				public int[] TopLeft = new int[2];
				public int[] TopRight = new int[2];
				public int[] BottomLeft = new int[2];
				public int[] BottomRight = new int[2];
			}

			/// <summary>
			/// Image holds ImageWidth times ImageHeight bytes, copied from the library's buffer for
			/// this segment.
			/// </summary>
			public class SEGMENT_IMAGE
			{
				public uint ImageWidth;
				public uint ImageHeight;
				public byte[] Image;
				public SEGMENT_EDGE_PT EdgePoint = new SEGMENT_EDGE_PT();
			}

			/// <summary>
			/// ImageCount equals SegmentImages.Length when filled by SegmentImage.
			/// </summary>
			public class SEGMENT_IMAGES
			{
				public byte ImageCount;
				public SEGMENT_IMAGE[] SegmentImages;
			}

			/// <summary>
			/// Quality has ten slots and GetQualityInfo copies all ten, whatever FingerCount says.
			/// </summary>
			public class QUALITY_INFO_0
			{
				public byte FingerCount;
				public byte[] Quality = new byte[10];
			}

			/// <summary>
			/// Stdcall callback type; Brightness is passed by reference so the callback can both
			/// read and replace it, while Image and pUserParam are raw pointers.
			/// </summary>
			[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet=CharSet.Unicode)]
				public delegate uint ADJUST_CALLBACK_FUNC
				(
					[MarshalAs(UnmanagedType.U4)]
					ref uint		Brightness,	// in, out
					IntPtr			Image,		// in
					IntPtr			pUserParam	// in
				);

			/// <summary>
			/// Blittable struct the library passes by reference to a CAPTURE_CALLBACK_FUNC; Image
			/// is a native pointer, not a managed array.
			/// </summary>
			[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
				public struct CAPTURE_CALLBACK_PARAM
			{
				public uint DeviceError;
				public uint Quality;
				public IntPtr Image;
			}

			/// <summary>
			/// Type of CAPTURE_OPTION.CallBackFunction; the library calls it through the function
			/// pointer made from the delegate, using stdcall.
			/// </summary>
			[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet=CharSet.Unicode)]
				public delegate uint CAPTURE_CALLBACK_FUNC
				(
					[MarshalAs(UnmanagedType.Struct) ]
					ref CAPTURE_CALLBACK_PARAM	pParam,		// in
					IntPtr						pUserParam	// in
				);
		}

		#region Native structure

		/// <summary>
		/// Native layout of ADJUST_OPTION, with the callback and user parameter as untyped
		/// pointers.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
		internal struct _NBioScan_ADJUST_OPTION
		{
			internal IntPtr FingerDrawWnd;
			unsafe internal void* CallBackFunction;
			unsafe internal void* UserParam;
		}

		/// <summary>
		/// Native image header: Image points to Width * Height bytes. When the library fills it,
		/// NBioScan_FreeImage releases the buffer; when a wrapper fills it, the buffer comes from
		/// AllocHGlobal and the wrapper frees it.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
		internal struct _NBioScan_CAPTURED_IMAGE
		{
			internal uint Width;
			internal uint Height;
			internal NBioScan.Type.CF_TYPE CFType;
			unsafe internal byte* Image;
		}

		/// <summary>
		/// Blittable target of Capture's marshalling round trip; the delegate field of
		/// CAPTURE_OPTION arrives here as a plain void pointer.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
		internal struct _NBioScan_CAPTURE_OPTION
		{
			internal IntPtr FingerDrawWnd;
			internal uint TimeOut;
			internal uint ImageQuality;
			internal uint RollPreviewStopQuality;
			internal NBioScan.Type.CF_TYPE CFType;
			unsafe internal void* CallBackFunction;
			unsafe internal void* UserParam;
		}

		/// <summary>
		/// Native device record with four fixed-size character buffers written out as single sbyte
		/// fields: Name 64 bytes, Description 256, Dll 64, Sys 64. Sequential layout keeps each
		/// buffer's fields contiguous, so the address of its first field is a pointer to the whole
		/// buffer.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Ansi)]
		internal struct _NBioScan_DEVICE_INFO_EX
		{
			internal short NameID;
			internal ushort Instance;
			/// <summary>
			/// Name01 to Name64 form the 64-byte name buffer; EnumerateDevice reads a string from
			/// &amp;Name01.
			/// </summary>
			internal sbyte Name01;
			internal sbyte Name02;
			internal sbyte Name03;
			internal sbyte Name04;
			internal sbyte Name05;
			internal sbyte Name06;
			internal sbyte Name07;
			internal sbyte Name08;
			internal sbyte Name09;
			internal sbyte Name10;
			internal sbyte Name11;
			internal sbyte Name12;
			internal sbyte Name13;
			internal sbyte Name14;
			internal sbyte Name15;
			internal sbyte Name16;
			internal sbyte Name17;
			internal sbyte Name18;
			internal sbyte Name19;
			internal sbyte Name20;
			internal sbyte Name21;
			internal sbyte Name22;
			internal sbyte Name23;
			internal sbyte Name24;
			internal sbyte Name25;
			internal sbyte Name26;
			internal sbyte Name27;
			internal sbyte Name28;
			internal sbyte Name29;
			internal sbyte Name30;
			internal sbyte Name31;
			internal sbyte Name32;
			internal sbyte Name33;
			internal sbyte Name34;
			internal sbyte Name35;
			internal sbyte Name36;
			internal sbyte Name37;
			internal sbyte Name38;
			internal sbyte Name39;
			internal sbyte Name40;
			internal sbyte Name41;
			internal sbyte Name42;
			internal sbyte Name43;
			internal sbyte Name44;
			internal sbyte Name45;
			internal sbyte Name46;
			internal sbyte Name47;
			internal sbyte Name48;
			internal sbyte Name49;
			internal sbyte Name50;
			internal sbyte Name51;
			internal sbyte Name52;
			internal sbyte Name53;
			internal sbyte Name54;
			internal sbyte Name55;
			internal sbyte Name56;
			internal sbyte Name57;
			internal sbyte Name58;
			internal sbyte Name59;
			internal sbyte Name60;
			internal sbyte Name61;
			internal sbyte Name62;
			internal sbyte Name63;
			internal sbyte Name64;
			/// <summary>
			/// Description001 to Description256 form the 256-byte description buffer.
			/// </summary>
			internal sbyte Description001;
			internal sbyte Description002;
			internal sbyte Description003;
			internal sbyte Description004;
			internal sbyte Description005;
			internal sbyte Description006;
			internal sbyte Description007;
			internal sbyte Description008;
			internal sbyte Description009;
			internal sbyte Description010;
			internal sbyte Description011;
			internal sbyte Description012;
			internal sbyte Description013;
			internal sbyte Description014;
			internal sbyte Description015;
			internal sbyte Description016;
			internal sbyte Description017;
			internal sbyte Description018;
			internal sbyte Description019;
			internal sbyte Description020;
			internal sbyte Description021;
			internal sbyte Description022;
			internal sbyte Description023;
			internal sbyte Description024;
			internal sbyte Description025;
			internal sbyte Description026;
			internal sbyte Description027;
			internal sbyte Description028;
			internal sbyte Description029;
			internal sbyte Description030;
			internal sbyte Description031;
			internal sbyte Description032;
			internal sbyte Description033;
			internal sbyte Description034;
			internal sbyte Description035;
			internal sbyte Description036;
			internal sbyte Description037;
			internal sbyte Description038;
			internal sbyte Description039;
			internal sbyte Description040;
			internal sbyte Description041;
			internal sbyte Description042;
			internal sbyte Description043;
			internal sbyte Description044;
			internal sbyte Description045;
			internal sbyte Description046;
			internal sbyte Description047;
			internal sbyte Description048;
			internal sbyte Description049;
			internal sbyte Description050;
			internal sbyte Description051;
			internal sbyte Description052;
			internal sbyte Description053;
			internal sbyte Description054;
			internal sbyte Description055;
			internal sbyte Description056;
			internal sbyte Description057;
			internal sbyte Description058;
			internal sbyte Description059;
			internal sbyte Description060;
			internal sbyte Description061;
			internal sbyte Description062;
			internal sbyte Description063;
			internal sbyte Description064;
			internal sbyte Description065;
			internal sbyte Description066;
			internal sbyte Description067;
			internal sbyte Description068;
			internal sbyte Description069;
			internal sbyte Description070;
			internal sbyte Description071;
			internal sbyte Description072;
			internal sbyte Description073;
			internal sbyte Description074;
			internal sbyte Description075;
			internal sbyte Description076;
			internal sbyte Description077;
			internal sbyte Description078;
			internal sbyte Description079;
			internal sbyte Description080;
			internal sbyte Description081;
			internal sbyte Description082;
			internal sbyte Description083;
			internal sbyte Description084;
			internal sbyte Description085;
			internal sbyte Description086;
			internal sbyte Description087;
			internal sbyte Description088;
			internal sbyte Description089;
			internal sbyte Description090;
			internal sbyte Description091;
			internal sbyte Description092;
			internal sbyte Description093;
			internal sbyte Description094;
			internal sbyte Description095;
			internal sbyte Description096;
			internal sbyte Description097;
			internal sbyte Description098;
			internal sbyte Description099;
			internal sbyte Description100;
			internal sbyte Description101;
			internal sbyte Description102;
			internal sbyte Description103;
			internal sbyte Description104;
			internal sbyte Description105;
			internal sbyte Description106;
			internal sbyte Description107;
			internal sbyte Description108;
			internal sbyte Description109;
			internal sbyte Description110;
			internal sbyte Description111;
			internal sbyte Description112;
			internal sbyte Description113;
			internal sbyte Description114;
			internal sbyte Description115;
			internal sbyte Description116;
			internal sbyte Description117;
			internal sbyte Description118;
			internal sbyte Description119;
			internal sbyte Description120;
			internal sbyte Description121;
			internal sbyte Description122;
			internal sbyte Description123;
			internal sbyte Description124;
			internal sbyte Description125;
			internal sbyte Description126;
			internal sbyte Description127;
			internal sbyte Description128;
			internal sbyte Description129;
			internal sbyte Description130;
			internal sbyte Description131;
			internal sbyte Description132;
			internal sbyte Description133;
			internal sbyte Description134;
			internal sbyte Description135;
			internal sbyte Description136;
			internal sbyte Description137;
			internal sbyte Description138;
			internal sbyte Description139;
			internal sbyte Description140;
			internal sbyte Description141;
			internal sbyte Description142;
			internal sbyte Description143;
			internal sbyte Description144;
			internal sbyte Description145;
			internal sbyte Description146;
			internal sbyte Description147;
			internal sbyte Description148;
			internal sbyte Description149;
			internal sbyte Description150;
			internal sbyte Description151;
			internal sbyte Description152;
			internal sbyte Description153;
			internal sbyte Description154;
			internal sbyte Description155;
			internal sbyte Description156;
			internal sbyte Description157;
			internal sbyte Description158;
			internal sbyte Description159;
			internal sbyte Description160;
			internal sbyte Description161;
			internal sbyte Description162;
			internal sbyte Description163;
			internal sbyte Description164;
			internal sbyte Description165;
			internal sbyte Description166;
			internal sbyte Description167;
			internal sbyte Description168;
			internal sbyte Description169;
			internal sbyte Description170;
			internal sbyte Description171;
			internal sbyte Description172;
			internal sbyte Description173;
			internal sbyte Description174;
			internal sbyte Description175;
			internal sbyte Description176;
			internal sbyte Description177;
			internal sbyte Description178;
			internal sbyte Description179;
			internal sbyte Description180;
			internal sbyte Description181;
			internal sbyte Description182;
			internal sbyte Description183;
			internal sbyte Description184;
			internal sbyte Description185;
			internal sbyte Description186;
			internal sbyte Description187;
			internal sbyte Description188;
			internal sbyte Description189;
			internal sbyte Description190;
			internal sbyte Description191;
			internal sbyte Description192;
			internal sbyte Description193;
			internal sbyte Description194;
			internal sbyte Description195;
			internal sbyte Description196;
			internal sbyte Description197;
			internal sbyte Description198;
			internal sbyte Description199;
			internal sbyte Description200;
			internal sbyte Description201;
			internal sbyte Description202;
			internal sbyte Description203;
			internal sbyte Description204;
			internal sbyte Description205;
			internal sbyte Description206;
			internal sbyte Description207;
			internal sbyte Description208;
			internal sbyte Description209;
			internal sbyte Description210;
			internal sbyte Description211;
			internal sbyte Description212;
			internal sbyte Description213;
			internal sbyte Description214;
			internal sbyte Description215;
			internal sbyte Description216;
			internal sbyte Description217;
			internal sbyte Description218;
			internal sbyte Description219;
			internal sbyte Description220;
			internal sbyte Description221;
			internal sbyte Description222;
			internal sbyte Description223;
			internal sbyte Description224;
			internal sbyte Description225;
			internal sbyte Description226;
			internal sbyte Description227;
			internal sbyte Description228;
			internal sbyte Description229;
			internal sbyte Description230;
			internal sbyte Description231;
			internal sbyte Description232;
			internal sbyte Description233;
			internal sbyte Description234;
			internal sbyte Description235;
			internal sbyte Description236;
			internal sbyte Description237;
			internal sbyte Description238;
			internal sbyte Description239;
			internal sbyte Description240;
			internal sbyte Description241;
			internal sbyte Description242;
			internal sbyte Description243;
			internal sbyte Description244;
			internal sbyte Description245;
			internal sbyte Description246;
			internal sbyte Description247;
			internal sbyte Description248;
			internal sbyte Description249;
			internal sbyte Description250;
			internal sbyte Description251;
			internal sbyte Description252;
			internal sbyte Description253;
			internal sbyte Description254;
			internal sbyte Description255;
			internal sbyte Description256;
			/// <summary>
			/// Dll01 to Dll64 form a 64-byte buffer.
			/// </summary>
			internal sbyte Dll01;
			internal sbyte Dll02;
			internal sbyte Dll03;
			internal sbyte Dll04;
			internal sbyte Dll05;
			internal sbyte Dll06;
			internal sbyte Dll07;
			internal sbyte Dll08;
			internal sbyte Dll09;
			internal sbyte Dll10;
			internal sbyte Dll11;
			internal sbyte Dll12;
			internal sbyte Dll13;
			internal sbyte Dll14;
			internal sbyte Dll15;
			internal sbyte Dll16;
			internal sbyte Dll17;
			internal sbyte Dll18;
			internal sbyte Dll19;
			internal sbyte Dll20;
			internal sbyte Dll21;
			internal sbyte Dll22;
			internal sbyte Dll23;
			internal sbyte Dll24;
			internal sbyte Dll25;
			internal sbyte Dll26;
			internal sbyte Dll27;
			internal sbyte Dll28;
			internal sbyte Dll29;
			internal sbyte Dll30;
			internal sbyte Dll31;
			internal sbyte Dll32;
			internal sbyte Dll33;
			internal sbyte Dll34;
			internal sbyte Dll35;
			internal sbyte Dll36;
			internal sbyte Dll37;
			internal sbyte Dll38;
			internal sbyte Dll39;
			internal sbyte Dll40;
			internal sbyte Dll41;
			internal sbyte Dll42;
			internal sbyte Dll43;
			internal sbyte Dll44;
			internal sbyte Dll45;
			internal sbyte Dll46;
			internal sbyte Dll47;
			internal sbyte Dll48;
			internal sbyte Dll49;
			internal sbyte Dll50;
			internal sbyte Dll51;
			internal sbyte Dll52;
			internal sbyte Dll53;
			internal sbyte Dll54;
			internal sbyte Dll55;
			internal sbyte Dll56;
			internal sbyte Dll57;
			internal sbyte Dll58;
			internal sbyte Dll59;
			internal sbyte Dll60;
			internal sbyte Dll61;
			internal sbyte Dll62;
			internal sbyte Dll63;
			internal sbyte Dll64;
			/// <summary>
			/// Sys01 to Sys64 form a 64-byte buffer.
			/// </summary>
			internal sbyte Sys01;
			internal sbyte Sys02;
			internal sbyte Sys03;
			internal sbyte Sys04;
			internal sbyte Sys05;
			internal sbyte Sys06;
			internal sbyte Sys07;
			internal sbyte Sys08;
			internal sbyte Sys09;
			internal sbyte Sys10;
			internal sbyte Sys11;
			internal sbyte Sys12;
			internal sbyte Sys13;
			internal sbyte Sys14;
			internal sbyte Sys15;
			internal sbyte Sys16;
			internal sbyte Sys17;
			internal sbyte Sys18;
			internal sbyte Sys19;
			internal sbyte Sys20;
			internal sbyte Sys21;
			internal sbyte Sys22;
			internal sbyte Sys23;
			internal sbyte Sys24;
			internal sbyte Sys25;
			internal sbyte Sys26;
			internal sbyte Sys27;
			internal sbyte Sys28;
			internal sbyte Sys29;
			internal sbyte Sys30;
			internal sbyte Sys31;
			internal sbyte Sys32;
			internal sbyte Sys33;
			internal sbyte Sys34;
			internal sbyte Sys35;
			internal sbyte Sys36;
			internal sbyte Sys37;
			internal sbyte Sys38;
			internal sbyte Sys39;
			internal sbyte Sys40;
			internal sbyte Sys41;
			internal sbyte Sys42;
			internal sbyte Sys43;
			internal sbyte Sys44;
			internal sbyte Sys45;
			internal sbyte Sys46;
			internal sbyte Sys47;
			internal sbyte Sys48;
			internal sbyte Sys49;
			internal sbyte Sys50;
			internal sbyte Sys51;
			internal sbyte Sys52;
			internal sbyte Sys53;
			internal sbyte Sys54;
			internal sbyte Sys55;
			internal sbyte Sys56;
			internal sbyte Sys57;
			internal sbyte Sys58;
			internal sbyte Sys59;
			internal sbyte Sys60;
			internal sbyte Sys61;
			internal sbyte Sys62;
			internal sbyte Sys63;
			internal sbyte Sys64;
			/// <summary>
			/// The integers start at offset 452 (4 bytes of NameID and Instance plus 448 character
			/// bytes), which is already 4-aligned, so the struct is 472 bytes; EnumerateDevice
			/// steps through the native array by this size, so every field count here has to match
			/// the library.
			/// </summary>
			internal Int32 bSupportAutoOn;
			internal Int32 bSupportRoll;
			internal uint Brightness;
			internal uint Contrast;
			internal uint Gain;
		}

		/// <summary>
		/// TemplateType followed by ten four-byte finger IDs, 44 bytes that Process fills from
		/// PROCESS_OPTION.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
		internal struct _NBioScan_PROCESS_OPTION
		{
			internal NBioScan.Type.TEMPLATE_TYPE TemplateType;
			internal NBioScan.Type.FINGER_ID FingerID01;
			internal NBioScan.Type.FINGER_ID FingerID02;
			internal NBioScan.Type.FINGER_ID FingerID03;
			internal NBioScan.Type.FINGER_ID FingerID04;
			internal NBioScan.Type.FINGER_ID FingerID05;
			internal NBioScan.Type.FINGER_ID FingerID06;
			internal NBioScan.Type.FINGER_ID FingerID07;
			internal NBioScan.Type.FINGER_ID FingerID08;
			internal NBioScan.Type.FINGER_ID FingerID09;
			internal NBioScan.Type.FINGER_ID FingerID10;
		}

		/// <summary>
		/// All-byte layout of 12 bytes; GetQualityInfo sets StructureType to 0 and reads
		/// FingerCount and the ten qualities back.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Ansi)]
		internal struct _NBioScan_QUALITY_INFO_0
		{
			internal byte StructureType;
			internal byte FingerCount;
			internal byte Quality01;
			internal byte Quality02;
			internal byte Quality03;
			internal byte Quality04;
			internal byte Quality05;
			internal byte Quality06;
			internal byte Quality07;
			internal byte Quality08;
			internal byte Quality09;
			internal byte Quality10;
		}

		/// <summary>
		/// Eight ints, one pair per corner, which SegmentImage unpacks into the two-element arrays
		/// of SEGMENT_EDGE_PT.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
		internal struct _NBioScan_SEGMENT_EDGE_PT
		{
			internal int TopLeft01;
			internal int TopLeft02;
			internal int TopRight01;
			internal int TopRight02;
			internal int BottomLeft01;
			internal int BottomLeft02;
			internal int BottomRight01;
			internal int BottomRight02;
		}

		/// <summary>
		/// EdgePoint comes first here, unlike the managed SEGMENT_IMAGE, so the order must follow
		/// the native struct and not the managed one.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
		internal struct _NBioScan_SEGMENT_IMAGE
		{
			internal _NBioScan_SEGMENT_EDGE_PT EdgePoint;
			internal uint ImageWidth;
			internal uint ImageHeight;
			unsafe internal byte* Image;
		}

		/// <summary>
		/// A byte count followed by a pointer to ImageCount native segment records; sequential
		/// layout pads after the byte up to the pointer's alignment.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
		internal struct _NBioScan_SEGMENT_IMAGES
		{
			internal byte ImageCount;
			unsafe internal _NBioScan_SEGMENT_IMAGE* SegmentImages;
		}

		/// <summary>
		/// TemplateData points to TemplateCount entries; Process builds one of these in HGlobal
		/// memory for stored templates and receives another from the library.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
		internal struct _NBioScan_TEMPLATES_DATA
		{
			internal NBioScan.Type.TEMPLATE_TYPE TemplateType;
			internal byte TemplateCount;
			unsafe internal _NBioScan_TEMPLATE_DATA* TemplateData;
		}

		/// <summary>
		/// Data points to Length bytes; the wrappers fill Length from the managed array's length.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
		internal struct _NBioScan_TEMPLATE_DATA
		{
			internal NBioScan.Type.FINGER_ID FingerID;
			internal uint Length;
			unsafe internal byte* Data;
		}
		#endregion

		/// <summary>
		/// Status of the most recent wrapper call, overwritten by each one and shared by all
		/// callers of this instance; after construction it holds the result of NBioScan_Init.
		/// </summary>
		public uint m_dwResult;
		/// <summary>
		/// Library handle from NBioScan_Init, passed as the first argument of every native call and
		/// checked against zero in the finalizer.
		/// </summary>
		internal IntPtr m_hNBioScan;

		#region Native function

		/// <summary>
		/// Writes the new library handle through the out parameter and returns a status.
		/// </summary>
		[DllImport("NBioScan.dll", EntryPoint="NBioScan_Init", CallingConvention=CallingConvention.StdCall)]
		private static extern uint NBioScan_Init
		(
			out IntPtr hNBioScan
		);

		/// <summary>
		/// Takes the handle as an out parameter, so the library may write a new value into
		/// m_hNBioScan.
		/// </summary>
		[DllImport("NBioScan.dll", EntryPoint="NBioScan_Terminate", CallingConvention=CallingConvention.StdCall)]
		private static extern uint NBioScan_Terminate
		(
			out IntPtr hNBioScan
		);

		[DllImport("NBioScan.dll", EntryPoint = "NBioScan_GetVersion", CallingConvention = CallingConvention.StdCall)]
		private static extern unsafe uint NBioScan_GetVersion
		(
			IntPtr hNBioScan,
			NBioScan.Type.VERSION* pVersion
		);


		[DllImport("NBioScan.dll", EntryPoint="NBioScan_GetInitInfo", CallingConvention=CallingConvention.StdCall)]
		private static extern unsafe uint NBioScan_GetInitInfo
		(
			IntPtr hNBioScan,
			byte nStructureType,
			void* pInitInfo
		);

		[DllImport("NBioScan.dll", EntryPoint="NBioScan_SetInitInfo", CallingConvention=CallingConvention.StdCall)]
		private static extern unsafe uint NBioScan_SetInitInfo
		(
			IntPtr hNBioScan,
			byte nStructureType,
			void* pInitInfo
		);

		/// <summary>
		/// The library writes the device count and two pointers to arrays it keeps, one of Int16
		/// IDs and one of device records.
		/// </summary>
		[DllImport("NBioScan.dll", EntryPoint="NBioScan_EnumerateDevice", CallingConvention=CallingConvention.StdCall)]
		private static extern unsafe uint NBioScan_EnumerateDevice
		(
			IntPtr hNBioScan,
			uint* pNumDevice,
			short** ppDeviceID,
			_NBioScan_DEVICE_INFO_EX** ppDeviceInfoEx
		);

		[DllImport("NBioScan.dll", EntryPoint="NBioScan_AdjustDevice", CallingConvention=CallingConvention.StdCall)]
		private static extern unsafe uint NBioScan_AdjustDevice
		(
			IntPtr hNBioScan,
			_NBioScan_ADJUST_OPTION* pAdjustOption
		);

		/// <summary>
		/// Takes a device ID from EnumerateDevice or one of the DEVICE_ID values.
		/// </summary>
		[DllImport("NBioScan.dll", EntryPoint="NBioScan_OpenDevice", CallingConvention=CallingConvention.StdCall)]
		private static extern uint NBioScan_OpenDevice
		(
			IntPtr hNBioScan,
			Int16 nDeviceID
		);

		[DllImport("NBioScan.dll", EntryPoint="NBioScan_CloseDevice", CallingConvention=CallingConvention.StdCall)]
		private static extern uint NBioScan_CloseDevice
		(
			IntPtr hNBioScan,
			Int16 nDeviceID
		);

		[DllImport("NBioScan.dll", EntryPoint="NBioScan_GetDeviceInfo", CallingConvention=CallingConvention.StdCall)]
		private static extern unsafe uint NBioScan_GetDeviceInfo
		(
			IntPtr hNBioScan,
			Int16 nDeviceID,
			byte nStructureType,
			void* pDeviceInfo
		);

		[DllImport("NBioScan.dll", EntryPoint="NBioScan_SetDeviceInfo", CallingConvention=CallingConvention.StdCall)]
		private unsafe static extern uint NBioScan_SetDeviceInfo
		(
			IntPtr hNBioScan,
			Int16 nDeviceID,
			byte nStructureType,
			void* pDeviceInfo
		);

		/// <summary>
		/// Writes one byte at a one-byte index on the device.
		/// </summary>
		[DllImport("NBioScan.dll", EntryPoint="NBioScan_WriteDataToDevice", CallingConvention=CallingConvention.StdCall)]
		private static extern uint NBioScan_WriteDataToDevice
		(
			IntPtr hNBioScan,
			byte	nIndex,
			byte	nData
		);

		/// <summary>
		/// Reads one byte at a one-byte index into a caller-supplied byte.
		/// </summary>
		[DllImport("NBioScan.dll", EntryPoint="NBioScan_ReadDataFromDevice", CallingConvention=CallingConvention.StdCall)]
		private static extern unsafe uint NBioScan_ReadDataFromDevice
		(
			IntPtr hNBioScan,
			byte nIndex,
			byte* pnData
		);

		/// <summary>
		/// The caller supplies both buffers and their sizes; the library reports the output length
		/// through lpBytesReturned.
		/// </summary>
		[DllImport("NBioScan.dll", EntryPoint="NBioScan_DeviceIoControl", CallingConvention=CallingConvention.StdCall)]
		private static extern unsafe uint NBioScan_DeviceIoControl
		(
			IntPtr hNBioScan,
			uint dwIoControlCode,
			void* lpInBuffer,
			uint nInBufferSize,
			void* lpOutBuffer,
			uint nOutBufferSize,
			uint* lpBytesReturned
		);

		/// <summary>
		/// Returns the device ID itself rather than a status code.
		/// </summary>
		[DllImport("NBioScan.dll", EntryPoint="NBioScan_GetOpenedDeviceID", CallingConvention=CallingConvention.StdCall)]
		private static extern Int16 NBioScan_GetOpenedDeviceID
		(
			IntPtr hNBioScan
		);

		[DllImport("NBioScan.dll", EntryPoint="NBioScan_CheckFinger", CallingConvention=CallingConvention.StdCall)]
		private static extern unsafe uint NBioScan_CheckFinger
		(
			IntPtr hNBioScan,
			Int32* pbFingerExist
		);

		/// <summary>
		/// The library fills pImage with a buffer it allocates, which NBioScan_FreeImage releases.
		/// </summary>
		[DllImport("NBioScan.dll", EntryPoint="NBioScan_Capture", CallingConvention=CallingConvention.StdCall)]
		private static extern unsafe uint NBioScan_Capture
		(
			IntPtr hNBioScan,
			_NBioScan_CAPTURED_IMAGE* pImage,
			_NBioScan_CAPTURE_OPTION* pCaptureOption
		);

		/// <summary>
		/// pStoredTemplates may be null; pTemplateData receives templates that
		/// NBioScan_FreeTemplates releases.
		/// </summary>
		[DllImport("NBioScan.dll", EntryPoint="NBioScan_Process", CallingConvention=CallingConvention.StdCall)]
		private static extern unsafe uint NBioScan_Process
		(
			IntPtr hNBioScan,
			_NBioScan_PROCESS_OPTION* pProcessOption,
			_NBioScan_CAPTURED_IMAGE* pCapturedImage,
			_NBioScan_TEMPLATES_DATA* pTemplateData,
			_NBioScan_TEMPLATES_DATA* pStoredTemplates
		);

		/// <summary>
		/// Writes a match score and a hit number through the two int pointers.
		/// </summary>
		[DllImport("NBioScan.dll", EntryPoint="NBioScan_CompareTwo", CallingConvention=CallingConvention.StdCall)]
		private static extern unsafe uint NBioScan_CompareTwo
		(
			IntPtr hNBioScan,
			NBioScan.Type.TEMPLATE_TYPE nStoredType,
			_NBioScan_TEMPLATE_DATA* pStoredTemplate,
			NBioScan.Type.TEMPLATE_TYPE nProcessedType,
			_NBioScan_TEMPLATE_DATA* pProcessedTemplate,
			NBioScan.Type.SECURITY_LEVEL nSecuLevel,
			Int32* pnMatchScore,
			Int32* pnHitNumber
		);

		/// <summary>
		/// Fills pSegImage with segment records and buffers that NBioScan_FreeSegImage releases.
		/// </summary>
		[DllImport("NBioScan.dll", EntryPoint="NBioScan_SegmentImage", CallingConvention=CallingConvention.StdCall)]
		private static extern unsafe uint NBioScan_SegmentImage
		(
			IntPtr hNBioScan,
			_NBioScan_CAPTURED_IMAGE* pCapturedImage,
			uint nSegWidth,
			uint nSegHeight,
			_NBioScan_SEGMENT_IMAGES* pSegImage
		);

		/// <summary>
		/// Writes a new image into pRotationImage, later released with NBioScan_FreeImage.
		/// </summary>
		[DllImport("NBioScan.dll", EntryPoint="NBioScan_RotationImage", CallingConvention=CallingConvention.StdCall)]
		private static extern unsafe uint NBioScan_RotationImage
		(
			IntPtr hNBioScan,
			_NBioScan_CAPTURED_IMAGE* pCapturedImage,
			NBioScan.Type.ROTATION_VALUE nAngleValue,
			_NBioScan_CAPTURED_IMAGE* pRotationImage
		);

		/// <summary>
		/// nStructureType selects the layout written to pQualityInfo; the wrapper passes 0 for
		/// _NBioScan_QUALITY_INFO_0.
		/// </summary>
		[DllImport("NBioScan.dll", EntryPoint="NBioScan_GetQualityInfo", CallingConvention=CallingConvention.StdCall)]
		private static extern unsafe uint NBioScan_GetQualityInfo
		(
			IntPtr hNBioScan,
			_NBioScan_CAPTURED_IMAGE* pCapturedImage,
			byte nStructureType,
			void* pQualityInfo
		);

		/// <summary>
		/// Releases only the buffer the library allocated into an image header.
		/// </summary>
		[DllImport("NBioScan.dll", EntryPoint="NBioScan_FreeImage", CallingConvention=CallingConvention.StdCall)]
		private static extern unsafe uint NBioScan_FreeImage
		(
			IntPtr hNBioScan,
			_NBioScan_CAPTURED_IMAGE* pImage
		);

		/// <summary>
		/// Releases template data the library allocated in NBioScan_Process.
		/// </summary>
		[DllImport("NBioScan.dll", EntryPoint="NBioScan_FreeTemplates", CallingConvention=CallingConvention.StdCall)]
		private static extern unsafe uint NBioScan_FreeTemplates
		(
			IntPtr hNBioScan,
			_NBioScan_TEMPLATES_DATA* pTemplatesData
		);

		/// <summary>
		/// Releases segment data the library allocated in NBioScan_SegmentImage.
		/// </summary>
		[DllImport("NBioScan.dll", EntryPoint="NBioScan_FreeSegImage", CallingConvention=CallingConvention.StdCall)]
		private static extern unsafe uint NBioScan_FreeSegImage
		(
			IntPtr hNBioScan,
			_NBioScan_SEGMENT_IMAGES* pSegImage
		);

		#endregion

		/// <summary>
		/// Does not throw when initialisation fails; the status stays in m_dwResult for the caller
		/// to check before using the object.
		/// </summary>
		public NBioScan()
		{
			m_dwResult = NBioScan_Init(out m_hNBioScan);
		}

		/// <summary>
		/// Termination happens only here, so it waits until the garbage collector finalizes the
		/// object, and it runs on the finalizer thread.
		/// </summary>
		~NBioScan()
		{
			if (m_hNBioScan != IntPtr.Zero)
			{
				NBioScan_Terminate(out this.m_hNBioScan);
			}
		}

		/// <summary>
		/// Passes the address of a stack local, so no pinning is needed; Version receives that copy
		/// on success or failure.
		/// </summary>
		public unsafe uint GetVersion(out NBioScan.Type.VERSION Version)
		{
			m_dwResult = 0x00000000;

			NBioScan.Type.VERSION _Version = new NBioScan.Type.VERSION();

			m_dwResult = NBioScan_GetVersion(m_hNBioScan, &_Version);

			Version = _Version;

			return m_dwResult;
		}

		/// <summary>
		/// Both the struct's StructureType and the nStructureType argument are 0, which selects
		/// INIT_INFO_0; InitInfo is returned whatever the status.
		/// </summary>
		public unsafe uint GetInitInfo(out NBioScan.Type.INIT_INFO_0 InitInfo)
		{
			m_dwResult = 0x00000000;

			NBioScan.Type.INIT_INFO_0 _InitInfo = new NBioScan.Type.INIT_INFO_0();
			_InitInfo.StructureType = 0;
			m_dwResult = NBioScan_GetInitInfo(m_hNBioScan, 0, &_InitInfo);

			InitInfo = _InitInfo;

			return m_dwResult;
		}

		/// <summary>
		/// InitInfo arrives by value, so forcing StructureType to 0 here does not change the
		/// caller's struct.
		/// </summary>
		public unsafe uint SetInitInfo(NBioScan.Type.INIT_INFO_0 InitInfo)
		{
			m_dwResult = 0x00000000;

			NBioScan.Type.INIT_INFO_0 _InitInfo = InitInfo;
			_InitInfo.StructureType = 0;
			m_dwResult = NBioScan_SetInitInfo(m_hNBioScan, 0, &_InitInfo);

			return m_dwResult;
		}

		/// <summary>
		/// Shorter overload that calls the three-output version and discards the device records.
		/// </summary>
		public uint EnumerateDevice(out uint NumDevice, out Int16[] DeviceID)
		{
			m_dwResult = 0x00000000;

			NBioScan.Type.DEVICE_INFO_EX[] DeviceInfoEx;

			m_dwResult = EnumerateDevice(out NumDevice, out DeviceID, out DeviceInfoEx);
			
			return m_dwResult;
		}

		/// <summary>
		/// Both arrays stay owned by the library, which has no free call for them, so they are
		/// only copied. On failure DeviceID and DeviceInfoEx stay null.
		/// </summary>
		public unsafe uint EnumerateDevice(out uint NumDevice, out Int16[] DeviceID, out NBioScan.Type.DEVICE_INFO_EX[] DeviceInfoEx)
		{
			m_dwResult = 0x00000000;
			DeviceID = null;
			DeviceInfoEx = null;

			uint _NumDevice = 0;
			short* _pDeviceID = null;
			_NBioScan_DEVICE_INFO_EX* _pDeviceInfoEx = null;
			m_dwResult = NBioScan_EnumerateDevice(m_hNBioScan, &_NumDevice, &_pDeviceID, &_pDeviceInfoEx);

			// NumDevice is copied even when the call fails, so callers should check the status
			// first.
			NumDevice = _NumDevice;

			if (m_dwResult == 0x00000000)
			{
				// Arrays are sized by the reported count; a count of zero gives two empty arrays
				// rather than null.
				DeviceID = new Int16[_NumDevice];
				DeviceInfoEx = new NBioScan.Type.DEVICE_INFO_EX[_NumDevice];

				for (int i = 0; i < _NumDevice; i++)
				{
					// Indexing the native pointers uses each element's size, 2 bytes per ID and
					// 472 per record, so the native layout must match the structs exactly.
					DeviceID[i] = _pDeviceID[i];

					DeviceInfoEx[i].NameID = _pDeviceInfoEx[i].NameID;
					DeviceInfoEx[i].Instance = _pDeviceInfoEx[i].Instance;
					// Each character buffer is read from its first byte up to its first zero byte.
					DeviceInfoEx[i].Name = new string(&_pDeviceInfoEx[i].Name01);
					DeviceInfoEx[i].Description = new string(&_pDeviceInfoEx[i].Description001);
					DeviceInfoEx[i].Dll = new string(&_pDeviceInfoEx[i].Dll01);
					DeviceInfoEx[i].Sys = new string(&_pDeviceInfoEx[i].Sys01);
					DeviceInfoEx[i].bSupportAutoOn = _pDeviceInfoEx[i].bSupportAutoOn;
					DeviceInfoEx[i].bSupportRoll = _pDeviceInfoEx[i].bSupportRoll;
					DeviceInfoEx[i].Brightness = _pDeviceInfoEx[i].Brightness;
					DeviceInfoEx[i].Contrast = _pDeviceInfoEx[i].Contrast;
					DeviceInfoEx[i].Gain = _pDeviceInfoEx[i].Gain;
				}
			}

			return m_dwResult;
		}

		/// <summary>
		/// Only forwards the ID; the library tracks which device is open, as GetOpenedDeviceID
		/// reports.
		/// </summary>
		public uint OpenDevice(Int16 DeviceID)
		{
			m_dwResult = 0x00000000;
			
			m_dwResult = NBioScan_OpenDevice(m_hNBioScan, DeviceID);

			return m_dwResult;
		}

		public uint CloseDevice(Int16 DeviceID)
		{
			m_dwResult = 0x00000000;
			
			m_dwResult = NBioScan_CloseDevice(m_hNBioScan, DeviceID);

			return m_dwResult;
		}

		/// <summary>
		/// Reads structure type 0 into a stack local; DeviceInfo is set even if the call fails.
		/// </summary>
		public unsafe uint GetDeviceInfo(Int16 DeviceID, out NBioScan.Type.DEVICE_INFO_0 DeviceInfo)
		{
			m_dwResult = 0x00000000;

			NBioScan.Type.DEVICE_INFO_0 _DeviceInfo = new NBioScan.Type.DEVICE_INFO_0();
			_DeviceInfo.StructureType = 0;
			m_dwResult = NBioScan_GetDeviceInfo(this.m_hNBioScan, DeviceID, 0, &_DeviceInfo);

			DeviceInfo = _DeviceInfo;

			return m_dwResult;
		}

		/// <summary>
		/// Works on a copy of DeviceInfo with StructureType forced to 0, leaving the caller's value
		/// unchanged.
		/// </summary>
		public unsafe uint SetDeviceInfo(Int16 DeviceID, NBioScan.Type.DEVICE_INFO_0 DeviceInfo)
		{
			m_dwResult = 0x00000000;

			NBioScan.Type.DEVICE_INFO_0 _DeviceInfo = DeviceInfo;
			_DeviceInfo.StructureType = 0;
			m_dwResult = NBioScan_SetDeviceInfo(m_hNBioScan, DeviceID, 0, &_DeviceInfo);

			return m_dwResult;
		}

		public uint WriteDataToDevice(byte nIndex, byte nData)
		{
			m_dwResult = 0x00000000;

			m_dwResult = NBioScan_WriteDataToDevice(this.m_hNBioScan, nIndex, nData);

			return m_dwResult;
		}

		public unsafe uint ReadDataFromDevice(byte nIndex, out byte nData)
		{
			m_dwResult = 0x00000000;
			
			byte _nData = new byte();
			m_dwResult = NBioScan_ReadDataFromDevice(this.m_hNBioScan, nIndex, &_nData);

			nData = _nData;

			return m_dwResult;
		}

		/// <summary>
		/// lpInBuffer is copied into a stack buffer of its exact length, and the library is told
		/// the output buffer holds 1024 bytes. Only dwBytesReturned bytes come back: a reply of 16
		/// bytes gives a 16-byte lpOutBuffer, while a reply of zero bytes leaves lpOutBuffer null
		/// even when the status is success.
		/// </summary>
		public unsafe uint DeviceIoControl(uint dwIoControlCode, byte[] lpInBuffer, out byte[] lpOutBuffer)
		{
			m_dwResult = 0x00000000;
			lpOutBuffer = null;

			byte* pInBuffer = stackalloc byte[lpInBuffer.Length];
			Marshal.Copy(lpInBuffer, 0, (IntPtr)pInBuffer, lpInBuffer.Length);	// lpInBuffer -> pInBuffer

			byte* pOutBuffer = stackalloc byte[1024];
			uint dwBytesReturned = 0;

			m_dwResult = NBioScan_DeviceIoControl
				(
				m_hNBioScan,
				dwIoControlCode,
				pInBuffer,
				(uint)lpInBuffer.Length,
				pOutBuffer,
				1024,
				&dwBytesReturned
				);

			if (dwBytesReturned > 0)
			{
				lpOutBuffer = new byte[dwBytesReturned];
				Marshal.Copy((IntPtr)pOutBuffer, lpOutBuffer, 0, (int)dwBytesReturned);	// pOutBuffer -> lpOutBuffer
			}

			return m_dwResult;
		}

		/// <summary>
		/// Returns the native value directly and leaves m_dwResult unchanged.
		/// </summary>
		public Int16 GetOpenedDeviceID()
		{
			return NBioScan_GetOpenedDeviceID(m_hNBioScan);
		}

		/// <summary>
		/// The flag starts as FALSE, so if the library does not write it, bExistFinger comes back
		/// false.
		/// </summary>
		public unsafe uint CheckFinger(out Boolean bExistFinger)
		{
			m_dwResult = 0x00000000;
			
			Int32 _bExistFinger = NBioScan.Type.FALSE;
			m_dwResult = NBioScan_CheckFinger(m_hNBioScan, &_bExistFinger);

			// Only the exact value 1 counts as true; any other nonzero value reads as false.
			bExistFinger = (_bExistFinger == NBioScan.Type.TRUE);

			return m_dwResult;
		}

		/// <summary>
		/// Unlike the other image wrappers, this one leaves CapturedImage null on a null option or
		/// a failed call rather than returning an empty object.
		/// </summary>
		public unsafe uint Capture(out NBioScan.Type.CAPTURED_IMAGE CapturedImage, NBioScan.Type.CAPTURE_OPTION CaptureOption)
		{
			CapturedImage = null;

			NBioScan.Type.CAPTURED_IMAGE _CapturedImage = new NBioScan.Type.CAPTURED_IMAGE();

			if (CaptureOption == null)
			{
				m_dwResult = NBioScan.Error.INVALID_PARAM;
				return m_dwResult;
			}
			else
				m_dwResult = 0x00000000;

			// The marshaller writes CaptureOption as a native struct (28 bytes in a 32-bit
			// process, 40 in a 64-bit one) into a 50-byte stack buffer, turning the delegate into
			// a function pointer, and the bytes are then read back as the blittable
			// _NBioScan_CAPTURE_OPTION so that its address can be passed.
			byte* pCaptureOption = stackalloc byte[50];
			Marshal.StructureToPtr(CaptureOption, (IntPtr)pCaptureOption, true);
			_NBioScan_CAPTURE_OPTION _CaptureOption = (_NBioScan_CAPTURE_OPTION)Marshal.PtrToStructure((IntPtr)pCaptureOption, typeof(_NBioScan_CAPTURE_OPTION));

			// Header the library fills with the captured image's size, type and buffer pointer.
			_NBioScan_CAPTURED_IMAGE* _pCapturedImage = stackalloc _NBioScan_CAPTURED_IMAGE[1];
			// Only a function pointer reaches the library, so CaptureOption is kept alive through
			// this call; otherwise its callback delegate could be collected while the library may
			// invoke it.
			m_dwResult = NBioScan_Capture(this.m_hNBioScan, _pCapturedImage, &_CaptureOption);
			GC.KeepAlive(CaptureOption);

			if (m_dwResult == 0x00000000)
			{
				// Size in bytes is Width times Height, one byte per pixel; 800 by 750 gives
				// 600000.
				int nImageSize = (int)(_pCapturedImage->Width * _pCapturedImage->Height);

				_CapturedImage.Width = _pCapturedImage->Width;
				_CapturedImage.Height = _pCapturedImage->Height;
				_CapturedImage.CFType = _pCapturedImage->CFType;
				_CapturedImage.Image = new byte[nImageSize];
				// Copied into a new managed array before the native buffer is freed, so the
				// returned image does not depend on library memory.
				Marshal.Copy((IntPtr)_pCapturedImage->Image, _CapturedImage.Image, 0, nImageSize);

				CapturedImage = _CapturedImage;

				// Releases the library's image buffer only on success, because only then does it
				// hold one.
				NBioScan_FreeImage(this.m_hNBioScan, _pCapturedImage);
			}
			
			return m_dwResult;
		}

		/// <summary>
		/// Process without stored templates, which passes null to the library for them.
		/// </summary>
		public uint Process(NBioScan.Type.PROCESS_OPTION ProcessOption, NBioScan.Type.CAPTURED_IMAGE CapturedImage, out NBioScan.Type.TEMPLATES_DATA TemplateData)
		{
			return this.Process(ProcessOption, CapturedImage, out TemplateData, null);
		}

		/// <summary>
		/// On null input or failure, TemplateData is an empty object, not null. The copied image
		/// and stored templates are freed in every path past the null check, and the native
		/// templates are freed with FreeTemplates after copying.
		/// </summary>
		public unsafe uint Process(NBioScan.Type.PROCESS_OPTION ProcessOption, NBioScan.Type.CAPTURED_IMAGE CapturedImage, out NBioScan.Type.TEMPLATES_DATA TemplateData, NBioScan.Type.TEMPLATES_DATA StoredTemplates)
		{
			TemplateData = new NBioScan.Type.TEMPLATES_DATA();

			if (ProcessOption == null || CapturedImage == null)
			{
				m_dwResult = NBioScan.Error.INVALID_PARAM;
				return m_dwResult;
			}
			else
				m_dwResult = 0x00000000;

			// The options are built on the stack and the ten finger IDs are copied in order into
			// FingerID01 to FingerID10.
			_NBioScan_PROCESS_OPTION* _pProcessOption = stackalloc _NBioScan_PROCESS_OPTION[1];

			(*_pProcessOption).TemplateType = ProcessOption.TemplateType;
			(*_pProcessOption).FingerID01 = ProcessOption.FingerID[0];
			(*_pProcessOption).FingerID02 = ProcessOption.FingerID[1];
			(*_pProcessOption).FingerID03 = ProcessOption.FingerID[2];
			(*_pProcessOption).FingerID04 = ProcessOption.FingerID[3];
			(*_pProcessOption).FingerID05 = ProcessOption.FingerID[4];
			(*_pProcessOption).FingerID06 = ProcessOption.FingerID[5];
			(*_pProcessOption).FingerID07 = ProcessOption.FingerID[6];
			(*_pProcessOption).FingerID08 = ProcessOption.FingerID[7];
			(*_pProcessOption).FingerID09 = ProcessOption.FingerID[8];
			(*_pProcessOption).FingerID10 = ProcessOption.FingerID[9];

			_NBioScan_CAPTURED_IMAGE* _pCapturedImage = stackalloc _NBioScan_CAPTURED_IMAGE[1];

			// The library receives its own HGlobal copy of the image, Width * Height bytes, freed
			// at the end of this method.
			int _nImageSize = (int)(CapturedImage.Width * CapturedImage.Height);

			(*_pCapturedImage).CFType = CapturedImage.CFType;
			(*_pCapturedImage).Width = CapturedImage.Width;
			(*_pCapturedImage).Height = CapturedImage.Height;
			(*_pCapturedImage).Image = (byte*)Marshal.AllocHGlobal(_nImageSize);
			Marshal.Copy(CapturedImage.Image, 0, (IntPtr)(*_pCapturedImage).Image, _nImageSize);

			// Each stored template gets an HGlobal block for its data, plus one block for the
			// array of native records; all of them are freed after the call.
			_NBioScan_TEMPLATES_DATA* _pStoredTemplates = stackalloc _NBioScan_TEMPLATES_DATA[1];

			// Without stored templates the library gets null for them.
			if (StoredTemplates == null)
				_pStoredTemplates = null;
			else
			{
				(*_pStoredTemplates).TemplateType = StoredTemplates.TemplateType;
				(*_pStoredTemplates).TemplateCount = StoredTemplates.TemplateCount;
				(*_pStoredTemplates).TemplateData = (_NBioScan_TEMPLATE_DATA*)Marshal.AllocHGlobal(sizeof(_NBioScan_TEMPLATE_DATA) * StoredTemplates.TemplateCount);

				// Bounded by TemplateCount, not by the array length; a byte counter is enough
				// because TemplateCount is itself a byte.
				for (byte i = 0; i < StoredTemplates.TemplateCount; i++)
				{
					(*_pStoredTemplates).TemplateData[i].FingerID = StoredTemplates.TemplateData[i].FingerID;
					(*_pStoredTemplates).TemplateData[i].Length = (uint)StoredTemplates.TemplateData[i].Data.Length;
					(*_pStoredTemplates).TemplateData[i].Data = (byte*)Marshal.AllocHGlobal(StoredTemplates.TemplateData[i].Data.Length);
					Marshal.Copy(StoredTemplates.TemplateData[i].Data, 0, (IntPtr)(*_pStoredTemplates).TemplateData[i].Data, StoredTemplates.TemplateData[i].Data.Length);
				}
			}

			_NBioScan_TEMPLATES_DATA* _pTemplateData = stackalloc _NBioScan_TEMPLATES_DATA[1];
			// _pStoredTemplates is null here when no stored templates were given.
			m_dwResult = NBioScan_Process(this.m_hNBioScan, _pProcessOption, _pCapturedImage, _pTemplateData, _pStoredTemplates);

			if (m_dwResult == 0x00000000)
			{
				// The result is copied field by field from the library's records into new managed
				// objects.
				TemplateData.TemplateType = (*_pTemplateData).TemplateType;
				TemplateData.TemplateCount = (*_pTemplateData).TemplateCount;
				TemplateData.TemplateData = new NBioScan.Type.TEMPLATE_DATA[(*_pTemplateData).TemplateCount];

				for (byte i = 0; i < (*_pTemplateData).TemplateCount; i++)
				{
					TemplateData.TemplateData[i] = new NBioScan.Type.TEMPLATE_DATA();
					TemplateData.TemplateData[i].FingerID = (*_pTemplateData).TemplateData[i].FingerID;
					// Each template's managed array is sized by the Length the library reports for
					// it.
					TemplateData.TemplateData[i].Data = new byte[(*_pTemplateData).TemplateData[i].Length];
					Marshal.Copy((IntPtr)(*_pTemplateData).TemplateData[i].Data, TemplateData.TemplateData[i].Data, 0, (int)(*_pTemplateData).TemplateData[i].Length);
				}

				// The native templates are freed only after every template is copied out.
				NBioScan_FreeTemplates(this.m_hNBioScan, _pTemplateData);
			}

			// These blocks were allocated by this method, so they go back through FreeHGlobal,
			// inner data blocks first and then the array that points to them.
			if (_pStoredTemplates != null)
			{
				for (byte i = 0; i < (*_pStoredTemplates).TemplateCount; i++)
					Marshal.FreeHGlobal((IntPtr)(*_pStoredTemplates).TemplateData[i].Data);
				Marshal.FreeHGlobal((IntPtr)(*_pStoredTemplates).TemplateData);
			}

			// The image copy is freed on success and failure alike.
			Marshal.FreeHGlobal((IntPtr)(*_pCapturedImage).Image);

			return m_dwResult;
		}

		/// <summary>
		/// Both templates are copied into HGlobal blocks, their types travel as separate arguments,
		/// and nMatchScore and nHitNumber stay zero on null input.
		/// </summary>
		public unsafe uint CompareTwo(NBioScan.Type.TEMPLATE_TYPE nStoredType, NBioScan.Type.TEMPLATE_DATA StoredTemplate, NBioScan.Type.TEMPLATE_TYPE nProcessedType, NBioScan.Type.TEMPLATE_DATA ProcessedTemplate, NBioScan.Type.SECURITY_LEVEL nSecuLevel, out Int32 nMatchScore, out Int32 nHitNumber)
		{
			nMatchScore = 0;
			nHitNumber = 0;
			
			if (StoredTemplate == null || ProcessedTemplate == null)
			{
				m_dwResult = NBioScan.Error.INVALID_PARAM;
				return m_dwResult;
			}
			else
				m_dwResult = 0x00000000;

			Int32 _nMatchScore = 0;
			Int32 _nHitNumber =	0;
			
			// Native template records on the stack; only their data buffers come from HGlobal.
			_NBioScan_TEMPLATE_DATA* _pStoredTemplate = stackalloc _NBioScan_TEMPLATE_DATA[1];
			_NBioScan_TEMPLATE_DATA* _pProcessedTemplate = stackalloc _NBioScan_TEMPLATE_DATA[1];

			(*_pStoredTemplate).FingerID = StoredTemplate.FingerID;
			(*_pStoredTemplate).Length = (uint)StoredTemplate.Data.Length;
			(*_pStoredTemplate).Data = (byte*)Marshal.AllocHGlobal(StoredTemplate.Data.Length);
			Marshal.Copy(StoredTemplate.Data, 0, (IntPtr)(*_pStoredTemplate).Data, StoredTemplate.Data.Length);

			(*_pProcessedTemplate).FingerID = ProcessedTemplate.FingerID;
			(*_pProcessedTemplate).Length = (uint)ProcessedTemplate.Data.Length;
			(*_pProcessedTemplate).Data = (byte*)Marshal.AllocHGlobal(ProcessedTemplate.Data.Length);
			Marshal.Copy(ProcessedTemplate.Data, 0, (IntPtr)(*_pProcessedTemplate).Data, ProcessedTemplate.Data.Length);

			m_dwResult = NBioScan_CompareTwo(m_hNBioScan, nStoredType, _pStoredTemplate, nProcessedType, _pProcessedTemplate, nSecuLevel, &_nMatchScore, &_nHitNumber);

			// Score and hit number are copied whether or not the comparison succeeded, so callers
			// should check the status first.
			nMatchScore = _nMatchScore;
			nHitNumber =	_nHitNumber;

			// Both copies are freed after the call in every path past the null check.
			Marshal.FreeHGlobal((IntPtr)(*_pStoredTemplate).Data);
			Marshal.FreeHGlobal((IntPtr)(*_pProcessedTemplate).Data);
			
			return m_dwResult;
		}

		/// <summary>
		/// nSegWidth and nSegHeight pass straight through to the library; SegImage is an empty
		/// object on null input or failure.
		/// </summary>
		public unsafe uint SegmentImage(NBioScan.Type.CAPTURED_IMAGE CapturedImage, uint nSegWidth, uint nSegHeight, out NBioScan.Type.SEGMENT_IMAGES SegImage)
		{
			SegImage = new NBioScan.Type.SEGMENT_IMAGES();
			
			if (CapturedImage == null)
			{
				m_dwResult = NBioScan.Error.INVALID_PARAM;
				return m_dwResult;
			}
			else
				m_dwResult = 0x00000000;

			_NBioScan_CAPTURED_IMAGE* _pCapturedImage = stackalloc _NBioScan_CAPTURED_IMAGE[1];

			int _nImageSize = (int)(CapturedImage.Width * CapturedImage.Height);
			
			(*_pCapturedImage).CFType = CapturedImage.CFType;
			(*_pCapturedImage).Width = CapturedImage.Width;
			(*_pCapturedImage).Height = CapturedImage.Height;
			(*_pCapturedImage).Image = (byte*)Marshal.AllocHGlobal(_nImageSize);
			Marshal.Copy(CapturedImage.Image, 0, (IntPtr)(*_pCapturedImage).Image, _nImageSize);
			
			_NBioScan_SEGMENT_IMAGES* _pSegImage = stackalloc _NBioScan_SEGMENT_IMAGES[1];
			// Segment records, their edge points and their pixel buffers all stay library-owned
			// until NBioScan_FreeSegImage.
			m_dwResult = NBioScan_SegmentImage(this.m_hNBioScan, _pCapturedImage, nSegWidth, nSegHeight, _pSegImage);

			if (m_dwResult == 0x00000000)
			{
				int nSize = 0;

				SegImage.ImageCount = (*_pSegImage).ImageCount;
				SegImage.SegmentImages = new NBioScan.Type.SEGMENT_IMAGE[(*_pSegImage).ImageCount];

				for (byte i = 0; i < (*_pSegImage).ImageCount; i++)
				{
					SegImage.SegmentImages[i] = new NBioScan.Type.SEGMENT_IMAGE();

					SegImage.SegmentImages[i].EdgePoint.TopLeft[0] = (*_pSegImage).SegmentImages[i].EdgePoint.TopLeft01;
					SegImage.SegmentImages[i].EdgePoint.TopLeft[1] = (*_pSegImage).SegmentImages[i].EdgePoint.TopLeft02;
					SegImage.SegmentImages[i].EdgePoint.TopRight[0] = (*_pSegImage).SegmentImages[i].EdgePoint.TopRight01;
					SegImage.SegmentImages[i].EdgePoint.TopRight[1] = (*_pSegImage).SegmentImages[i].EdgePoint.TopRight02;
					SegImage.SegmentImages[i].EdgePoint.BottomLeft[0] = (*_pSegImage).SegmentImages[i].EdgePoint.BottomLeft01;
					SegImage.SegmentImages[i].EdgePoint.BottomLeft[1] = (*_pSegImage).SegmentImages[i].EdgePoint.BottomLeft02;
					SegImage.SegmentImages[i].EdgePoint.BottomRight[0] = (*_pSegImage).SegmentImages[i].EdgePoint.BottomRight01;
					SegImage.SegmentImages[i].EdgePoint.BottomRight[1] = (*_pSegImage).SegmentImages[i].EdgePoint.BottomRight02;
					SegImage.SegmentImages[i].ImageWidth = (*_pSegImage).SegmentImages[i].ImageWidth;
					SegImage.SegmentImages[i].ImageHeight = (*_pSegImage).SegmentImages[i].ImageHeight;

					// Each segment's byte count is its own width times height, so a 200 by 300
					// segment copies 60000 bytes.
					nSize = (int)((*_pSegImage).SegmentImages[i].ImageWidth * (*_pSegImage).SegmentImages[i].ImageHeight);
					SegImage.SegmentImages[i].Image = new byte[nSize];
					Marshal.Copy((IntPtr)(*_pSegImage).SegmentImages[i].Image, SegImage.SegmentImages[i].Image, 0, nSize);
				}

				// Freed only after every segment has been copied, since the copies read through
				// the library's pointers.
				NBioScan_FreeSegImage(this.m_hNBioScan, _pSegImage);
			}
			
			Marshal.FreeHGlobal((IntPtr)(*_pCapturedImage).Image);

			return m_dwResult;
		}

		/// <summary>
		/// Sends a copy of the input image and the chosen quarter turn; the result takes its width,
		/// height and type from the library's output header.
		/// </summary>
		public unsafe uint RotationImage(NBioScan.Type.CAPTURED_IMAGE CapturedImage, NBioScan.Type.ROTATION_VALUE nAngleValue, out NBioScan.Type.CAPTURED_IMAGE RotationImage)
		{
			RotationImage = new NBioScan.Type.CAPTURED_IMAGE();

			if (CapturedImage == null)
			{
				m_dwResult = NBioScan.Error.INVALID_PARAM;
				return m_dwResult;
			}
			else
				m_dwResult = 0x00000000;
			
			_NBioScan_CAPTURED_IMAGE* _pCapturedImage = stackalloc _NBioScan_CAPTURED_IMAGE[1];

			int _nImageSize = (int)(CapturedImage.Width * CapturedImage.Height);
			
			(*_pCapturedImage).CFType = CapturedImage.CFType;
			(*_pCapturedImage).Width = CapturedImage.Width;
			(*_pCapturedImage).Height = CapturedImage.Height;
			(*_pCapturedImage).Image = (byte*)Marshal.AllocHGlobal(_nImageSize);
			Marshal.Copy(CapturedImage.Image, 0, (IntPtr)(*_pCapturedImage).Image, _nImageSize);
			
			_NBioScan_CAPTURED_IMAGE* _pRotationImage = stackalloc _NBioScan_CAPTURED_IMAGE[1];
			m_dwResult = NBioScan_RotationImage(this.m_hNBioScan, _pCapturedImage, nAngleValue, _pRotationImage);

			if (m_dwResult == 0x00000000)
			{
				int nSize = 0;

				RotationImage.CFType = (*_pRotationImage).CFType;
				RotationImage.Width = (*_pRotationImage).Width;
				RotationImage.Height = (*_pRotationImage).Height;

				// The byte count comes from the returned width and height, not from the input's.
				nSize = (int)(RotationImage.Width * RotationImage.Height);
				RotationImage.Image = new byte[nSize];
				Marshal.Copy((IntPtr)(*_pRotationImage).Image, RotationImage.Image, 0, nSize);

				// The rotated buffer is library-owned like a captured one, so it is released with
				// NBioScan_FreeImage.
				NBioScan_FreeImage(this.m_hNBioScan, _pRotationImage);
			}
			
			Marshal.FreeHGlobal((IntPtr)(*_pCapturedImage).Image);

			return m_dwResult;
		}

		/// <summary>
		/// The quality record holds no library-owned pointers, so only the HGlobal image copy needs
		/// freeing afterwards.
		/// </summary>
		public unsafe uint GetQualityInfo(NBioScan.Type.CAPTURED_IMAGE CapturedImage, out NBioScan.Type.QUALITY_INFO_0 QualityInfo)
		{
			QualityInfo = new NBioScan.Type.QUALITY_INFO_0();

			if (CapturedImage == null)
			{
				m_dwResult = NBioScan.Error.INVALID_PARAM;
				return m_dwResult;
			}
			else
				m_dwResult = 0x00000000;

			_NBioScan_CAPTURED_IMAGE* _pCapturedImage = stackalloc _NBioScan_CAPTURED_IMAGE[1];

			int _nImageSize = (int)(CapturedImage.Width * CapturedImage.Height);
			
			(*_pCapturedImage).CFType = CapturedImage.CFType;
			(*_pCapturedImage).Width = CapturedImage.Width;
			(*_pCapturedImage).Height = CapturedImage.Height;
			(*_pCapturedImage).Image = (byte*)Marshal.AllocHGlobal(_nImageSize);
			Marshal.Copy(CapturedImage.Image, 0, (IntPtr)(*_pCapturedImage).Image, _nImageSize);

			// Built on the stack with StructureType 0, matching the structure type argument.
			_NBioScan_QUALITY_INFO_0* _pQualityInfo = stackalloc _NBioScan_QUALITY_INFO_0[1];
			(*_pQualityInfo).StructureType = 0;
			m_dwResult = NBioScan_GetQualityInfo(m_hNBioScan, _pCapturedImage, 0, _pQualityInfo);

			if (m_dwResult == 0x00000000)
			{
				// FingerCount and all ten quality bytes are copied only on success; otherwise
				// QualityInfo keeps its zeroed arrays.
				QualityInfo.FingerCount = (*_pQualityInfo).FingerCount;
				QualityInfo.Quality[0] = (*_pQualityInfo).Quality01;
				QualityInfo.Quality[1] = (*_pQualityInfo).Quality02;
				QualityInfo.Quality[2] = (*_pQualityInfo).Quality03;
				QualityInfo.Quality[3] = (*_pQualityInfo).Quality04;
				QualityInfo.Quality[4] = (*_pQualityInfo).Quality05;
				QualityInfo.Quality[5] = (*_pQualityInfo).Quality06;
				QualityInfo.Quality[6] = (*_pQualityInfo).Quality07;
				QualityInfo.Quality[7] = (*_pQualityInfo).Quality08;
				QualityInfo.Quality[8] = (*_pQualityInfo).Quality09;
				QualityInfo.Quality[9] = (*_pQualityInfo).Quality10;
			}

			Marshal.FreeHGlobal((IntPtr)(*_pCapturedImage).Image);

			return m_dwResult;
		}
	}
}
