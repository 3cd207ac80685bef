// Part A. Stand-in for the maker's DentalConfig assembly, type DentalConfig.MathUtils.JawMovementLock.
namespace DentalConfig.MathUtils;

public partial class JawMovementLock
{
}
