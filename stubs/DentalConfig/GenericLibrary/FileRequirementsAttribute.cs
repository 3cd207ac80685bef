// Stand-in for the maker's DentalConfig assembly, type DentalConfig.GenericLibrary.FileRequirementsAttribute.
namespace DentalConfig.GenericLibrary;

// Requirements of a member that names a file; the check method is a public static method of the validator, called with the file, the entry and the parameters.
public partial class FileRequirementsAttribute : RequirementsAttribute
{
    public FileRequirementsAttribute(bool mandatory = true, string model = null, bool checkIfUsingAbsolutePaths = false, string checkIfFilesAreFoundMethodname = null,
        bool validateOnlyWhenDesignSystemIconsShouldBeSaved = false, params object[] checkMethodParameters)
        : base(mandatory)
    {
        Model = model;
        CheckIfUsingAbsolutePaths = checkIfUsingAbsolutePaths;
        ImplantDataAnalysisCheckMethod = checkIfFilesAreFoundMethodname;
        ValidateOnlyWhenDesignSystemIconsShouldBeSaved = validateOnlyWhenDesignSystemIconsShouldBeSaved;
        ImplantDataAnalysisCheckMethodParams = checkMethodParameters ?? new object[0];
    }

    public string Model { get; set; }
    public bool CheckIfUsingAbsolutePaths { get; set; }
    public bool ValidateOnlyWhenDesignSystemIconsShouldBeSaved { get; set; }
    public string ImplantDataAnalysisCheckMethod { get; set; }
    public object[] ImplantDataAnalysisCheckMethodParams { get; set; }
}
