// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.GenericLibrary.ValidateResult+Issue.
namespace DentalConfig.GenericLibrary;

public partial class ValidateResult
{
    public partial class Issue
    {
    }
}
