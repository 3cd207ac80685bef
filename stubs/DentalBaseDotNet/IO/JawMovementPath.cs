// Part A. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.IO.JawMovementPath.
namespace DentalBaseDotNet.IO;

public partial class JawMovementPath
{
}
