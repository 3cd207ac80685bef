// Part A. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.SurgicalGuideData+SurgicalGuideWorkflows.
namespace DentalBaseDotNet;

public partial class SurgicalGuideData
{
    public enum SurgicalGuideWorkflows
    {
    }
}
