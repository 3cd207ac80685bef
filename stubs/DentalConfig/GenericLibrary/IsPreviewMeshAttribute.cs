// Stand-in for the maker's DentalConfig assembly, type DentalConfig.GenericLibrary.IsPreviewMeshAttribute.
namespace DentalConfig.GenericLibrary;

// The member names the mesh shown as preview for entries of the given library type.
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true, Inherited = true)]
public partial class IsPreviewMeshAttribute : Attribute
{
    public IsPreviewMeshAttribute(object libraryType, bool isDefaultPreviewMesh)
    {
        LibraryType = libraryType;
        IsDefaultPreviewMesh = isDefaultPreviewMesh;
    }

    public object LibraryType { get; }
    public bool IsDefaultPreviewMesh { get; }
}
