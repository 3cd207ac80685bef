// Part A. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.ToothLibrary.
namespace DentalBaseDotNet;

public partial class ToothLibrary
{
}
