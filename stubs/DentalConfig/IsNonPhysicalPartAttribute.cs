// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.IsNonPhysicalPartAttribute.
namespace DentalConfig;

public partial class IsNonPhysicalPartAttribute : Attribute
{
}
