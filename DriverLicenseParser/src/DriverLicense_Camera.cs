/*
 * Forwards a camera-capture request to the native `DriverLicense` Objective-C class and wraps the
 * returned native pointer as a managed object.
 */
using System;
using Foundation;
using ObjCRuntime;
using UIKit;

namespace DriverLicenseParser {
	public static unsafe class DriverLicense_Camera {
		// -(NSObject *)captureByCamera:(UIView *)camView hideSerialAlert:(BOOL)hideSerialAlert;
		[Export ("captureByCamera:hideSerialAlert:")]
		public static NSObject CaptureByCamera (this DriverLicense This, UIView camView, bool hideSerialAlert)
		{
			if (camView == null)
				throw new ArgumentNullException ("camView");
			// The message goes to the class handle, not to `This`; `GetNSObject` maps the returned
			// pointer to its managed wrapper.
			return Runtime.GetNSObject (ApiDefinition.Messaging.IntPtr_objc_msgSend_IntPtr_bool (class_ptr, Selector.GetHandle ("captureByCamera:hideSerialAlert:"), camView.Handle, hideSerialAlert));
		}

		/// <summary>
		/// The class handle is looked up by name once, during static initialization.
		/// </summary>
		static readonly nint class_ptr = Class.GetHandle ("DriverLicense");
	}
}
