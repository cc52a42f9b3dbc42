using System;
using System.CodeDom.Compiler;

using Foundation;
using UIKit;
using DriverLicenseParserBinding;

namespace parserTest
{
	[Register("ViewController")]
	public class ViewController : UIViewController
	{
		[Outlet]
		[GeneratedCode("iOS Designer", "1.0")]
		UIButton camera { get; set; }

		[Outlet]
		[GeneratedCode("iOS Designer", "1.0")]
		UIButton parseBtn { get; set; }

		[Outlet]
		[GeneratedCode("iOS Designer", "1.0")]
		UITextView resultTextView { get; set; }

		public override void ViewDidLoad()
		{
			base.ViewDidLoad();

			// Perform any additional setup after loading the view, typically from a nib.
			this.camera.TouchUpInside += HandleTouchUpInsideCamera;
			this.parseBtn.TouchUpInside += HandleTouchUpInsideParse;
		}

		public override void DidReceiveMemoryWarning()
		{
			base.DidReceiveMemoryWarning();
			// Release any cached data, images, etc that aren't in use.
		}

		void HandleTouchUpInsideParse(object sender, EventArgs e)
		{
			var result = this.resultTextView.Text;


			Console.WriteLine("ErrorMessage: " + DriverLicenseParserBinding.LicenseParserNSError.ErrorMessage);

			DriverLicenseParserBinding.DriverLicenseParser licenseParser = new DriverLicenseParserBinding.DriverLicenseParser(result);

			licenseParser.Parse();

			Console.WriteLine("License params are:");
			Console.WriteLine("Date of birth: " + licenseParser.DateOfBirth.Mdyyyy);
			Console.WriteLine("First Name: " + licenseParser.FirstName);
			Console.WriteLine("Last Name: " + licenseParser.LastName);
			Console.WriteLine("Issuing State: " + licenseParser.IssuingState);
		}

		void HandleTouchUpInsideCamera(object sender, EventArgs e)
		{
			try {
				Console.WriteLine("call show camera");


				var scanController = new ScannerViewController();  
			}
			catch (Exception ex) // SystemInfoException
			{
				ex = ex.InnerException;

				if (ex != null)
				{
					throw ex;
				}
			}
		}

		void ReleaseDesignerOutlets()
		{
			if (camera != null)
			{
				camera.Dispose();
				camera = null;
			}

			if (parseBtn != null)
			{
				parseBtn.Dispose();
				parseBtn = null;
			}

			if (resultTextView != null)
			{
				resultTextView.Dispose();
				resultTextView = null;
			}
		}
	}
}
