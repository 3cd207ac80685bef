// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.TypeExtensions.RequirementsWitExtraValidationAttribute.
namespace DentalConfig.TypeExtensions;

public partial class RequirementsWitExtraValidationAttribute : Attribute
{
}
