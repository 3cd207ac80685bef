using System.Drawing;

using QRCoder;

namespace EvreNor.Utils
{
    /// <summary>
    /// Creates QR codes using QRCoder.
    /// </summary>
    public static class QrCodeProvider
    {
        /// <summary>
        /// Create QrCode for given <paramref name="url"/>. 
        /// </summary>
        /// <param name="pixelsPerModule">
        /// Number of pixels per QR Module (default value is 20)</param>
        public static Bitmap CreateQrCode (string url, int pixelsPerModule = 20)
        {
            using QRCodeGenerator qrGenerator = new ();
            using QRCodeData qrCodeData = qrGenerator.CreateQrCode(url, QRCodeGenerator.ECCLevel.Q);
            using QRCode qrCode = new (qrCodeData);
            // The returned Bitmap belongs to the caller, who disposes it. The generator, code data
            // and renderer are disposed here.
            return qrCode.GetGraphic(pixelsPerModule);
        }

    }
}
