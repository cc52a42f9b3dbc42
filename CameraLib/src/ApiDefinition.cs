/*
 * Binding definition that exposes the native Barcode2DScanner class to C#, with each Export
 * attribute mapping a method to its Objective-C selector.
 */
using System;
using Foundation;
using ObjCRuntime;
using AVFoundation;

namespace CameraLib
{
    // @interface Barcode2DScanner : NSObject
    [BaseType (typeof(NSObject))]
    interface IBarcode2DScanner
    {
        [Export ("registerCode:")]
        void RegisterCode (string code);

        /// <summary>
        /// The image passes as a raw pointer plus its dimensions, and the result comes back as an
        /// NSString.
        /// </summary>
        [Export ("scanGrayscaleImage:Width:Height:Encoding:")]
        NSString ScanGrayscaleImage (IntPtr pp_image, int width, int height, nuint encoding);
    }
}
