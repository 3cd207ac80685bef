/*
 * Declares overloads that create a ToothPart of a given type in a scene, from a file name, a mesh
 * reference, a texture, nothing at all, or a native mesh or object pointer.
 */
using System.Runtime.CompilerServices;
using DentalBase;
using DentalBaseDotNet;

namespace EvreNor.Services;

/// <summary>
/// Service responsible for instantiating ToothPart objects
/// </summary>
public interface IToothPartFactoryService
{
    ToothPart CreateToothPart(ToothPartType type, IScene scene, string fileName);
    ToothPart CreateToothPart(ToothPartType type, IScene scene, IMeshReferenceDotNet meshFileData);
    ToothPart CreateToothPart(ToothPartType type, IScene scene, string fileName, MeshFileFormat fmt);
    /// <summary>
    /// filename defaults to "texture" when omitted.
    /// </summary>
    ToothPart CreateToothPart(ToothPartType type, IScene scene, ITexture texture, string filename = "texture");
    ToothPart CreateToothPart(ToothPartType type, IScene scene);
    /// <summary>
    /// The pointer overloads are unsafe, so callers need an unsafe context and must keep the
    /// pointed-to native data valid for the call; one overload of each pair adds addToViewer.
    /// </summary>
    unsafe ToothPart CreateToothPart(ToothPartType type, IScene scene, IMesh* mesh);
    unsafe ToothPart CreateToothPart(ToothPartType type, IScene scene, IMesh* mesh, bool addToViewer);
    unsafe ToothPart CreateToothPart(ToothPartType type, IScene scene, Object3D* obj);
    unsafe ToothPart CreateToothPart(ToothPartType type, IScene scene, Object3D* obj, bool addToViewer);
}
