// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.GenericLibrary.KeywordAndDisplayInformation.
namespace DentalConfig.GenericLibrary;

public partial struct KeywordAndDisplayInformation
{
}
