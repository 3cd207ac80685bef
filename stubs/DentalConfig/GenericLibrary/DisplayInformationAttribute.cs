// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.GenericLibrary.DisplayInformationAttribute.
namespace DentalConfig.GenericLibrary;

public partial class DisplayInformationAttribute : Attribute
{
}
