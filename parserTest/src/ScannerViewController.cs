/*
 * Shows a live camera preview and passes camera frames to a barcode scanner, posting any decoded
 * text as a notification. ViewWillAppear builds the capture session, video output, preview layer
 * and a one-second refocus timer, then starts the session; ViewWillDisappear stops the session and
 * removes the layer and timer. Frames arrive on the main queue in the nested OutputRecorder, which
 * copies one frame at a time and decodes it on a background queue. The static state field and the
 * static session are shared between the controller and the recorder: state decides which frames
 * are taken, and a long enough result stops the session and posts "DecoderResultNotification",
 * which decodeResultNotification writes to the console.
 */
using System;
using System.Linq;
using System.Threading;

using Foundation;
using AVFoundation;
using CoreVideo;
using CoreMedia;
using CoreGraphics;

using UIKit;
using CoreFoundation;
using CoreAnimation;
using DriverLicenseParser;
using CameraLib;
using ObjCRuntime;
using System.Runtime.InteropServices;
using System.Drawing;

namespace parserTest
{
	[Register ("ScannerViewController")]
    public partial class ScannerViewController : UIViewController
    {
		/// <summary>
		/// Loads the nib named "ScannerViewController" from the main bundle, since the bundle
		/// argument is null.
		/// </summary>
		public ScannerViewController () : base ("ScannerViewController", null)
		{
		}

		public override void ViewDidLoad ()
		{
			base.ViewDidLoad ();
			// _prevLayer stays null until initCapture succeeds, and startScanning, stopScanning
			// and deinitCapture return early on null, so a device without a camera never touches
			// the static session.
			_prevLayer = null;
			// Results posted by OutputRecorder under this name arrive at decodeResultNotification;
			// the session start and stop notifications drive onVideoStart and onVideoStop, which
			// take and release the device configuration lock.
			NSNotificationCenter.DefaultCenter.AddObserver(new NSString("DecoderResultNotification"), decodeResultNotification);
			NSNotificationCenter.DefaultCenter.AddObserver(AVCaptureSession.DidStartRunningNotification, onVideoStart);
			NSNotificationCenter.DefaultCenter.AddObserver(AVCaptureSession.DidStopRunningNotification, onVideoStop);
		}

        public override void DidReceiveMemoryWarning()
		{
			base.DidReceiveMemoryWarning(); 
		}

        /// <summary>
        /// The recorder accepts a frame only in CAMERA and switches to CAMERA_DECODING while that
        /// frame is decoded. The decode block then returns to CAMERA, so at most one frame is being
        /// decoded at any time. stopScanning sets NORMAL, which makes the recorder drop every
        /// frame.
        /// </summary>
        enum eMainScreenState {
            NORMAL = 0,
            LAUNCHING_CAMERA = 1,
            CAMERA = 2,
            CAMERA_DECODING = 3,
            DECODE_DISPLAY = 4,
            CANCELLING = 5
        }
            
        /// <summary>
        /// Sample-buffer delegate for the video output. initCapture registers it on the main queue,
        /// so the state check and the frame copy run there; only the decode and the state reset run
        /// on a global queue.
        /// </summary>
        public class OutputRecorder : AVCaptureVideoDataOutputSampleBufferDelegate
        {
            /// <summary>
            /// The decode block reads width and height when it runs. The state check keeps the next
            /// frame from overwriting them until that block has set state back to CAMERA.
            /// </summary>
            int width, height, bytesPerRow;
            IntPtr baseAddress;

