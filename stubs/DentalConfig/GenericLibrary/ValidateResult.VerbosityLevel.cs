// Stand-in for the maker's DentalConfig assembly, type DentalConfig.GenericLibrary.ValidateResult+VerbosityLevel.
namespace DentalConfig.GenericLibrary;

public partial class ValidateResult
{
    // Lower values are shown at lower verbosity; names of one step share its value.
    public enum VerbosityLevel
    {
        Always = 0,
        Critical = Always,
        Level0 = Always,
        Mandatory = 1,
        Necessary = Mandatory,
        ShowAtVerboseLevelVeryImportantDataIsWrong = Mandatory,
        Standard = 2,
        Info = Standard,
        Level1 = Standard,
        Specific = 3,
        ShowOnlyAtVerboseLevelUserReadable = Specific,
        Details = 4,
        detailed = Details,
        Level2 = Details,
        Verbose = 5,
        verbose = Verbose,
        Debug = 6,
    }
}
