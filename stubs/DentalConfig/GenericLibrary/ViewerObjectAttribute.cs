// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.GenericLibrary.ViewerObjectAttribute.
namespace DentalConfig.GenericLibrary;

public partial class ViewerObjectAttribute : Attribute
{
}
