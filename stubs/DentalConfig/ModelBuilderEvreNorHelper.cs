// Stand-in for the maker's DentalConfig assembly, type DentalConfig.ModelBuilderEvreNorHelper: the matrix that puts a model-builder part into production coordinates.
// The part is a tooth part of the calling assembly, whose types this one cannot name: its frames are read through it at run time.
using DentalBaseDotNet;

namespace DentalConfig;

public partial class ModelBuilderEvreNorHelper
{
    // Maps scene coordinates into the asked frame: the original scans (inverse of the part's CalculateMatrixFromScanDataToScene) or the
    // model base (inverse of the PostAlignmentTransform of its jaw's ModelBuilderSettings, which places the base frame in the scene).
    // Scene coordinates (identity) when asked for them or when the part has no such frame.
    public static Matrix4 CalculateMatrixToProductionCoordinateSystem(ViewerObject part, ToProductionCoordinateSystemType type)
    {
        dynamic p = part;
        Matrix4? toScene = null;
        if (type == ToProductionCoordinateSystemType.RelatveToOriginalScans)
            toScene = p.CalculateMatrixFromScanDataToScene(out bool _);
        else if (type == ToProductionCoordinateSystemType.RelativeToBase)
            toScene = p.Jaw?.ModelBuilderSettings?.PostAlignmentTransform;
        if (toScene.HasValue)
            return toScene.Value.Inverse();
        if (type != ToProductionCoordinateSystemType.InSceneCoordinates)
            ErrorReporting.AddSessionEvent("ModelBuilderEvreNorHelper.NoFrameFor(" + type + ")InSceneCoordinatesUsed");
        return Matrix4.Identity;
    }
}
