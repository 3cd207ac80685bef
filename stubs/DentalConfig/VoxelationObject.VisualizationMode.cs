// Part D. Stand-in for the maker's DentalConfig assembly, type DentalConfig.VoxelationObject+VisualizationMode.
namespace DentalConfig;

public partial class VoxelationObject
{
    public enum VisualizationMode
    {
    }
}
