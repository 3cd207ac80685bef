// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.Utils.StreamUtils.
namespace DentalConfig.Utils;

public partial class StreamUtils
{
}
