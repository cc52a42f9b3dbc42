/*
 * Home screen with two buttons: one parses a bundled sample text with DriverLicense and shows the
 * parsed fields or "fail" in the text view, and the other presents ScannerViewController. On load,
 * it reads a serial string from an embedded resource and stores it in user defaults under
 * "DriverLicenseParserCurrentSerial".
 */
using System;
using System.IO;
using Foundation;
using UIKit;
using System.Reflection;
using DriverLicenseParser;

namespace parserTest
{
	[Register("ViewController")]
	public partial class ViewController : UIViewController
    {
		public ViewController(IntPtr handle) : base(handle)
        {
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
                        
            parseBtn.TouchUpInside += HandleTouchUpInsideParse;
            camera.TouchUpInside += HandleTouchUpInsideCamera;
                    
            // Embedded resource names are the default namespace plus the file name. If the name
            // does not match, GetManifestResourceStream returns null and the StreamReader
            // constructor throws.
            Assembly assembly = Assembly.GetExecutingAssembly();
            string resourceName = "parserTest.dlpSerial.txt" ;
            string result = "";
            using (Stream stream = assembly.GetManifestResourceStream(resourceName))
            using (StreamReader sr = new StreamReader(stream))
            {
                result = sr.ReadToEnd();
            }
            
            Foundation.NSUserDefaults.StandardUserDefaults.SetString(result,@"DriverLicenseParserCurrentSerial");
            Foundation.NSUserDefaults.StandardUserDefaults.Synchronize ();              
        }

		public override void DidReceiveMemoryWarning ()
		{
			base.DidReceiveMemoryWarning ();
		}

        void HandleTouchUpInsideParse(object sender, EventArgs e)
        {
            DriverLicense dl = new DriverLicense();
            Assembly assembly = Assembly.GetExecutingAssembly();
            string resourceName = "parserTest.testdl.txt" ;
            string result = "";
            using (Stream stream = assembly.GetManifestResourceStream(resourceName))
            using (StreamReader sr = new StreamReader(stream))
            {
                result = sr.ReadToEnd();
            }
            
            // ParseDLString receives the whole sample text with true as its second argument; on
            // false the view shows "fail", otherwise it shows the description of Fields.
            if (!dl.ParseDLString(result,true)) {
                resultTextView.Text = "fail";
            }
            else resultTextView.Text = dl.Fields.Description; 
        }

        /// <summary>
        /// Opens the scanner screen.
        /// </summary>
        void HandleTouchUpInsideCamera(object sender, EventArgs e)
        {
            // Presents a new scanner modally, with animation and no completion handler.
            PresentViewController(new ScannerViewController(), true, null);
        }
	}
}
