// Part D. Stand-in for the maker's DentalConfig assembly, type DentalConfig.VoxelationObject.
namespace DentalConfig;

public partial class VoxelationObject
{
}
