// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.GenericLibrary.IncludeInGenericSignatureAttribute+ConditionFlags.
namespace DentalConfig.GenericLibrary;

public partial class IncludeInGenericSignatureAttribute
{
    public enum ConditionFlags
    {
    }
}
