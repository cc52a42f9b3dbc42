using Foundation;
using System.CodeDom.Compiler;

namespace parserTest
{
	partial class ViewController
	{
		[Outlet]
		[GeneratedCode ("iOS Designer", "1.0")]
		UIKit.UIButton camera { get; set; }

		[Outlet]
		[GeneratedCode ("iOS Designer", "1.0")]
		UIKit.UIButton parseBtn { get; set; }

		[Outlet]
		[GeneratedCode ("iOS Designer", "1.0")]
		UIKit.UITextView resultTextView { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (camera != null) {
				camera.Dispose ();
				camera = null;
			}
			if (parseBtn != null) {
				parseBtn.Dispose ();
				parseBtn = null;
			}
			if (resultTextView != null) {
				resultTextView.Dispose ();
				resultTextView = null;
			}
		}
	}
}
