// Part E. Stand-in for the maker's DentalConfig assembly, type DentalConfig.ErrorReporting.
namespace DentalConfig;

public partial class ErrorReporting
{
}
