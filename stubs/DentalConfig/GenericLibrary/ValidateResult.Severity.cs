// Stand-in for the maker's DentalConfig assembly, type DentalConfig.GenericLibrary.ValidateResult+Severity.
namespace DentalConfig.GenericLibrary;

public partial class ValidateResult
{
    // Differently spelled names of one severity share its value.
    public enum Severity
    {
        Info = 0,
        Warning = 1,
        warning = Warning,
        Error = 2,
        ERROR = Error,
        error = Error,
        Critical = Error,
    }
}
