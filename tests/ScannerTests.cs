/*
 * Checks the camera scanning path three ways: a full app run that taps Camera with a frame file
 * supplied, the scanner controller's capture session counted through AVCaptureSession
 * notifications, and the barcode scanner on a blank picture. It reuses ParserTests.RunApp and its
 * process-wide state.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using AVFoundation;
using CameraLib;
using Foundation;
using parserTest;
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
		public void ScannerStopsCaptureWhenItDisappearsAndStartsItOnReturn ()
		{
			// With no frame file set, only session starts and stops are counted.
			Environment.SetEnvironmentVariable ("CAMERA_FRAME", null);
			int starts = 0, stops = 0;
			var started = NSNotificationCenter.DefaultCenter.AddObserver (AVCaptureSession.DidStartRunningNotification, _ => starts++);
			var stopped = NSNotificationCenter.DefaultCenter.AddObserver (AVCaptureSession.DidStopRunningNotification, _ => stops++);
			var scanner = new ScannerViewController ();
			// Reading View loads the controller's view before the appearance calls.
			_ = scanner.View;

			for (int i = 0; i < 2; i++) {
				scanner.ViewWillAppear (false);
				scanner.ViewWillDisappear (false);
			}
			NSNotificationCenter.DefaultCenter.RemoveObserver (started);
			NSNotificationCenter.DefaultCenter.RemoveObserver (stopped);

			// Two appear/disappear rounds must give exactly two starts and two stops.
			Assert.Equal (2, starts);
			Assert.Equal (2, stops);
		}

		[Fact]
		public void ScanGrayscaleImageWithoutBarcodeGivesEmptyText ()
		{
			// The buffer is pinned so its address stays fixed while it is scanned; it is freed in
			// finally.
			var picture = GCHandle.Alloc (new byte [640 * 480], GCHandleType.Pinned);
			try {
				Assert.Equal ("", new Barcode2DScanner ().ScanGrayscaleImage (picture.AddrOfPinnedObject (), 640, 480, (nuint) NSStringEncoding.UTF8).ToString ());
			} finally {
				picture.Free ();
			}
		}
	}
}
