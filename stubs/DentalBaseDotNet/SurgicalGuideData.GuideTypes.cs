// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.SurgicalGuideData+GuideTypes: how a surgical guide is supported.
namespace DentalBaseDotNet;

public partial class SurgicalGuideData
{
    public enum GuideTypes
    {
        TOOTH_SUPPORTED = 0,
        GINGIVA_SUPPORTED = 1,
        BONE_SUPPORTED = 2,
    }
}
