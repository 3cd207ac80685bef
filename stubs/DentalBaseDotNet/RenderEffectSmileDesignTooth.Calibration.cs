// Part A. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.RenderEffectSmileDesignTooth+Calibration.
namespace DentalBaseDotNet;

public partial class RenderEffectSmileDesignTooth
{
    public partial class Calibration
    {
    }
}
