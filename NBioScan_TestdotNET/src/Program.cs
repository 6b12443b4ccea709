using System;
using System.Windows.Forms;

namespace NBioScan_TestdotNET
{
	/// <summary>
	/// Start of the test program => opens the device and runs the CheckFinger Dialog with it.
	/// </summary>
	public class Program
	{
		[STAThread]
		static void Main()	{
			NITGEN.SDK.NBioScan.NBioScan objNBioScan = new NITGEN.SDK.NBioScan.NBioScan();

			objNBioScan.OpenDevice( NITGEN.SDK.NBioScan.NBioScan.Type.DEVICE_ID.AUTO );
			Application.Run( new CheckFinger( objNBioScan ) );
			objNBioScan.CloseDevice( NITGEN.SDK.NBioScan.NBioScan.Type.DEVICE_ID.AUTO );
		}
	}
}
