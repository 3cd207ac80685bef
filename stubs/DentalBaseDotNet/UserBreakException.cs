// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.UserBreakException: thrown when the user cancels a long operation.
namespace DentalBaseDotNet;

[Serializable]
public partial class UserBreakException : Exception
{
    public UserBreakException() : base("Operation cancelled by the user.") { }
    public UserBreakException(string message) : base(message) { }
    public UserBreakException(string message, Exception inner) : base(message, inner) { }
}
