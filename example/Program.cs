using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using CameraLib;
using DriverLicenseParser;
using Foundation;
using UIKit;

namespace Example
{
	// The caller's view of the two libraries: CameraLib scans a picture, DriverLicenseParser
	// captures a licence with the camera.
	class Program
	{
		static void Main (string[] args)
		{
			if (args.Length != 3) {
				Console.WriteLine ("usage: Example CODE PICTURE.pgm SERIAL");
				return;
			}
			var scanner = new Barcode2DScanner ();
			scanner.RegisterCode (args [0]);
			// A binary PGM (P5) picture: "P5", width, height and maximum value, then a byte a pixel.
			var picture = File.ReadAllBytes (args [1]);
			var header = Encoding.ASCII.GetString (picture, 0, 32).Split ((char[]) null, 4, StringSplitOptions.RemoveEmptyEntries);
			int width = int.Parse (header [1]), height = int.Parse (header [2]);
			var pixels = GCHandle.Alloc (picture, GCHandleType.Pinned);
			// 4 is NSUTF8StringEncoding.
			Console.WriteLine ("Scanned: " + scanner.ScanGrayscaleImage (pixels.AddrOfPinnedObject () + picture.Length - width * height, width, height, (nuint) NSStringEncoding.UTF8));
			pixels.Free ();

			NSUserDefaults.StandardUserDefaults.SetString (args [2], "DriverLicenseParserCurrentSerial");
			var license = new DriverLicense ().CaptureByCamera (new UIView (), false) as DriverLicense;
			Console.WriteLine (license == null ? "no licence was captured" : "Captured: " + license.Fields.Description);
		}
	}
}
