// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.Utils.FileUtil.
namespace DentalConfig.Utils;

public partial class FileUtil
{
}