            public override void DidOutputSampleBuffer (AVCaptureOutput captureOutput, CMSampleBuffer sampleBuffer, AVCaptureConnection connection)
            {
                if (ScannerViewController.state != eMainScreenState.CAMERA) {
                    // Each sample buffer is disposed, or the capture pool runs dry and frames stop.
                    sampleBuffer.Dispose();
                    return;
                }
                
                // Marks the frame as taken; later frames are dropped by the check above until the
                // decode block resets state.
                if (state != eMainScreenState.CAMERA_DECODING) {
                    state = eMainScreenState.CAMERA_DECODING;
                }
                // The pixel buffer is locked so that BaseAddress stays valid for the copy below.
                CVPixelBuffer pixelBuffer = sampleBuffer.GetImageBuffer() as CVPixelBuffer ;
                pixelBuffer.Lock(CVPixelBufferLock.None);

                baseAddress = pixelBuffer.BaseAddress;

                // Sets the size of the copy. For the biplanar format chosen in initCapture, width
                // is taken as bytesPerRow, so row padding is copied too. For example, with
                // bytesPerRow 1280 and height 720 the copy holds 1280 × 720 = 921,600 bytes, one
                // byte per pixel.
                switch (pixelBuffer.PixelFormatType)
                {
                    case CVPixelFormatType.CV420YpCbCr8BiPlanarVideoRange:
                        bytesPerRow = (int)pixelBuffer.BytesPerRow;
                        width = bytesPerRow;
                        height = (int)pixelBuffer.Height;
                        break;

                    case CVPixelFormatType.CV422YpCbCr8 :
                        bytesPerRow = (int)pixelBuffer.BytesPerRow;
                        width = (int)pixelBuffer.Width;
                        height = (int)pixelBuffer.Height;
                        break;
                }   
                        
                // A copy of the frame's pixels, since the base address is valid only until Unlock;
                // the background block frees it.
                IntPtr frameBuffer = Marshal.AllocHGlobal(width * height);
                unsafe { Buffer.MemoryCopy((void*)baseAddress, (void*)frameBuffer, width * height, width * height); }
                // Unlocking and disposing come only after the copy, because the frame's memory is
                // not read again.
                pixelBuffer.Unlock(CVPixelBufferLock.None);
                pixelBuffer.Dispose();
                sampleBuffer.Dispose();


                // Decoding runs off the main queue, so delegate calls and the preview are not held
                // up; the block owns frameBuffer and frees it right after the scan.
                DispatchQueue.GetGlobalQueue( DispatchQueuePriority.High ).DispatchAsync(() => {                                      

                    // The copied frame goes to the scanner with its width and height, and UTF-8 as
                    // the requested encoding.
                    NSString result = new Barcode2DScanner().ScanGrayscaleImage(frameBuffer, width, height, (nuint)NSStringEncoding.UTF8);
                    Marshal.FreeHGlobal(frameBuffer);                               
                    Console.WriteLine("Frame decoded");

                    // A decoded text longer than 4 characters is posted and stops the session;
                    // otherwise the next frame is tried.
                    if (result.Length > 4)
                    {
                        // State returns to CAMERA in both branches. On success, the session stop
                        // and the post are sent to the main queue, so decodeResultNotification
                        // also runs there.
                        ScannerViewController.state = eMainScreenState.CAMERA;
                        DispatchQueue.MainQueue.DispatchAsync(() => {                               
                            _captureSession.StopRunning();
                            // The decoded NSString travels as the notification's object, which
                            // decodeResultNotification prints.
                            NSNotificationCenter.DefaultCenter.PostNotificationName("DecoderResultNotification", result);
                            }
                        );

                    }
                    else
                    {                       
                        ScannerViewController.state = eMainScreenState.CAMERA;                                                            
                    }

                });
            }
        }

		/// <summary>
		/// Capture is built on every appearance and released by ViewWillDisappear.
		/// </summary>
		public override void ViewWillAppear (bool animated)
		{
			// initCapture must run before startScanning, which needs the preview layer and the
			// static session that initCapture sets.
			base.ViewWillAppear (animated);
			initCapture();
			startScanning();
		}

		/// <summary>
		/// Stops the session and releases its preview layer and focus timer; ViewWillAppear builds
		/// them again.
		/// </summary>
		public override void ViewWillDisappear (bool animated)
		{
			base.ViewWillDisappear (animated);
			stopScanning();
			deinitCapture();
            NSNotificationCenter.DefaultCenter.RemoveObserver(this);
		}

		/// <summary>
		/// Static so that OutputRecorder, a nested class holding no controller reference, can stop
		/// the session after a decode.
		/// </summary>
		private static AVCaptureSession _captureSession;
		private AVCaptureDevice _device;
		private AVCaptureVideoPreviewLayer _prevLayer;
        bool running = false;
        NSString lastFormat;
        /// <summary>
        /// Static for the same reason: the recorder reads and writes it from the main queue and
        /// from the decode block.
        /// </summary>
        private static eMainScreenState state;
        private CGImage decodeImage;
        private NSString decodeResult;
        /// <summary>
        /// Repeating one-second timer that calls reFocus; created in initCapture and invalidated in
        /// deinitCapture.
        /// </summary>
        NSTimer focusTimer;

        /// <summary>
        /// Export gives the method the Objective-C selector that the timer in initCapture calls by
        /// name.
        /// </summary>
        [Export ("reFocus")]
        private void reFocus(){
            
            NSError err;
            // On each tick, if the device supports a focus point, focus is set near the frame
            // centre (0.49, 0.49 in the 0 to 1 point-of-interest range) and a single autofocus
            // pass starts; if the lock fails, nothing changes until the next tick.
            if (this._device.LockForConfiguration(out err))
            {
                if (_device.FocusPointOfInterestSupported) {
                    this._device.FocusPointOfInterest = new CGPoint (0.49,0.49);
                    this._device.FocusMode = AVCaptureFocusMode.AutoFocus;
                }
                this._device.UnlockForConfiguration();
            }

        }

