using System;

namespace EvreNor;

/// <summary>
/// Missing class of this assembly: names the mesh member shown as preview for entries of the given library type.
/// </summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true, Inherited = true)]
public class IsPreviewMeshAttribute : Attribute
{
    public IsPreviewMeshAttribute(ImplantLibraryType libraryType, bool isDefaultPreviewMesh)
    {
        LibraryType = libraryType;
        IsDefaultPreviewMesh = isDefaultPreviewMesh;
    }

    public ImplantLibraryType LibraryType { get; }
    public bool IsDefaultPreviewMesh { get; }
}
