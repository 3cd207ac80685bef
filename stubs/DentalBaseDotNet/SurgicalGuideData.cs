// Part A. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.SurgicalGuideData.
namespace DentalBaseDotNet;

public partial class SurgicalGuideData
{
}
