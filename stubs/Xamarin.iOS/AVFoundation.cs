// Stand-in for the iOS SDK's AVFoundation, CoreVideo and CoreMedia, which don't exist on Linux:
// only the members that parserTest and its two libraries call (README). The one camera films the
// grayscale PGM (P5) picture named by CAMERA_FRAME, or blank grey 640x480 frames when it is unset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using CoreAnimation;
using CoreFoundation;
using CoreGraphics;
using CoreMedia;
using CoreVideo;
using Foundation;

namespace AVFoundation
{
	public enum AVCaptureFocusMode
	{
		Locked = 0,
		AutoFocus = 1,
		ContinuousAutoFocus = 2,
	}

	public enum AVCaptureTorchMode
	{
		Off = 0,
		On = 1,
		Auto = 2,
	}

	public enum AVCaptureVideoOrientation
	{
		Portrait = 1,
		PortraitUpsideDown = 2,
		LandscapeRight = 3,
		LandscapeLeft = 4,
	}

	public enum AVLayerVideoGravity
	{
		ResizeAspect,
		ResizeAspectFill,
		Resize,
	}

	public static class AVMediaType
	{
		public const string Video = "vide";
	}

	public class AVCaptureDevice : NSObject
	{
		internal int Width = 640, Height = 480;
		internal byte[] Pixels = Enumerable.Repeat ((byte) 128, 640 * 480).ToArray ();

		/// <summary>
		/// The media type is ignored and a device always comes back, unlike iOS, which returns null
		/// when no capture device of that type exists.
		/// </summary>
		public static AVCaptureDevice DefaultDeviceWithMediaType (string mediaType)
		{
			var device = new AVCaptureDevice ();
			var path = Environment.GetEnvironmentVariable ("CAMERA_FRAME");
			if (string.IsNullOrEmpty (path))
				return device;
			// P5 header: "P5", width, height and maximum value, each followed by white space; "#"
			// starts a comment to the end of the line.
			var data = File.ReadAllBytes (path);
			var fields = new List<string> ();
			int pos = 0;
			while (fields.Count < 4) {
				if (data [pos] == '#')
					while (data [pos] != '\n')
						pos++;
				int start = pos;
				while (!char.IsWhiteSpace ((char) data [pos]))
					pos++;
				if (pos > start)
					fields.Add (Encoding.ASCII.GetString (data, start, pos - start));
				pos++;
			}
			if (fields [0] != "P5")
				throw new InvalidDataException (path + " is no binary PGM (P5) picture");
			device.Width = int.Parse (fields [1]);
			device.Height = int.Parse (fields [2]);
			device.Pixels = data.AsSpan (pos, device.Width * device.Height).ToArray ();
			return device;
		}

		public bool FocusPointOfInterestSupported => true;

		public CGPoint FocusPointOfInterest { get; set; }

		public AVCaptureFocusMode FocusMode { get; set; }

		public AVCaptureTorchMode TorchMode { get; set; }

		public CMTime ActiveVideoMinFrameDuration { get; [Export ("setActiveVideoMinFrameDuration:")] set; }

		/// <summary>
		/// Locking always succeeds with no error here; on iOS it can fail and fill in the error.
		/// </summary>
		public bool LockForConfiguration (out NSError error)
		{
			error = null;
			return true;
		}

		public void UnlockForConfiguration ()
		{
		}

		public bool IsFocusModeSupported (AVCaptureFocusMode focusMode) => true;

		public bool IsTorchModeSupported (AVCaptureTorchMode torchMode) => true;
	}

	public class AVCaptureInput : NSObject
	{
	}

	public class AVCaptureDeviceInput : AVCaptureInput
	{
		internal AVCaptureDevice Device;

		public static AVCaptureDeviceInput FromDevice (AVCaptureDevice device) => new AVCaptureDeviceInput { Device = device };
	}

	public class AVCaptureOutput : NSObject
	{
	}

	public class AVVideoSettingsUncompressed
	{
		public CVPixelFormatType? PixelFormatType { get; set; }
	}

	public class AVCaptureConnection : NSObject
	{
		public AVCaptureVideoOrientation VideoOrientation { get; set; }

		public CMTime VideoMinFrameDuration { get; set; }
	}

	public class AVCaptureVideoDataOutputSampleBufferDelegate : NSObject
	{
		public virtual void DidOutputSampleBuffer (AVCaptureOutput captureOutput, CMSampleBuffer sampleBuffer, AVCaptureConnection connection)
		{
		}
	}

	public class AVCaptureVideoDataOutput : AVCaptureOutput
	{
		readonly AVCaptureConnection connection = new AVCaptureConnection ();
		AVCaptureVideoDataOutputSampleBufferDelegate sampleBufferDelegate;
		DispatchQueue queue;
		int pending;

		public AVVideoSettingsUncompressed UncompressedVideoSetting { get; set; }

		public bool AlwaysDiscardsLateVideoFrames { get; set; }

		public void SetSampleBufferDelegate (AVCaptureVideoDataOutputSampleBufferDelegate sampleBufferDelegate, DispatchQueue sampleBufferCallbackQueue)
		{
			this.sampleBufferDelegate = sampleBufferDelegate;
			queue = sampleBufferCallbackQueue;
		}

		public AVCaptureConnection ConnectionFromMediaType (string mediaType) => connection;

