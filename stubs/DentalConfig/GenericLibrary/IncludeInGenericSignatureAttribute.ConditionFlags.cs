// Stand-in for the maker's DentalConfig assembly, type DentalConfig.GenericLibrary.IncludeInGenericSignatureAttribute+ConditionFlags.
namespace DentalConfig.GenericLibrary;

public partial class IncludeInGenericSignatureAttribute
{
    // Always/All: the member is always hashed. HasNonDefaultValue: hashed only when its value differs from the default of its type.
    // ImplantLibraryPremiumTier and ConfigConfidential tag the member's category; they add no inclusion condition.
    [Flags]
    public enum ConditionFlags
    {
        Always = 0,
        All = Always,
        HasNonDefaultValue = 1,
        ImplantLibraryPremiumTier = 2,
        ConfigConfidential = 4,
    }
}
