// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.UserBreakException: thrown when the user cancels a long operation.
namespace DentalBaseDotNet;

[Serializable]
public partial class UserBreakException : Exception
{
    public UserBreakException() : base("Operation cancelled by the user.") { }
}
