// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.GenericLibrary.BlacklistedLibraryException.
namespace DentalConfig.GenericLibrary;

public partial class BlacklistedLibraryException : Exception
{
}
