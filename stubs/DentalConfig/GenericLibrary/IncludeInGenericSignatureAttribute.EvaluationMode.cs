// Stand-in for the maker's DentalConfig assembly, type DentalConfig.GenericLibrary.IncludeInGenericSignatureAttribute+EvaluationMode.
namespace DentalConfig.GenericLibrary;

public partial class IncludeInGenericSignatureAttribute
{
    // NormalValue hashes the member's value; MembersOnly hashes the members of the value marked for the signature, not its text.
    public enum EvaluationMode
    {
        NormalValue = 0,
        Default = NormalValue,
        MembersOnly = 1,
    }
}
