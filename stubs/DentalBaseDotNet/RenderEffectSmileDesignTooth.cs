// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.RenderEffectSmileDesignTooth.
namespace DentalBaseDotNet;

public partial class RenderEffectSmileDesignTooth
{
}
