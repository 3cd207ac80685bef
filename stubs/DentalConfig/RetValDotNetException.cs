// Part E. Stand-in for the maker's DentalConfig assembly, type DentalConfig.RetValDotNetException.
namespace DentalConfig;

public partial class RetValDotNetException : Exception
{
}
