// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.Utils.FileUtils.CacheInvalidException.
namespace DentalConfig.Utils.FileUtils;

public partial class CacheInvalidException : Exception
{
}
