using DentalBase;
using DentalBaseDotNet;

namespace EvreNor.Services
{
    /// <summary>
    /// Instance wrapper over the ToothPart constructors, so callers can depend on
    /// IToothPartFactoryService.
    /// </summary>
    public class ToothPartFactoryService : IToothPartFactoryService
    {
        /// <summary>
        /// see constructor of EvreNor.ToothPart
        /// </summary>
        public ToothPart CreateToothPart(ToothPartType type, IScene scene, string fileName)
        {
            // "as Scene" yields null when scene is another IScene implementation, and ToothPart
            // then receives null. Every overload except the IMeshReferenceDotNet one casts this
            // way.
            return new ToothPart(type, scene as Scene, fileName);
        }

        /// <summary>
        /// see constructor of EvreNor.ToothPart
        /// </summary>
        public ToothPart CreateToothPart(ToothPartType type, IScene scene, IMeshReferenceDotNet meshFileData)
        {
            // Passes scene on as IScene, without the cast.
            return new ToothPart(type, scene, meshFileData);
        }

        /// <summary>
        /// see constructor of EvreNor.ToothPart
        /// </summary>
        public ToothPart CreateToothPart(ToothPartType type, IScene scene, string fileName, MeshFileFormat fmt)
        {
            return new ToothPart(type, scene as Scene, fileName, fmt);
        }

        /// <summary>
        /// see constructor of EvreNor.ToothPart
        /// </summary>
        public ToothPart CreateToothPart(ToothPartType type, IScene scene, ITexture texture, string filename = "texture")
        {
            // The file name defaults to "texture" when omitted.
            return new ToothPart(type, scene as Scene, texture, filename);
        }

        /// <summary>
        /// see constructor of EvreNor.ToothPart
        /// </summary>
        public ToothPart CreateToothPart(ToothPartType type, IScene scene)
        {
            return new ToothPart(type, scene as Scene);
        }

        /// <summary>
        /// see constructor of EvreNor.ToothPart
        /// </summary>
        public unsafe ToothPart CreateToothPart(ToothPartType type, IScene scene, IMesh* mesh)
        {
            // The pointer overloads need an unsafe caller, and the pointer is passed on unchanged.
            return new ToothPart(type, scene as Scene, mesh);
        }

        /// <summary>
        /// see constructor of EvreNor.ToothPart
        /// </summary>
        public unsafe ToothPart CreateToothPart(ToothPartType type, IScene scene, IMesh* mesh, bool addToViewer)
        {
            return new ToothPart(type, scene as Scene, mesh, addToViewer);
        }

        /// <summary>
        /// see constructor of EvreNor.ToothPart
        /// </summary>
        public unsafe ToothPart CreateToothPart(ToothPartType type, IScene scene, Object3D* obj)
        {
            return new ToothPart(type, scene as Scene, obj);
        }

        /// <summary>
        /// see constructor of EvreNor.ToothPart
        /// </summary>
        public unsafe ToothPart CreateToothPart(ToothPartType type, IScene scene, Object3D* obj, bool addToViewer)
        {
            return new ToothPart(type, scene as Scene, obj, addToViewer);
        }
    }
}
