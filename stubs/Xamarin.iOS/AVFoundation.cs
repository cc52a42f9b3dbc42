// Stand-in for the iOS SDK's AVFoundation, CoreVideo and CoreMedia, which don't exist on Linux:
// only the members that parserTest and its two libraries call (README).
using System;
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
		public static AVCaptureDevice DefaultDeviceWithMediaType (string mediaType) => new AVCaptureDevice ();

		public bool FocusPointOfInterestSupported => true;

		public CGPoint FocusPointOfInterest { get; set; }

		public AVCaptureFocusMode FocusMode { get; set; }

		public AVCaptureTorchMode TorchMode { get; set; }

		public CMTime ActiveVideoMinFrameDuration { get; set; }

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
		public static AVCaptureDeviceInput FromDevice (AVCaptureDevice device) => new AVCaptureDeviceInput ();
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

		public AVVideoSettingsUncompressed UncompressedVideoSetting { get; set; }

		public bool AlwaysDiscardsLateVideoFrames { get; set; }

		public void SetSampleBufferDelegate (AVCaptureVideoDataOutputSampleBufferDelegate sampleBufferDelegate, DispatchQueue sampleBufferCallbackQueue)
		{
		}

		public AVCaptureConnection ConnectionFromMediaType (string mediaType) => connection;
	}

	public class AVCaptureSession : NSObject
	{
		public static NSString Preset1280x720 { get; } = new NSString ("AVCaptureSessionPreset1280x720");

		public static NSString Preset640x480 { get; } = new NSString ("AVCaptureSessionPreset640x480");

		public static NSString DidStartRunningNotification { get; } = new NSString ("AVCaptureSessionDidStartRunningNotification");

		public static NSString DidStopRunningNotification { get; } = new NSString ("AVCaptureSessionDidStopRunningNotification");

		public NSString SessionPreset { get; set; }

		public bool CanSetSessionPreset (NSString preset) => true;

		public void AddInput (AVCaptureInput input)
		{
		}

		public void AddOutput (AVCaptureOutput output)
		{
		}

		public void StartRunning ()
		{
		}

		public void StopRunning ()
		{
		}
	}

	public class AVCaptureVideoPreviewLayer : CALayer
	{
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

	public class CVPixelBuffer : CVImageBuffer
	{
		public CVPixelFormatType PixelFormatType { get; }

		public nint Width { get; }

		public nint Height { get; }

		public nint BytesPerRow { get; }

		public IntPtr BaseAddress { get; }

		public void Lock (CVPixelBufferLock lockFlags)
		{
		}

		public void Unlock (CVPixelBufferLock unlockFlags)
		{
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
		public CVImageBuffer GetImageBuffer () => null;
	}
}
