// Part A. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.Matrix4.
namespace DentalBaseDotNet;

public partial struct Matrix4
{
}
