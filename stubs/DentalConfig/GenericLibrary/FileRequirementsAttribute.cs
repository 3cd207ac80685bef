// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.GenericLibrary.FileRequirementsAttribute.
namespace DentalConfig.GenericLibrary;

public partial class FileRequirementsAttribute : Attribute
{
}
