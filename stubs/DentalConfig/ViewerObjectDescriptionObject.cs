// Part D. Stand-in for the maker's DentalConfig assembly, type DentalConfig.ViewerObjectDescriptionObject.
namespace DentalConfig;

public partial class ViewerObjectDescriptionObject
{
}
