// Part A. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.SurgicalGuideData+GuideTypes.
namespace DentalBaseDotNet;

public partial class SurgicalGuideData
{
    public enum GuideTypes
    {
    }
}