        /// <summary>
        /// Switches the torch between on and off under the configuration lock and, where supported,
        /// returns focus to continuous autofocus; devices without torch support are left unchanged.
        /// </summary>
        private void toggleTorch(){
            if (_device.IsTorchModeSupported (AVCaptureTorchMode.On))
            {
                NSError err;
                if (_device.LockForConfiguration(out err))
                {
                    if (_device.TorchMode == AVCaptureTorchMode.On) 
                        _device.TorchMode = AVCaptureTorchMode.Off;
                    else
                        _device.TorchMode = AVCaptureTorchMode.On;


                    if (_device.IsFocusModeSupported (AVCaptureFocusMode.ContinuousAutoFocus))
                        _device.FocusMode = AVCaptureFocusMode.ContinuousAutoFocus;

                    _device.UnlockForConfiguration();
                }
                else
                {

                }
            }
        }

		private void initCapture ()
		{
            this._device = AVCaptureDevice.DefaultDeviceWithMediaType(AVMediaType.Video);
            // With no camera, or with access denied (FromDevice gives null), the screen stays
            // without capture and preview layer.
            if (this._device == null)
                return;
            AVCaptureDeviceInput input = AVCaptureDeviceInput.FromDevice( this._device );
            if (input == null)
                return;

            AVCaptureVideoDataOutput output = new AVCaptureVideoDataOutput();
            AVVideoSettingsUncompressed settingsUncomp = new AVVideoSettingsUncompressed();

            // This biplanar video-range format matches the first case in OutputRecorder, which
            // copies width*height bytes from the frame's base address.
            settingsUncomp.PixelFormatType = CVPixelFormatType.CV420YpCbCr8BiPlanarVideoRange;
            output.UncompressedVideoSetting = settingsUncomp;
            // Late frames are dropped rather than queued, so the recorder keeps working on recent
            // frames while a decode runs.
            output.AlwaysDiscardsLateVideoFrames = true;

            OutputRecorder outputRecorder = new OutputRecorder();
            output.SetSampleBufferDelegate(outputRecorder, CoreFoundation.DispatchQueue.MainQueue);
                        
            _captureSession = new AVCaptureSession();
			_captureSession.AddInput (input);
			_captureSession.AddOutput (output);
            // 1280x720 is preferred and 640x480 is the fallback; if neither preset is accepted,
            // the session keeps its default.
            if (_captureSession.CanSetSessionPreset (AVCaptureSession.Preset1280x720))
            {
                Console.WriteLine("Set preview port to 1280X720");
                _captureSession.SessionPreset = AVCaptureSession.Preset1280x720;
            }
            else if (_captureSession.CanSetSessionPreset(AVCaptureSession.Preset640x480))
            {
                Console.WriteLine("Set preview port to 640X480"); 
                _captureSession.SessionPreset = AVCaptureSession.Preset640x480;
            }
                                
            
            // A minimum frame duration of CMTime(1,15), that is 1/15 second, caps capture at 15
            // frames per second. It is set on the device when the device answers
            // setActiveVideoMinFrameDuration:, otherwise on the output's video connection.
            if (_device.RespondsToSelector(new Selector("setActiveVideoMinFrameDuration:")))
            {
                NSError err;
                _device.LockForConfiguration(out err);
                _device.ActiveVideoMinFrameDuration = new CMTime(1,15);
                _device.UnlockForConfiguration();
            }
            else
            {
                AVCaptureConnection conn = output.ConnectionFromMediaType(AVMediaType.Video);
                conn.VideoMinFrameDuration = new CMTime(1,15);
            }
                                
            // The connection orientation follows the interface orientation. The layer's frame puts
            // the longer view side along the width in landscape and along the height in portrait:
            // a 375 × 667 view gives a 667 × 375 layer in landscape and a 375 × 667 layer in
            // portrait. Other orientation values leave the default orientation and frame.
            _prevLayer = new AVCaptureVideoPreviewLayer (_captureSession);            
            if (InterfaceOrientation == UIInterfaceOrientation.LandscapeLeft)
            {
                _prevLayer.Connection.VideoOrientation = AVCaptureVideoOrientation.LandscapeLeft;
                _prevLayer.Frame = new CGRect(0, 0, Math.Max(View.Frame.Size.Width,View.Frame.Size.Height),Math.Min(View.Frame.Size.Width,View.Frame.Size.Height));
            }
            if (InterfaceOrientation == UIInterfaceOrientation.LandscapeRight)
            {
                _prevLayer.Connection.VideoOrientation = AVCaptureVideoOrientation.LandscapeRight;
                _prevLayer.Frame = new CGRect(0, 0,Math.Max(View.Frame.Size.Width,View.Frame.Size.Height),Math.Min(View.Frame.Size.Width,View.Frame.Size.Height));
            }

            if (InterfaceOrientation == UIInterfaceOrientation.Portrait)
            {
                _prevLayer.Connection.VideoOrientation = AVCaptureVideoOrientation.Portrait;
                _prevLayer.Frame = new CGRect(0, 0, Math.Min(View.Frame.Size.Width, View.Frame.Size.Height), Math.Max(View.Frame.Size.Width, View.Frame.Size.Height));
            }
            if (InterfaceOrientation == UIInterfaceOrientation.PortraitUpsideDown)
            {
                _prevLayer.Connection.VideoOrientation = AVCaptureVideoOrientation.PortraitUpsideDown;
                _prevLayer.Frame = new CGRect(0, 0, Math.Min(View.Frame.Size.Width, View.Frame.Size.Height), Math.Max(View.Frame.Size.Width, View.Frame.Size.Height));
            }

            // Aspect fill covers the whole layer, cropping the video where the aspect ratios
            // differ.
            _prevLayer.VideoGravity = AVLayerVideoGravity.ResizeAspectFill;
            View.Layer.AddSublayer( _prevLayer );

            // Repeating timer that targets this controller; the selector must match the Export
            // name on reFocus.
            focusTimer = NSTimer.CreateScheduledTimer( 1.0 , this, new Selector("reFocus"), null , true);

            CustomOverlay();
		}
            
