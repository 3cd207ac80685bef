// Part A. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.ArticulatorSettingsXML+articulator.
namespace DentalBaseDotNet;

public partial class ArticulatorSettingsXML
{
    public partial class articulator
    {
    }
}
