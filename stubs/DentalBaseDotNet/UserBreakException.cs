// Part A. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.UserBreakException.
namespace DentalBaseDotNet;

public partial class UserBreakException : Exception
{
}
