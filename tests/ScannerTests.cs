using System;
using System.IO;
using System.Runtime.InteropServices;
using CameraLib;
using Xunit;

namespace Tests
{
	public class ScannerTests
	{
		[Fact]
		public void CameraScansTheLicenceBarcode ()
		{
			Environment.SetEnvironmentVariable ("CAMERA_FRAME", Path.Combine (AppContext.BaseDirectory, "license.pgm"));

			var output = ParserTests.RunApp ("tap Camera\n");

			Assert.Contains ("== ScannerViewController ==\n", output);
			Assert.Contains ("\nDCSSAMPLE\n", output);
			Assert.Contains ("The ClockNotification message was posted\n", output);
		}

		[Fact]
		public void ScanGrayscaleImageWithoutBarcodeGivesEmptyText ()
		{
			var picture = GCHandle.Alloc (new byte [640 * 480], GCHandleType.Pinned);
			try {
				Assert.Equal ("", new Barcode2DScanner ().ScanGrayscaleImage (picture.AddrOfPinnedObject (), 640, 480, 4).ToString ());
			} finally {
				picture.Free ();
			}
		}
	}
}
