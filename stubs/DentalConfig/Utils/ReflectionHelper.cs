// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.Utils.ReflectionHelper.
namespace DentalConfig.Utils;

public partial class ReflectionHelper
{
}
