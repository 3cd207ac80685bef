/*
 * Read-only contract exposing a library's preview icon, supplier details, and legal and warranty
 * texts as WPF bitmap sources and strings.
 */
using System;
using System.Windows.Media.Imaging;

namespace EvreNor
{
    public interface ILibraryGeneralData
    {
        BitmapSource PreviewIconSource { get; }
        bool PreviewIconFilenameSpecified { get; }
        String Supplier { get; }
        String SupplierLink { get; }
        BitmapSource SupplierIconSource { get; }
        String SupplierVersion { get; }
        String LegalInformation { get; }
        String WarrantyInformation { get; }
    }
}
