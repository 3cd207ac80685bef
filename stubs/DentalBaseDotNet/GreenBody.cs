// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.GreenBody: prepares meshes for the production files.
// The reduction of an adapted denture base is real. The maker's per-triangle output-flag codes for implant and attachment
// geometry are not known here, so the two flag writers are plain stand-ins that write no flags (the settings that reach them default to off).
namespace DentalBaseDotNet;

public static class GreenBody
{
    // Reduces the top, the bottom and the tooth pockets of an adapted base one after the other, each with its own tolerance
    // and longest edge to collapse (a tolerance of 0 or less leaves that region as it is); at most maxTriangles remain.
    public static void SimplifyAdaptedProstheticBase(ViewerObject part, double toleranceTop, double maxEdgeLengthTop, double toleranceBottom, double maxEdgeLengthBottom,
        double tolerancePockets, double maxEdgeLengthPockets, int maxTriangles, AsyncOperationWatchDog cancelationToken = null)
    {
        var regions = new[]
        {
            (FeatureLabel.ADJUSTED_BASE_TOP, toleranceTop, maxEdgeLengthTop),
            (FeatureLabel.ADJUSTED_BASE_BOTTOM, toleranceBottom, maxEdgeLengthBottom),
            (FeatureLabel.DENTURE_BASE_POCKETS, tolerancePockets, maxEdgeLengthPockets),
        };
        foreach (var (label, tolerance, maxEdgeLength) in regions)
        {
            if (part == null || tolerance <= 0 || (cancelationToken != null && cancelationToken.CancellationPending)) continue;
            part.MeshSimplificationQuadricEdgeCollapse(tolerance, maxEdgeLength, maxTriangles, true, FeatureLabel.NONE, label, FeatureLabel.NONE, int.MaxValue, cancelationToken);
        }
    }

    public static void WriteSTLTriangleOutputFlagsForImplantGeometryAndEmergenceProfile(ViewerObject part) { }

    public static void WriteSTLTriangleOutputFlagsForAttachments(ViewerObject part) { }
}
