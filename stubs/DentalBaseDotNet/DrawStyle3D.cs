// Part B. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.DrawStyle3D.
namespace DentalBaseDotNet;

public partial class DrawStyle3D
{
}
