// Stand-in for the maker's DentalConfig assembly, type DentalConfig.VoxelationObject+VisualizationMode: how a DICOM volume is shown.
namespace DentalConfig;

public partial class VoxelationObject
{
    public enum VisualizationMode
    {
        GrayScale = 0, MaximumIntensityProjection, IsoSurface, IsoSurfaceShaded, VolumeRenderingColored, VolumeRenderingGradient,
    }
}
