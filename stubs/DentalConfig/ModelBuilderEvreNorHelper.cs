// Stand-in for the maker's DentalConfig assembly, type DentalConfig.ModelBuilderEvreNorHelper: the matrix that puts a model-builder part into production coordinates.
// The model base and original-scan frames live in the scene (src); the host sets MatrixResolver to supply them. Without it, scene coordinates (identity) are used.
using DentalBaseDotNet;

namespace DentalConfig;

public partial class ModelBuilderEvreNorHelper
{
    public static Func<ViewerObject, ToProductionCoordinateSystemType, Matrix4?> MatrixResolver { get; set; }

    public static Matrix4 CalculateMatrixToProductionCoordinateSystem(ViewerObject part, ToProductionCoordinateSystemType type)
    {
        if (type == ToProductionCoordinateSystemType.InSceneCoordinates)
            return Matrix4.Identity;
        var resolved = MatrixResolver?.Invoke(part, type);
        if (resolved.HasValue)
            return resolved.Value;
        ErrorReporting.AddSessionEvent("ModelBuilderEvreNorHelper.NoFrameFor(" + type + ")InSceneCoordinatesUsed");
        return Matrix4.Identity;
    }
}
