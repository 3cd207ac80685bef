// Part A. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.Registration3D.
namespace DentalBaseDotNet;

public partial class Registration3D
{
}
