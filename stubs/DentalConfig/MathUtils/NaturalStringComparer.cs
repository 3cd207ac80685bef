// Part A. Stand-in for the maker's DentalConfig assembly, type DentalConfig.MathUtils.NaturalStringComparer.
namespace DentalConfig.MathUtils;

public partial class NaturalStringComparer
{
}
