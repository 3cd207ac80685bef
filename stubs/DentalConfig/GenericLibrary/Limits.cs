// Stand-in for the maker's DentalConfig assembly, type DentalConfig.GenericLibrary.Limits.
namespace DentalConfig.GenericLibrary;

// Tolerances used by the library checks and detections.
public static partial class Limits
{
    public static ScanAbutmentLimits ScanAbutment { get; } = new ScanAbutmentLimits();

    public sealed class ScanAbutmentLimits
    {
        // mm between a click on a scan body and the nearest surface point, beyond which the point's normal is not trusted.
        public double MaxAllowedDistanceOfClickPointForNearestPointNormalBasedAxisAsymmetricDetection { get; set; } = 0.5;
    }
}
