// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.GenericLibrary.IsPreviewMeshAttribute.
namespace DentalConfig.GenericLibrary;

public partial class IsPreviewMeshAttribute : Attribute
{
}
