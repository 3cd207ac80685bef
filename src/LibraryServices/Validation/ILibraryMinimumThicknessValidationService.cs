using DentalBaseDotNet;

namespace EvreNor.LibraryServices.Validation;

public interface ILibraryMinimumThicknessValidationService
{
    /// <summary>
    /// Validates the given mesh with a graph and returns the corresponding validation result.
    /// </summary>
    public LibraryMinimumThicknessValidationResult ValidateMinimumThicknessMesh(ViewerObject minThicknessMesh, Vec3 occlusalDirection);
}

/// <summary>
/// Valid is zero and the default. Any other member names the one reason the mesh was rejected.
/// </summary>
public enum LibraryMinimumThicknessValidationResult
{
    Valid,
    MissingBoundary,
    TooManyBoundaries,
    InsideOut,
    InconsistentNormals
}
