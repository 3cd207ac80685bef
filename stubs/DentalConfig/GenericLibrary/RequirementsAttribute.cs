// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.GenericLibrary.RequirementsAttribute.
namespace DentalConfig.GenericLibrary;

public partial class RequirementsAttribute : Attribute
{
}
