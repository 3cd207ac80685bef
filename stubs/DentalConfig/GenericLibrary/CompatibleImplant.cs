// Stand-in for the maker's DentalConfig assembly, type DentalConfig.GenericLibrary.CompatibleImplant.
namespace DentalConfig.GenericLibrary;

// An implant (by keyword or compatibility ID) that a sleeve's kit entry serves, with the drill diameter and the positions it allows.
[Serializable]
public partial class CompatibleImplant
{
    public string ImplantKeyword { get; set; }
    [System.Xml.Serialization.XmlIgnore]
    public bool ImplantKeywordSpecified => !string.IsNullOrEmpty(ImplantKeyword);

    public string DrillDiameterKeyword { get; set; }
    [System.Xml.Serialization.XmlIgnore]
    public bool DrillDiameterKeywordSpecified => !string.IsNullOrEmpty(DrillDiameterKeyword);

    [System.Xml.Serialization.XmlArrayItem("PositionProperty")]
    public List<PositionProperty> PositionProperties { get; set; } = new List<PositionProperty>();
    [System.Xml.Serialization.XmlIgnore]
    public bool PositionPropertiesSpecified => PositionProperties != null && PositionProperties.Count > 0;

    public override string ToString() => ImplantKeyword;
}
