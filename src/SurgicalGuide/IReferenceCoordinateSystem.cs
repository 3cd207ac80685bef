using DentalBaseDotNet;

namespace EvreNor.SurgicalGuide;

/// <summary>
/// Libraries use orientation markers to place parts along a pre-established
/// reference system. A library configuration implements this interface to
/// publish information about a pre-established reference system. In some cases,
/// orientation markers are not required or not reasonable since, e.g. an object
/// is rotationally symmetric and therefore doesn't need a meaningful
/// reference system, or, because the reference system can be inferred from
/// other sources, or because there is no reference system in a library, and
/// therefore the library items are placed solely relative to the jaw without
/// a plan.
///
/// In case <see cref="AxisRotationMarkerInCurrentScene"/> is null, it means that this object
/// doesn't have a built-in (pre-established) rotational component, such as a marker.
/// </summary>
public interface IReferenceCoordinateSystem
{
    /// <summary>
    /// Direct access to the transformation of this tooth part in the current scene from the base state. The base state, from which each tooth part is modelled and transformed, is outside of the welnodor program and can be configured during display library creation for a library item such as a tooth.
    /// </summary>
    Matrix4 TransformationOfPartInCurrentScene { get; }

    /// <summary>
    /// Gets the vector specifying orientation in a test for occlusal axis alignment.
    /// </summary>
    Vec3? AxisOcclusal { get; }

    /// <summary>
    /// Gets the vector defining the spatial relationship between this library object and <see cref="EvreNor.Card.DentalScene.AxisOcclusalRef"/> in pre-established reference coordinates.
    /// </summary>
    Vec3? AxisOcclusalInCurrentScene { get; }

    /// <summary>
    /// Gets the vector specifying orientation in a test for asymmetric axis alignment.
    /// </summary>
    Vec3? AxisAsymmetric { get; }

    /// <summary>
    /// Gets the vector defining the spatial relationship between this library object and <see cref="EvreNor.Card.DentalScene.AxisAsymmetric"/> in pre-established reference coordinates.
    /// </summary>
    Vec3? AxisAsymmetricInCurrentScene { get; }

    /// <summary>
    /// Gets the marker vector indicating the rotational component of this part in pre-established reference coordinates.
    /// </summary>
    Vec3? AxisRotationMarker { get; }

    /// <summary>
    /// Gets the marker vector defining the rotational component between this library object and <see cref="EvreNor.Card.DentalScene.MarkerAxisRot"/> in pre-established reference coordinates.
    /// </summary>
    Vec3? AxisRotationMarkerInCurrentScene { get; }

    /// <summary>
    /// Gets the reference point in pre-established reference coordinates.
    /// </summary>
    Vec3? ReferencePoint { get; }

    /// <summary>
    /// Gets the reference point relative to <see cref="EvreNor.Card.DentalScene.RefPoint"/> in pre-established reference coordinates.
    /// </summary>
    Vec3? ReferencePointInCurrentScene { get; }
}
