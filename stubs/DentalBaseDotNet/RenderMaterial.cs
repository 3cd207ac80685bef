// Part B. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.RenderMaterial.
namespace DentalBaseDotNet;

public partial class RenderMaterial
{
}
