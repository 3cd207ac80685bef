// Stand-in for the maker's DentalConfig assembly, type DentalConfig.GenericLibrary.CompatibleKit.
namespace DentalConfig.GenericLibrary;

// A surgical kit (by keyword) that a sleeve can be used with, and the implants it serves there.
[Serializable]
public partial class CompatibleKit
{
    public string KitKeyword { get; set; }
    [System.Xml.Serialization.XmlIgnore]
    public bool KitKeywordSpecified => !string.IsNullOrEmpty(KitKeyword);

    [System.Xml.Serialization.XmlArrayItem("CompatibleImplant")]
    public List<CompatibleImplant> CompatibleImplants { get; set; } = new List<CompatibleImplant>();
    [System.Xml.Serialization.XmlIgnore]
    public bool CompatibleImplantsSpecified => CompatibleImplants != null && CompatibleImplants.Count > 0;

    public override string ToString() => KitKeyword;
}