        private void CustomOverlay(){
            

        }

		/// <summary>
		/// Runs on the session's start notification, and the running flag makes a repeated
		/// notification return at once. When the lock succeeds, it is kept while the session runs,
		/// and focus switches to continuous autofocus where supported.
		/// </summary>
		private void onVideoStart ( NSNotification notification )
		{
            if (this.running) 
            return;
            
			this.running = true;
            NSError err = null;       

            if (_device.LockForConfiguration(out err))
            {
                if (_device.IsFocusModeSupported( AVCaptureFocusMode.ContinuousAutoFocus ))
                    _device.FocusMode = AVCaptureFocusMode.ContinuousAutoFocus;
            }

		}

		private void onVideoStop (NSNotification notification)
		{
            // Returns early unless onVideoStart has marked the session as running; the unlock
            // releases the lock taken there.
            if (!this.running) 
            return;
            
            this._device.UnlockForConfiguration();
			this.running = false;
		}

		/// <summary>
		/// LAUNCHING_CAMERA covers the synchronous StartRunning call; CAMERA afterwards opens the
		/// frame check in OutputRecorder.
		/// </summary>
		private void startScanning ()
		{
			if (_prevLayer == null)
				return;
            state = eMainScreenState.LAUNCHING_CAMERA;

			_captureSession.StartRunning ();
            _prevLayer.Hidden = false;
            state = eMainScreenState.CAMERA;

		}

		/// <summary>
		/// NORMAL makes the recorder dispose any frames still delivered without reading them.
		/// </summary>
		private void stopScanning()
		{
			if (_prevLayer == null)
				return;
			_captureSession.StopRunning ();
            state = eMainScreenState.NORMAL;
            _prevLayer.Hidden = true;
		}

		/// <summary>
		/// Stopping the timer ends reFocus calls. Removing and nulling the layer lets the next
		/// ViewWillAppear build a new one, and makes the start and stop guards see no capture.
		/// </summary>
		private void deinitCapture ()
		{
            if (_prevLayer == null)
                return;
            focusTimer.Invalidate();
            _prevLayer.RemoveFromSuperLayer();
            _prevLayer = null;
		}

        /// <summary>
        /// Prints the decoded text carried as the notification's object, then a fixed message.
        /// </summary>
        private void decodeResultNotification(NSNotification notification){

            if (notification.Object is NSString) {

                Console.WriteLine( notification.Object );
            }           
           

            Console.WriteLine( "The ClockNotification message was posted" );
        }

		/// <summary>
		/// Stops the session, drops the preview layer, then calls the base ViewDidUnload.
		/// </summary>
		public void viewDidUnload ()
		{
			stopScanning ();
			_prevLayer = null;
			base.ViewDidUnload();
		}

		void ReleaseDesignerOutlets ()
		{

		}
    }
}
