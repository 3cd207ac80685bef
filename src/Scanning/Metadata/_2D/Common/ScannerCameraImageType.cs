/*
 * A fixed set of scanner capture image types, each with a stable ID and a display name. The
 * display names are looked up from the translation table when the class is first initialized.
 * AllImageTypes lists the three instances with NoneImageType first, and ToString returns the ID.
 */
using DentalConfig;
using System.Collections.Generic;

namespace EvreNor.Scanning.Metadata._2D.Common
{
    /// <summary>
    /// The different types of capture images of the scanner
    /// </summary>
    public class ScannerCameraImageType
    {
        /// <summary>
        /// The untranslated key, which is also what ToString returns.
        /// </summary>
        public string ID { get; }
        public string FriendlyName { get; }

        private ScannerCameraImageType(string id, string friendlyName)
        {
            ID = id;
            FriendlyName = friendlyName;
        }

        /// <summary>
        /// The friendly name is read from the translation table once, during static initialization,
        /// so a later change of language is not reflected.
        /// </summary>
        public static readonly ScannerCameraImageType Color = new ScannerCameraImageType("Color", ConfigBase.Translation["ScanDataAdditionalImageViewer.ImageType.Color"]);
        public static readonly ScannerCameraImageType NearInfrared = new ScannerCameraImageType("NearInfrared", ConfigBase.Translation["ScanDataAdditionalImageViewer.ImageType.NearInfrared"]);
        public static readonly ScannerCameraImageType NoneImageType = new ScannerCameraImageType("NoneImageType", ConfigBase.Translation["ScanDataAdditionalImageViewer.ImageType.NoneImageType"]);

        /// <summary>
        /// The order here is the list order seen by callers, with NoneImageType first.
        /// </summary>
        public static IReadOnlyList<ScannerCameraImageType> AllImageTypes = new List<ScannerCameraImageType>() { NoneImageType, Color, NearInfrared };

        public override string ToString()
        {
            return ID;
        }
    }
}
