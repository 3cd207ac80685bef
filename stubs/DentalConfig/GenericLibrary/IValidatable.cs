// Stand-in for the maker's DentalConfig assembly, type DentalConfig.GenericLibrary.IValidatable.
namespace DentalConfig.GenericLibrary;

// A library entry that the library validators check; issues are reported against it.
public partial interface IValidatable
{
    string DRMName { get; }
    string[] Keywords { get; }
    string DisplayInformationDescriptorForSelectedWithoutKeywords { get; }
    ValidateResult Validate(object scene, ref HashSet<string> alreadyValidatedFiles, ref HashSet<string> alreadyValidatedKeywords);
}
