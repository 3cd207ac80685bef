// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.TypeExtensions.FileUtils+FileContentInSubdirectoriesCachePreviewFileEntry.
namespace DentalConfig.TypeExtensions;

public partial class FileUtils
{
    public partial class FileContentInSubdirectoriesCachePreviewFileEntry
    {
    }
}
