// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.GenericLibrary.ValidateResult+VerbosityLevel.
namespace DentalConfig.GenericLibrary;

public partial class ValidateResult
{
    public enum VerbosityLevel
    {
    }
}
