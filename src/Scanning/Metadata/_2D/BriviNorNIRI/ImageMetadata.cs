using DentalBaseDotNet;
using EvreNor.Scanning.Metadata._2D.Common;

namespace EvreNor.Scanning.Metadata._2D.BriviNorNIRI;

/// <summary>
/// Where the scanner camera stood for one image (pose and calibration) and how well that position
/// is known.
/// </summary>
public partial class ImageMetadata : IDisposable
{
    /// <summary>
    /// Distance in front of the camera (mm, along its optical axis) at which the scanned surface
    /// lies; 12 is a guess, the tree gives none.
    /// </summary>
    private const double FocusDistance = 12.0;

    /// <summary>
    /// Mesh coordinates to camera coordinates: into the JSON (scan) frame, back to the scanner head
    /// frame, then into the camera frame (matrices apply left to right).
    /// </summary>
    private readonly Matrix4 _meshToCam;

    public ImageMetadata(ScannerType scannerType, Matrix4 localToWorld, Matrix4 scanToCam, Matrix4 meshCoordinatesToJsonCoordinates,
        Matrix4 regionOfInterestAndRotation, Matrix4 cameraToPixel, ImageInfo img, double positionWeight, bool isPositionInformationAccurate)
    {
        _meshToCam = meshCoordinatesToJsonCoordinates * localToWorld.Inverse() * scanToCam;
        RegionOfInterestAndRotation = regionOfInterestAndRotation;
        CameraToPixel = cameraToPixel;
        Img = img;
        PositionWeight = positionWeight;
        IsPositionInformationAccurate = isPositionInformationAccurate;
    }

    public Matrix4 RegionOfInterestAndRotation { get; }

    public Matrix4 CameraToPixel { get; }

    public Matrix4 PixelToCamera => CameraToPixel.Inverse();

    public ImageInfo Img { get; }

    public double PositionWeight { get; }

    public bool IsPositionInformationAccurate { get; }

    /// <summary>
    /// World (scene) coordinates to camera coordinates; jawToWorld places the jaw's mesh in the
    /// scene (the jaw's TiltProjectMatrix).
    /// </summary>
    public Matrix4 GetWorldToCam(Matrix4 jawToWorld) => jawToWorld.Inverse() * _meshToCam;

    public Matrix4 GetWorldToCam(IJaw jaw) => GetWorldToCam(jaw.TiltProjectMatrix);

    public Matrix4 GetCamToWorld(Matrix4 jawToWorld) => GetWorldToCam(jawToWorld).Inverse();

    public Matrix4 GetCamToWorld(IJaw jaw) => GetCamToWorld(jaw.TiltProjectMatrix);

    /// <summary>
    /// The point on the optical axis at focus distance, in world coordinates.
    /// </summary>
    public Vec3 GetApproximatePositionOfImageInWorld(Matrix4 jawToWorld) => GetCamToWorld(jawToWorld) * new Vec3(0, 0, FocusDistance);

    public void Dispose() => Img?.Dispose();
}
