using System;
using System.Collections.Generic;
using System.Threading;
using AVFoundation;
using CameraLib;
using CoreFoundation;
using CoreMedia;
using CoreVideo;
using Foundation;
using UIKit;

namespace DriverLicenseParser {
	/// <summary>
	/// The driver's licence parser: reads the AAMVA text of a licence's barcode into its fields. It
	/// works only with the user's serial stored under DriverLicenseParserCurrentSerial.
	/// </summary>
	[Register ("DriverLicense")]
	public class DriverLicense : NSObject, IDriverLicense {
		const string SerialKey = "DriverLicenseParserCurrentSerial";

		public string Country { get; set; }

		public string CountryCode { get; set; }

		public string IIN { get; set; }

		public string JurisdictionCode { get; set; }

		public string ParserName { get; set; }

		public NSDictionary Raw_parsed_fields { get; set; }

		public string Specification { get; set; }

		public NSDictionary Fields => Raw_parsed_fields;

		/// <summary>
		/// Header: "@" LF RS CR "ANSI ", IIN (6), AAMVA version (2), jurisdiction version (2, not in
		/// version 01), number of entries (2), then per subfile its type (2), offset (4) and length
		/// (4), the offset counted from the start of the text. Elements of the DL subfile are a
		/// three-letter ID and a value, each ended by LF, the subfile by CR.
		/// </summary>
		public bool ParseDLString (string dlString, bool hideSerialAlert)
		{
			if (!HasSerial (hideSerialAlert))
				return false;
			int header = dlString.IndexOf ("ANSI ", StringComparison.Ordinal);
			if (header < 0)
				return false;
			try {
				string iin = dlString.Substring (header + 5, 6);
				int entries = header + 13 + (dlString.Substring (header + 11, 2) == "01" ? 0 : 2);
				int count = int.Parse (dlString.Substring (entries, 2));
				for (int i = 0; i < count; i++) {
					string designator = dlString.Substring (entries + 2 + 10 * i, 10);
					if (!designator.StartsWith ("DL", StringComparison.Ordinal))
						continue;
					string subfile = dlString.Substring (int.Parse (designator.Substring (2, 4)), int.Parse (designator.Substring (6, 4)));
					if (!subfile.StartsWith ("DL", StringComparison.Ordinal))
						return false;
					var keys = new List<object> { "IIN" };
					var values = new List<object> { iin };
					foreach (string element in subfile.Substring (2).TrimEnd ('\r').Split ('\n')) {
						if (element.Length >= 3) {
							keys.Add (element.Substring (0, 3));
							values.Add (element.Substring (3));
						}
					}
					IIN = iin;
					Raw_parsed_fields = NSDictionary.FromObjectsAndKeys (values.ToArray (), keys.ToArray ());
					return true;
				}
			} catch (Exception e) when (e is FormatException || e is ArgumentOutOfRangeException) {
			}
			return false;
		}

		/// <summary>
		/// The class method behind DriverLicense_Camera.CaptureByCamera: films with the default camera,
		/// its preview in camView's layer, and gives the first licence that a frame's barcode holds,
		/// or null when none is seen within about two seconds or there is no camera to film with.
		/// </summary>
		[Export ("captureByCamera:hideSerialAlert:")]
		static NSObject CaptureByCamera (UIView camView, bool hideSerialAlert)
		{
			if (!HasSerial (hideSerialAlert))
				return null;
			var device = AVCaptureDevice.DefaultDeviceWithMediaType (AVMediaType.Video);
			var input = device == null ? null : AVCaptureDeviceInput.FromDevice (device);
			if (input == null)
				return null;
			var session = new AVCaptureSession ();
			session.AddInput (input);
			var output = new AVCaptureVideoDataOutput { AlwaysDiscardsLateVideoFrames = true };
			var recorder = new LicenseRecorder ();
			output.SetSampleBufferDelegate (recorder, new DispatchQueue ("DriverLicenseCapture"));
			session.AddOutput (output);
			camView.Layer.AddSublayer (new AVCaptureVideoPreviewLayer (session));
			session.StartRunning ();
			recorder.Captured.Wait (TimeSpan.FromSeconds (2));
			session.StopRunning ();
			return recorder.License;
		}

		class LicenseRecorder : AVCaptureVideoDataOutputSampleBufferDelegate {
			internal readonly ManualResetEventSlim Captured = new ManualResetEventSlim ();
			internal DriverLicense License;

			public override void DidOutputSampleBuffer (AVCaptureOutput captureOutput, CMSampleBuffer sampleBuffer, AVCaptureConnection connection)
			{
				// Each sample buffer is disposed, or the capture pool runs dry and frames stop.
				if (Captured.IsSet) {
					sampleBuffer.Dispose ();
					return;
				}
				var pixelBuffer = (CVPixelBuffer) sampleBuffer.GetImageBuffer ();
				pixelBuffer.Lock (CVPixelBufferLock.ReadOnly);
				string text = new Barcode2DScanner ().ScanGrayscaleImage (pixelBuffer.BaseAddress, (int) pixelBuffer.BytesPerRow, (int) pixelBuffer.Height, (nuint) NSStringEncoding.UTF8);
				pixelBuffer.Unlock (CVPixelBufferLock.ReadOnly);
				pixelBuffer.Dispose ();
				sampleBuffer.Dispose ();
				var license = new DriverLicense ();
				if (license.ParseDLString (text, true)) {
					License = license;
					Captured.Set ();
				}
			}
		}

		static bool HasSerial (bool hideSerialAlert)
		{
			if (!string.IsNullOrWhiteSpace (NSUserDefaults.StandardUserDefaults.StringForKey (SerialKey)))
				return true;
			if (!hideSerialAlert)
				new UIAlertView ("DriverLicenseParser", "No serial number is stored.", null, "OK").Show ();
			return false;
		}
	}
}
