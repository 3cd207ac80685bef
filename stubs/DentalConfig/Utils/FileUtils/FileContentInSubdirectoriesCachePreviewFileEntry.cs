// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.Utils.FileUtils.FileContentInSubdirectoriesCachePreviewFileEntry.
namespace DentalConfig.Utils.FileUtils;

public partial class FileContentInSubdirectoriesCachePreviewFileEntry
{
}
