// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.MandatoryPartInfoPropertyAttribute+PartInfoProperty.
namespace DentalConfig;

public partial class MandatoryPartInfoPropertyAttribute
{
    public enum PartInfoProperty
    {
    }
}
