using System;
using System.Runtime.InteropServices;
using Foundation;
using ZXing;

namespace CameraLib
{
    /// <summary>
    /// The 2D barcode scanner: finds and decodes a 2D barcode (PDF417, QR Code, Data Matrix, Aztec)
    /// in a grayscale picture, one byte a pixel.
    /// </summary>
    [Register ("Barcode2DScanner")]
    public class Barcode2DScanner : NSObject, IBarcode2DScanner
    {
        string code;

        public void RegisterCode (string code)
        {
            this.code = code;
        }

        /// <summary>
        /// encoding is an NSStringEncoding (1 ASCII, 4 UTF-8, 5 ISO Latin 1); the text is empty when
        /// no barcode is found.
        /// </summary>
        public NSString ScanGrayscaleImage (IntPtr pp_image, int width, int height, nuint encoding)
        {
            var pixels = new byte [width * height];
            Marshal.Copy (pp_image, pixels, 0, pixels.Length);
            var reader = new BarcodeReaderGeneric ();
            reader.Options.PossibleFormats = new[] { BarcodeFormat.PDF_417, BarcodeFormat.QR_CODE, BarcodeFormat.DATA_MATRIX, BarcodeFormat.AZTEC };
            reader.Options.TryHarder = true;
            reader.Options.CharacterSet = encoding == 1 ? "US-ASCII" : encoding == 5 ? "ISO-8859-1" : "UTF-8";
            var result = reader.Decode (new PlanarYUVLuminanceSource (pixels, width, height, 0, 0, width, height, false));
            return new NSString (result?.Text ?? "");
        }
    }
}
