// Part A. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.ArticulatorSettingsXML.
namespace DentalBaseDotNet;

public partial class ArticulatorSettingsXML
{
}
