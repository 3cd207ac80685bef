// Part A. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.IO.ADFile.
namespace DentalBaseDotNet.IO;

public partial class ADFile
{
}
