// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.GenericLibrary.ViewerObjectRequirementsAttribute.
namespace DentalConfig.GenericLibrary;

public partial class ViewerObjectRequirementsAttribute : Attribute
{
}
