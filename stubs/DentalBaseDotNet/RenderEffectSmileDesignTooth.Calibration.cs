// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.RenderEffectSmileDesignTooth+Calibration: colour calibration of the smile design tooth render effect (kept as value).
namespace DentalBaseDotNet;

public partial class RenderEffectSmileDesignTooth
{
    [Serializable]
    public partial struct Calibration
    {
    }
}
