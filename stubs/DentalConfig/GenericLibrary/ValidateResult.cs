// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.GenericLibrary.ValidateResult.
namespace DentalConfig.GenericLibrary;

public partial class ValidateResult
{
}
