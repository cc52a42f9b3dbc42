/*
 * Shows a live camera preview that fills the controller's view, and logs barcode text when a
 * decode notification arrives. Each time the view is about to appear, ViewWillAppear hides the
 * status and navigation bars and calls initCapture. initCapture builds a new 640x480 capture
 * session and adds its preview layer on top of the view. startScanning takes the same route.
 */
using UIKit;

using System;
using System.Timers;
using Foundation;
using AVFoundation;
using CoreAnimation;
using CoreVideo;
using CoreMedia;
using CoreGraphics;

namespace parserTest
{
    [Register("ScannerViewController")]
    public class ScannerViewController : UIViewController
    {

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            CustomOverlay();
        }

        public override void DidReceiveMemoryWarning()
        {
            base.DidReceiveMemoryWarning();
            Console.WriteLine("DidReceiveMemoryWarning");
            // Release any cached data, images, etc that aren't in use.
        }

        public override void ViewWillAppear(bool animated)
        {
            base.ViewWillAppear(animated);

            UIApplication.SharedApplication.SetStatusBarHidden(true, false);
            // The controller must sit inside a navigation controller, because NavigationController
            // is null otherwise and this call would throw.
            this.NavigationController.SetNavigationBarHidden(true, false);

            // Each appearance runs initCapture again, which creates another session and stacks
            // another preview layer.
            this.initCapture();
        }

        public void viewWillDisappear(bool animated)
        {
            base.ViewWillDisappear(animated);
        }

        void reFocus()
        {
        }

        void toggleTorch()
		{
			Console.WriteLine("toggle torch");
		}

		#region AV Capture
		void initCapture()
		{
			// setup input and ouput devices
			var captureDevice = AVCaptureDevice.DefaultDeviceWithMediaType(AVMediaType.Video);
			// When the device has no video camera, nothing is set up and the view stays empty.
			if (captureDevice == null)
			{
				return;
			}

			NSError error = null;
			var input = new AVCaptureDeviceInput(captureDevice, out error);

			var output = new AVCaptureVideoDataOutput();
			if (input != null)
			{
				var captureSession = new AVCaptureSession
				{
					SessionPreset = AVCaptureSession.Preset640x480
				};
				// route the output of the capture session to our PreviewLayer
				captureSession.AddOutput(output);
				captureSession.AddInput(input);

				// create a VideoDataOutput and add it to the sesion
				var videoSettings = new CVPixelBufferAttributes
				{
					PixelFormatType = CVPixelFormatType.CV32BGRA
				}.Dictionary;

				// configure the output
				output.WeakVideoSettings = videoSettings;

				// CMTime(1, 30) is 1/30 of a second, which caps delivered frames at 30 per second.
				output.MinFrameDuration = new CMTime(1, 30);

				// The frame is copied from the view bounds at this moment, and ResizeAspectFill
				// crops the 640x480 image to fill it.
				var previewLayer = new AVCaptureVideoPreviewLayer(captureSession)
				{
					VideoGravity = AVLayerVideoGravity.ResizeAspectFill,
					Frame = View.Bounds,
					Connection =
					{
						VideoOrientation = AVCaptureVideoOrientation.Portrait
					}
				};
                captureSession.StartRunning();
				View.Layer.AddSublayer(previewLayer);
			}
		}
        void CustomOverlay()
        {
        }
		void onVideoStart(NSNotification notification)
		{
		}

        void onVideoStop(NSNotification notification)
        {
        }

		void startScanning()
		{
			initCapture();
		}

		void stopScanning()
		{
		}

		void deinitCapture()
		{
			this.stopScanning();
		}
		#endregion
		#region ZxingRead
		void decodeResultNotification(NSNotification notification)
		{
			Console.WriteLine("DAM decodeResultNotification IOS");
			var scanResult = notification.Object;
			// The printed text comes from the shared Global field, not from the notification
			// object, which only gates the log.
			if (scanResult != null)
			{
				Console.WriteLine(Global.barcodeInformationString);
			}
		}
		#endregion
        void ReleaseDesignerOutlets()

		{
		}
	}
}
