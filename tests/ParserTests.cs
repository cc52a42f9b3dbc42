/*
 * Drives the driver-licence parser in process with xUnit facts. Some facts run the app's entry
 * point with scripted console commands and read what it prints; others build the storyboard's
 * views or DriverLicense objects directly. Each fact first sets the state it relies on, such as
 * the serial under the user-defaults key and the CAMERA_FRAME picture path. Because user defaults,
 * the console streams and environment variables are shared by the whole process, parallel test
 * runs are turned off.
 */
using System;
using System.IO;
using System.Linq;
using DriverLicenseParser;
using Foundation;
using UIKit;
using Xunit;

// The stand-in's host (run loop, user defaults, notification center) is static.
[assembly: CollectionBehavior (DisableTestParallelization = true)]

namespace Tests
{
	public class ParserTests
	{
		/// <summary>
		/// User-defaults key holding the serial; the facts write it directly to switch parsing and
		/// capture between allowed and refused.
		/// </summary>
		const string SerialKey = "DriverLicenseParserCurrentSerial";

		// Runs the app's own entry point with the typed commands as standard input, and returns what it printed.
		internal static string RunApp (string input)
		{
			var output = new StringWriter ();
			Console.SetIn (new StringReader (input));
			Console.SetOut (output);
			try {
				// The reflective call returns only when the entry point does, so all printed
				// output is in the writer by then.
				typeof (parserTest.AppDelegate).Assembly.EntryPoint.Invoke (null, new object[] { new string[0] });
			} finally {
				// Standard output is put back as an auto-flushing writer even if the app throws,
				// so later facts and the runner print normally; standard input stays redirected.
				Console.SetOut (new StreamWriter (Console.OpenStandardOutput ()) { AutoFlush = true });
			}
			return output.ToString ();
		}

		[Fact]
		public void StartAndParseWithoutSerialShowsFail ()
		{
			var output = RunApp ("tap Parse\n");

			// Parse and Camera must appear as consecutive bracketed lines, and the run must finish
			// by printing fail.
			Assert.Contains ("[Parse]\n[Camera]\n", output);
			Assert.EndsWith ("fail\n", output);
		}

		[Fact]
		public void ParseBehindTheSerialShowsTheLicenceFields ()
		{
			var controller = UIStoryboard.FromName ("Main", null).InstantiateInitialViewController ();
			var views = controller.View.Subviews;
			// The serial is stored before the tap, so the parse triggered by the tap runs with it
			// in place.
			NSUserDefaults.StandardUserDefaults.SetString ("test serial", SerialKey);

			views.OfType<UIButton> ().Single (b => b.CurrentTitle == "Parse").SendActionForControlEvents (UIControlEvent.TouchUpInside);

			// The result reads as a dictionary-style dump: an opening brace, then indented "key =
			// value;" lines.
			var text = views.OfType<UITextView> ().Single ().Text;
			Assert.StartsWith ("{\n", text);
			Assert.Contains ("    DCS = SAMPLE;\n", text);
			Assert.Contains ("    IIN = 636014;\n", text);
		}

		[Fact]
		public void ParseDLStringRefusesWithoutSerialOrAamvaText ()
		{
			var licence = "@\n\u001e\rANSI 636014100001DL00310016DLDAQD1\nDCSDOE\n\r";
			NSUserDefaults.StandardUserDefaults.SetString ("", SerialKey);
			// An empty serial refuses even this licence text. With a serial set, the text is
			// accepted, but text without its header is refused, and so is the header with its
			// marker replaced.
			Assert.False (new DriverLicense ().ParseDLString (licence, true));

			NSUserDefaults.StandardUserDefaults.SetString ("test serial", SerialKey);
			Assert.True (new DriverLicense ().ParseDLString (licence, true));
			Assert.False (new DriverLicense ().ParseDLString ("DAQD1\nDCSDOE\n", true));
			Assert.False (new DriverLicense ().ParseDLString (licence.Replace ("0001DL0031", "0001ID0031"), true));
		}

		[Fact]
		public void CaptureByCameraGivesTheFilmedLicence ()
		{
			// The picture file is looked up next to the test binaries.
			Environment.SetEnvironmentVariable ("CAMERA_FRAME", Path.Combine (AppContext.BaseDirectory, "license.pgm"));
			NSUserDefaults.StandardUserDefaults.SetString ("test serial", SerialKey);

			var licence = new DriverLicense ().CaptureByCamera (new UIView (), true) as DriverLicense;

			Assert.Contains ("    DCS = SAMPLE;\n", licence.Fields.Description);
		}

		[Fact]
		public void CaptureByCameraRefusesWithoutSerialAndThrowsWithoutView ()
		{
			NSUserDefaults.StandardUserDefaults.SetString ("", SerialKey);

			Assert.Null (new DriverLicense ().CaptureByCamera (new UIView (), true));
			// A null view throws instead of returning null as the refusal case does.
			Assert.Throws<ArgumentNullException> (() => new DriverLicense ().CaptureByCamera (null, true));
		}
	}
}
