using System.Windows.Media.Imaging;

namespace EvreNor
{
    /// <summary>
    /// Interface to provide the access to general data of a ToothLibraryFileXML file.
    /// </summary>
    public interface ILibraryGeneralData
    {
        BitmapSource PreviewIconSource { get; }
        /// <summary>
        /// Reports whether an icon file name was given, separately from the loaded
        /// PreviewIconSource.
        /// </summary>
        bool PreviewIconFilenameSpecified { get; }

        string Supplier { get; }
        string SupplierLink { get; }
        BitmapSource SupplierIconSource { get; }
        /// <summary>
        /// The same pairing as the preview icon: a name flag beside the loaded image.
        /// </summary>
        bool SupplierIconFilenameSpecified { get; }
        string SupplierVersion { get; }

        string LegalInformation { get; }
        string WarrantyInformation { get; }
    }
}
