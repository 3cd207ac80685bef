// Stand-in for the maker's DentalConfig assembly, type DentalConfig.GenericLibrary.ViewerObjectRequirementsAttribute.
namespace DentalConfig.GenericLibrary;

// Requirements of a member that names a mesh which is loaded as a viewer object for validation.
public partial class ViewerObjectRequirementsAttribute : FileRequirementsAttribute
{
    public ViewerObjectRequirementsAttribute(bool mandatory = true, string model = null, bool checkIfUsingAbsolutePaths = false, string checkFileMethodName = null,
        bool validateOnlyWhenDesignSystemIconsShouldBeSaved = false, params object[] checkMethodParameters)
        : base(mandatory, model, checkIfUsingAbsolutePaths, checkFileMethodName, validateOnlyWhenDesignSystemIconsShouldBeSaved, checkMethodParameters)
    {
    }
}
