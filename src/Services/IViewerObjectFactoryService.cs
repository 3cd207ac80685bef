/*
 * Declares overloads that create a ViewerObject for a Viewer, with no source or from a native
 * object, mesh or curve pointer, a file, a texture or a mesh reference.
 */
using System.Runtime.CompilerServices;
using DentalBase;
using DentalBaseDotNet;
using Viewer = DentalBaseDotNet.Viewer;

namespace EvreNor.Services;

/// <summary>
/// Service responsible for instantiating ViewerObject (as defined in DentalBaseDotNet.dll)
/// </summary>
public interface IViewerObjectFactoryService
{
    ViewerObject CreateViewerObject(Viewer viewer);
    /// <summary>
    /// Each pointer kind has a pair of overloads, one adding an addToViewer flag; all pointer forms
    /// are unsafe and need an unsafe context.
    /// </summary>
    unsafe ViewerObject CreateViewerObject(Viewer viewer, Object3D* pObject);
    unsafe ViewerObject CreateViewerObject(Viewer viewer, Object3D* pObject, bool addToViewer);
    unsafe ViewerObject CreateViewerObject(Viewer viewer, IMesh* pMesh);
    unsafe ViewerObject CreateViewerObject(Viewer viewer, IMesh* pMesh, bool addToViewer);
    unsafe ViewerObject CreateViewerObject(Viewer viewer, MeshCurve* pMeshCurve);
    unsafe ViewerObject CreateViewerObject(Viewer viewer, MeshCurve* pMeshCurve, bool addToViewer);
    /// <summary>
    /// Both file overloads take addToViewer and centralize flags; the second adds an explicit
    /// MeshFileFormat.
    /// </summary>
    ViewerObject CreateViewerObject(Viewer viewer, string fname, bool addToViewer, bool centralize);
    ViewerObject CreateViewerObject(Viewer viewer, string fname, bool addToViewer, bool centralize, MeshFileFormat fmt);
    ViewerObject CreateViewerObject(Viewer viewer, ITexture texture, string fname, bool addToViewer);
    ViewerObject CreateViewerObject(Viewer viewer, IMeshReferenceDotNet meshRef, bool addToViewer, bool centralize);
}
