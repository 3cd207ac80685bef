// Part A. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.IO.ADFileParser.
namespace DentalBaseDotNet.IO;

public partial class ADFileParser
{
}
