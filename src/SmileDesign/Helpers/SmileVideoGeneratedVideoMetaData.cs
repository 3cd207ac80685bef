/*
 * Holds a generated video's URL and timestamp and renders them as an HTML section. The section
 * holds a heading with the formatted timestamp, a QR code of the URL embedded as a base64 PNG data
 * URI, and a link to the URL.
 */
using EvreNor.Utils;
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Xml.Linq;

namespace EvreNor.SmileDesign.Helpers
{
    [Serializable]
    public class SmileVideoGeneratedVideoMetaData
    {
        /// <summary>
        /// Gives year-month-day-hour:minute:second with a 24-hour clock.
        /// </summary>
        public const string SmileVidTimeStampFormat = "yyyy-MM-dd-HH:mm:ss";
        public string Url { get; set; } = string.Empty;
        /// <summary>
        /// Without an assigned timestamp, the heading shows DateTime.MinValue in this format.
        /// </summary>
        public DateTime TimeStamp { get; set; } = DateTime.MinValue;

        // Create XML element for HTML
        public XElement CreateHtmlXElement()
        {
            var bitmap = QrCodeProvider.CreateQrCode(Url, 20);
            var memory = new MemoryStream();
            bitmap.Save(memory, ImageFormat.Png);

            // The PNG bytes are inlined in the src attribute, so the HTML needs no separate image
            // file.
            var base64 = Convert.ToBase64String(memory.ToArray());

            var result = new XElement("div");
            result.Add(new XAttribute("class", "section"));
            result.Add(new XElement("h2", TimeStamp.ToString(SmileVidTimeStampFormat)));
            result.Add(new XElement("img", new XAttribute("src", "data:image/png;base64, " + base64), new XAttribute("class", "barcode")));
            result.Add(new XElement("a", new XAttribute("href", Url), "Link"));
            return result;
        }
    }
}
