// Part D. Stand-in for the maker's DentalConfig assembly, type DentalConfig.AngleObject.
namespace DentalConfig;

public partial class AngleObject
{
}
