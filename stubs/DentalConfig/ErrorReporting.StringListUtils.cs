// Part E. Stand-in for the maker's DentalConfig assembly, type DentalConfig.ErrorReporting+StringListUtils.
namespace DentalConfig;

public partial class ErrorReporting
{
    public partial class StringListUtils
    {
    }
}
