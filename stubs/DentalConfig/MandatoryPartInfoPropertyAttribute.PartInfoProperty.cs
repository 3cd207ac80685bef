// Stand-in for the maker's DentalConfig assembly, type DentalConfig.MandatoryPartInfoPropertyAttribute+PartInfoProperty.
namespace DentalConfig;

public partial class MandatoryPartInfoPropertyAttribute
{
    // Names of the part info properties (the validation looks the property up by this name).
    public enum PartInfoProperty
    {
        Unspecified,
        Manufacturer,
        ReferenceNumber,
        Udi,
        TouchTechnique,
        ManipulationAid,
        BioModel,
        BioModelPart,
    }
}
