// Part B. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.ITexture.
namespace DentalBaseDotNet;

public partial class ITexture
{
}
