// Where the scanner camera stood for one image (pose and calibration) and how well that position is known.
using DentalBaseDotNet;
using EvreNor.Scanning.Metadata._2D.Common;

namespace EvreNor.Scanning.Metadata._2D.BriviNorNIRI;

public partial class ImageMetadata : IDisposable
{
    // Distance in front of the camera (mm, along its optical axis) at which the scanned surface lies; 12 is a guess, the tree gives none.
    public const double FocusDistance = 12.0;

    public ImageMetadata(ScannerType scannerType, Matrix4 localToWorld, Matrix4 scanToCam, Matrix4 meshCoordinatesToJsonCoordinates,
        Matrix4 regionOfInterestAndRotation, Matrix4 cameraToPixel, ImageInfo img, double positionWeight, bool isPositionInformationAccurate)
    {
        ScannerType = scannerType;
        LocalToWorld = localToWorld;
        ScanToCam = scanToCam;
        MeshCoordinatesToJsonCoordinates = meshCoordinatesToJsonCoordinates;
        RegionOfInterestAndRotation = regionOfInterestAndRotation;
        CameraToPixel = cameraToPixel;
        Img = img;
        PositionWeight = positionWeight;
        IsPositionInformationAccurate = isPositionInformationAccurate;
    }

    public ScannerType ScannerType { get; }

    // Scanner head frame to the JSON (scan) frame.
    public Matrix4 LocalToWorld { get; }

    // Scanner head frame to the camera frame.
    public Matrix4 ScanToCam { get; }

    public Matrix4 MeshCoordinatesToJsonCoordinates { get; }

    public Matrix4 RegionOfInterestAndRotation { get; }

    public Matrix4 CameraToPixel { get; }

    public ImageInfo Img { get; }

    public double PositionWeight { get; }

    public bool IsPositionInformationAccurate { get; }

    // JSON frame to camera frame (matrices apply left to right).
    public Matrix4 JsonToCam => LocalToWorld.Inverse() * ScanToCam;

    // Unit vector in the JSON frame from the imaged surface back towards the camera.
    public Vec3 RotationVector => JsonToCam.Inverse().MultDirMatrix(-Vec3.AxisZ).GetNormalized();

    // Jaw (scene) coordinates to camera coordinates, given the jaw's tilt/project matrix.
    public Matrix4 GetJawToCam(Matrix4 jawTiltProjectMatrix) => jawTiltProjectMatrix.Inverse() * MeshCoordinatesToJsonCoordinates * JsonToCam;

    public Matrix4 GetJawToCam(IJaw jaw) => GetJawToCam(jaw.TiltProjectMatrix);

    public Matrix4 GetCamToJaw(IJaw jaw) => GetJawToCam(jaw).Inverse();

    public Matrix4 GetCamToJaw(Matrix4 jawTiltProjectMatrix) => GetJawToCam(jawTiltProjectMatrix).Inverse();

    // The point on the optical axis at focus distance, in jaw coordinates.
    public Vec3 GetApproximatePositionOfImageOnJaw(Matrix4 jawTiltProjectMatrix) => GetCamToJaw(jawTiltProjectMatrix) * new Vec3(0, 0, FocusDistance);

    public void Dispose() => Img?.Dispose();
}
