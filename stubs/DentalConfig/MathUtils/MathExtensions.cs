// Part A. Stand-in for the maker's DentalConfig assembly, type DentalConfig.MathUtils.MathExtensions.
namespace DentalConfig.MathUtils;

public partial class MathExtensions
{
}
