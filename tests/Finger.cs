using System;
using System.IO;
using System.Text;
using NITGEN.SDK.NBioScan;

// NBIOSCAN_FINGER is one setting for the whole process, so the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Finger images for the tests: grey gradients on white, and the PGM file that stands for the
/// finger on the sensor.
/// </summary>
static class Finger
{
	public const int Width = 160;
	public const int Height = 180;

	/// <summary>
	/// One finger per band of columns [left, left + 50), rows 30 to 149. Even-numbered fingers
	/// darken from top to bottom, odd-numbered ones from left to right.
	/// </summary>
	public static NBioScan.Type.CAPTURED_IMAGE Image(params int[] lefts)
	{
		NBioScan.Type.CAPTURED_IMAGE image = new NBioScan.Type.CAPTURED_IMAGE();
		image.Width = Width;
		image.Height = Height;
		image.CFType = NBioScan.Type.CF_TYPE.FLAT_SINGLE;
		image.Image = new byte[Width * Height];

		for (int y = 0; y < Height; y++)
			for (int x = 0; x < Width; x++)
			{
				image.Image[y * Width + x] = 255;
				for (int i = 0; i < lefts.Length; i++)
					if (x >= lefts[i] && x < lefts[i] + 50 && y >= 30 && y < 150)
						image.Image[y * Width + x] = (byte)(i % 2 == 0 ? y - 30 : (x - lefts[i]) * 2);
			}
		return image;
	}

	/// <summary>
	/// Writes the image as an 8-bit binary PGM file and puts it on the sensor.
	/// </summary>
	public static void Place(NBioScan.Type.CAPTURED_IMAGE image)
	{
		string path = Path.Combine(Path.GetTempPath(), "nbioscan-tests-" + System.Diagnostics.Process.GetCurrentProcess().Id + ".pgm");
		using (FileStream file = File.Create(path))
		{
			byte[] header = Encoding.ASCII.GetBytes("P5\n" + image.Width + " " + image.Height + "\n255\n");
			file.Write(header, 0, header.Length);
			file.Write(image.Image, 0, image.Image.Length);
		}
		Environment.SetEnvironmentVariable("NBIOSCAN_FINGER", path);
	}

	public static void Remove()
	{
		string path = Environment.GetEnvironmentVariable("NBIOSCAN_FINGER");
		if (path != null)
			File.Delete(path);
		Environment.SetEnvironmentVariable("NBIOSCAN_FINGER", null);
	}
}
