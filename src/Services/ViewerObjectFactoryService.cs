using System.Linq;
using DentalBaseDotNet;
using Viewer = DentalBaseDotNet.Viewer;
using DentalBase;

namespace EvreNor.Services
{
    /// <summary>
    /// Each overload passes its arguments unchanged to the ViewerObject constructor with the same
    /// parameter list, so null handling, validation and the effect of addToViewer and centralize
    /// rest entirely with those constructors. When no flag or format is passed, the constructor
    /// decides. The pointer overloads take raw native pointers, so the project must allow unsafe
    /// code and callers need an unsafe context to call them.
    /// </summary>
    public class ViewerObjectFactoryService : IViewerObjectFactoryService
    {
        // Creates a ViewerObject for the given viewer.
        public ViewerObject CreateViewerObject(Viewer viewer) => new ViewerObject(viewer);

        // Wraps an existing unmanaged Object3D pointer.
        public unsafe ViewerObject CreateViewerObject(Viewer viewer, Object3D* pObject) => new ViewerObject(viewer, pObject);

        // Wraps an existing unmanaged Object3D pointer, with an explicit add-to-viewer flag.
        public unsafe ViewerObject CreateViewerObject(Viewer viewer, Object3D* pObject, bool addToViewer) => new ViewerObject(viewer, pObject, addToViewer);

        // Wraps an existing unmanaged mesh pointer.
        public unsafe ViewerObject CreateViewerObject(Viewer viewer, IMesh* pMesh) => new ViewerObject(viewer, pMesh);

        // Wraps an existing unmanaged mesh pointer, with an explicit add-to-viewer flag.
        public unsafe ViewerObject CreateViewerObject(Viewer viewer, IMesh* pMesh, bool addToViewer) => new ViewerObject(viewer, pMesh, addToViewer);

        // Wraps an existing unmanaged curve pointer.
        public unsafe ViewerObject CreateViewerObject(Viewer viewer, MeshCurve* pMeshCurve) => new ViewerObject(viewer, pMeshCurve);

        // Wraps an existing unmanaged curve pointer, with an explicit add-to-viewer flag.
        public unsafe ViewerObject CreateViewerObject(Viewer viewer, MeshCurve* pMeshCurve, bool addToViewer) => new ViewerObject(viewer, pMeshCurve, addToViewer);

        // Creates a ViewerObject from a file path.
        public ViewerObject CreateViewerObject(Viewer viewer, string fname, bool addToViewer, bool centralize) => new ViewerObject(viewer, fname, addToViewer, centralize);

        // Creates a ViewerObject from a file path with the supplied format.
        public ViewerObject CreateViewerObject(Viewer viewer, string fname, bool addToViewer, bool centralize, MeshFileFormat fmt) => new ViewerObject(viewer, fname, addToViewer, centralize, fmt);

        // Creates a ViewerObject from a file path with a texture.
        public ViewerObject CreateViewerObject(Viewer viewer, ITexture texture, string fname, bool addToViewer) => new ViewerObject(viewer, texture, fname, addToViewer);

        // Creates a ViewerObject from a mesh reference.
        public ViewerObject CreateViewerObject(Viewer viewer, IMeshReferenceDotNet meshRef, bool addToViewer, bool centralize) => new ViewerObject(viewer, meshRef, addToViewer, centralize);
    }
}
