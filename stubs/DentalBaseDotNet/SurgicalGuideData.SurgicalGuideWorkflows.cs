// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.SurgicalGuideData+SurgicalGuideWorkflows: the workflow a guide is designed in.
namespace DentalBaseDotNet;

public partial class SurgicalGuideData
{
    public enum SurgicalGuideWorkflows
    {
        NONE = 0,
        SINGLE_STEP = 1,
        MULTI_STEP = 2,
    }
}
