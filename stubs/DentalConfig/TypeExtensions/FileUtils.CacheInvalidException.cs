// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.TypeExtensions.FileUtils+CacheInvalidException.
namespace DentalConfig.TypeExtensions;

public partial class FileUtils
{
    public partial class CacheInvalidException : Exception
    {
    }
}
