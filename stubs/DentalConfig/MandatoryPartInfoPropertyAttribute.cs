// Stand-in for the maker's DentalConfig assembly, type DentalConfig.MandatoryPartInfoPropertyAttribute.
namespace DentalConfig;

// A property that the part info of the file named by the member must give (checked by the library validation).
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true, Inherited = true)]
public partial class MandatoryPartInfoPropertyAttribute : Attribute
{
    public MandatoryPartInfoPropertyAttribute(PartInfoProperty mandatoryProperty, bool violationIsError = true, bool requireNonWhitespaceIfString = true)
    {
        MandatoryProperty = mandatoryProperty;
        ViolationIsError = violationIsError;
        RequireNonWhitespaceIfString = requireNonWhitespaceIfString;
    }

    public PartInfoProperty MandatoryProperty { get; }
    public bool ViolationIsError { get; }
    public bool RequireNonWhitespaceIfString { get; }
}
