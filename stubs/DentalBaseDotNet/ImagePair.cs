// Part A. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.ImagePair.
namespace DentalBaseDotNet;

public partial class ImagePair
{
}
