// Stand-in for the maker's DentalConfig assembly, type DentalConfig.GenericLibrary.RequirementsAttribute.
namespace DentalConfig.GenericLibrary;

// Validation requirements of a library member, read by the library validators through reflection.
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
public partial class RequirementsAttribute : Attribute
{
    public RequirementsAttribute(bool mandatory = true, string mandatoryIfPropertyNameIsSpecified = null, bool mandatoryOnlyIfFileIsSigned = false, bool checkOnlyOncePerLibrary = false, bool isSetByLibraryManager = false)
    {
        Mandatory = mandatory;
        MandatoryIfPropertyNameIsSpecified = mandatoryIfPropertyNameIsSpecified;
        MandatoryOnlyIfFileIsSigned = mandatoryOnlyIfFileIsSigned;
        CheckOnlyOncePerLibrary = checkOnlyOncePerLibrary;
        IsSetByLibraryManager = isSetByLibraryManager;
    }

    public bool Mandatory { get; set; }
    public string MandatoryIfPropertyNameIsSpecified { get; set; }
    public bool MandatoryOnlyIfFileIsSigned { get; set; }
    public bool CheckOnlyOncePerLibrary { get; set; }
    public bool IsSetByLibraryManager { get; set; }
    public bool MandatoryOneInListOnly { get; set; }
    // Null or empty: mandatory in every level.
    public int[] MandatoryOnlyInLevels { get; set; }

    // A member that is mandatory only for signed files is a warning when missing, otherwise an error.
    public virtual ValidateResult.Severity GetIssueSeverityIfMandatoryUnspecified()
        => MandatoryOnlyIfFileIsSigned ? ValidateResult.Severity.Warning : ValidateResult.Severity.Error;
}
