// Part A. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.Registration3DSettings.
namespace DentalBaseDotNet;

public partial class Registration3DSettings
{
}
