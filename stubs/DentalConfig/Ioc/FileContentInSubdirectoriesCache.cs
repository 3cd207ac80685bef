// Part E. Stand-in for the maker's DentalConfig assembly, type DentalConfig.Ioc.FileContentInSubdirectoriesCache.
namespace DentalConfig.Ioc;

public partial class FileContentInSubdirectoriesCache
{
}