		// Hands a frame to the delegate on its queue; a late one, while the last is still pending,
		// is dropped if asked.
		internal void Deliver (AVCaptureDevice device)
		{
			if (sampleBufferDelegate == null || Interlocked.Exchange (ref pending, 1) == 1 && AlwaysDiscardsLateVideoFrames)
				return;
			// The pixel format is recorded, but the bytes are always the device's one-byte-a-pixel
			// picture, unlike iOS, where the buffer's layout follows the format.
			var pixelBuffer = new CVPixelBuffer (UncompressedVideoSetting?.PixelFormatType ?? default, device.Width, device.Height, device.Pixels);
			queue.DispatchAsync (() => {
				sampleBufferDelegate.DidOutputSampleBuffer (this, new CMSampleBuffer (pixelBuffer), connection);
				pending = 0;
			});
		}
	}

	public class AVCaptureSession : NSObject
	{
		public static NSString Preset1280x720 { get; } = new NSString ("AVCaptureSessionPreset1280x720");

		public static NSString Preset640x480 { get; } = new NSString ("AVCaptureSessionPreset640x480");

		public static NSString DidStartRunningNotification { get; } = new NSString ("AVCaptureSessionDidStartRunningNotification");

		public static NSString DidStopRunningNotification { get; } = new NSString ("AVCaptureSessionDidStopRunningNotification");

		internal static int RunningCount;
		readonly List<AVCaptureVideoDataOutput> outputs = new List<AVCaptureVideoDataOutput> ();
		AVCaptureDevice device;
		Timer timer;

		public NSString SessionPreset { get; set; }

		/// <summary>
		/// Any preset is accepted and none changes the frame size, unlike iOS, which can refuse a
		/// preset and films at the chosen size.
		/// </summary>
		public bool CanSetSessionPreset (NSString preset) => true;

		public void AddInput (AVCaptureInput input)
		{
			device = ((AVCaptureDeviceInput) input).Device;
		}

		public void AddOutput (AVCaptureOutput output)
		{
			outputs.Add ((AVCaptureVideoDataOutput) output);
		}

		// Films a frame about every 1/15 s for each output.
		public void StartRunning ()
		{
			if (timer != null)
				return;
			Interlocked.Increment (ref RunningCount);
			timer = new Timer (_ => outputs.ForEach (output => output.Deliver (device)), null, 0, 1000 / 15);
			NSNotificationCenter.DefaultCenter.PostNotificationName (DidStartRunningNotification, this);
		}

		public void StopRunning ()
		{
			if (timer == null)
				return;
			timer.Dispose ();
			timer = null;
			Interlocked.Decrement (ref RunningCount);
			NSNotificationCenter.DefaultCenter.PostNotificationName (DidStopRunningNotification, this);
		}
	}

	public class AVCaptureVideoPreviewLayer : CALayer
	{
		/// <summary>
		/// The session is ignored and the layer shows nothing, whereas on iOS it draws the
		/// session's live video.
		/// </summary>
		public AVCaptureVideoPreviewLayer (AVCaptureSession session)
		{
		}

		public AVCaptureConnection Connection { get; } = new AVCaptureConnection ();

		public AVLayerVideoGravity VideoGravity { get; set; }
	}
}

namespace CoreVideo
{
	public enum CVPixelFormatType : uint
	{
		CV422YpCbCr8 = 0x32767579,
		CV420YpCbCr8BiPlanarVideoRange = 0x34323076,
	}

	public enum CVPixelBufferLock : ulong
	{
		None = 0,
		ReadOnly = 1,
	}

	public class CVImageBuffer : NSObject
	{
	}

	// Its pixels are at BaseAddress only while it is locked.
	public class CVPixelBuffer : CVImageBuffer
	{
		readonly byte[] pixels;

		internal CVPixelBuffer (CVPixelFormatType pixelFormatType, int width, int height, byte[] pixels)
		{
			PixelFormatType = pixelFormatType;
			Width = BytesPerRow = width;
			Height = height;
			this.pixels = pixels;
		}

		public CVPixelFormatType PixelFormatType { get; }

		public nint Width { get; }

		public nint Height { get; }

		/// <summary>
		/// This always equals Width here, with no row padding; on iOS it may be larger.
		/// </summary>
		public nint BytesPerRow { get; }

		public IntPtr BaseAddress { get; private set; }

		public void Lock (CVPixelBufferLock lockFlags)
		{
			BaseAddress = Marshal.AllocHGlobal (pixels.Length);
			Marshal.Copy (pixels, 0, BaseAddress, pixels.Length);
		}

		public void Unlock (CVPixelBufferLock unlockFlags)
		{
			Marshal.FreeHGlobal (BaseAddress);
			BaseAddress = IntPtr.Zero;
		}
	}
}

namespace CoreMedia
{
	public struct CMTime
	{
		public CMTime (long value, int timescale)
		{
			Value = value;
			TimeScale = timescale;
		}

		public long Value { get; }

		public int TimeScale { get; }
	}

	public class CMSampleBuffer : NSObject
	{
		readonly CVImageBuffer imageBuffer;

		internal CMSampleBuffer (CVImageBuffer imageBuffer)
		{
			this.imageBuffer = imageBuffer;
		}

		public CVImageBuffer GetImageBuffer () => imageBuffer;
	}
}
