// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.MandatoryPartInfoPropertyAttribute.
namespace DentalConfig;

public partial class MandatoryPartInfoPropertyAttribute : Attribute
{
}
