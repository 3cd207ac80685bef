// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.ViewerObject+IsGenericLibraryDesignConstraintAttribute.
namespace DentalBaseDotNet;

public partial class ViewerObject
{
    public partial class IsGenericLibraryDesignConstraintAttribute : Attribute
    {
    }
}
