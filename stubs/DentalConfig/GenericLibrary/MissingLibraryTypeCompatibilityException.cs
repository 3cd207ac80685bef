// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.GenericLibrary.MissingLibraryTypeCompatibilityException.
namespace DentalConfig.GenericLibrary;

public partial class MissingLibraryTypeCompatibilityException : Exception
{
}
