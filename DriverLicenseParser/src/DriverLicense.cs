 
/*
 * Binds an Objective-C class deriving from NSObject, with each Export mapping a C# member to a
 * native selector; the string and dictionary properties are set-only, so they cannot be read back.
 */
using CoreGraphics;
using Foundation;
using ObjCRuntime;
using UIKit;

namespace DriverLicenseParser {
	[BaseType (typeof (NSObject))]
	interface IDriverLicense {
		/// <summary>
		/// Retain makes the native setter keep a strong reference to the assigned value.
		/// </summary>
		[Export ("Country", ArgumentSemantic.Retain)]
		string Country { set; }

		[Export ("CountryCode", ArgumentSemantic.Retain)]
		string CountryCode { set; }

		[Export ("IIN", ArgumentSemantic.Retain)]
		string IIN { set; }

		[Export ("JurisdictionCode", ArgumentSemantic.Retain)]
		string JurisdictionCode { set; }

		[Export ("ParserName", ArgumentSemantic.Retain)]
		string ParserName { set; }

		[Export ("Raw_parsed_fields", ArgumentSemantic.Retain)]
		NSDictionary Raw_parsed_fields { set; }

		[Export ("Specification", ArgumentSemantic.Retain)]
		string Specification { set; }

		/// <summary>
		/// The two parameters fill the selector's two colon-marked arguments, in order.
		/// </summary>
		[Export ("parseDLString:hideSerialAlert:")]
		bool ParseDLString (string dlString, bool hideSerialAlert);

		[Export ("fields")]
		NSDictionary Fields { get; }
	}
}
