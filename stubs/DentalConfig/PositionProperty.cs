// Stand-in for the maker's DentalConfig assembly, type DentalConfig.PositionProperty: one sleeve position (offset to the implant bone level and the drill keywords it needs);
// positions sort by offset, those without one last.
using System.Globalization;
using System.Xml.Serialization;

namespace DentalConfig;

[Serializable]
public partial class PositionProperty : IComparable<PositionProperty>, IComparable
{
    public string DrillHandleKeyword { get; set; }

    public string DrillLengthKeyword { get; set; }

    [XmlIgnore]
    public bool DrillLengthKeywordSpecified => !string.IsNullOrWhiteSpace(DrillLengthKeyword);

    [XmlIgnore]
    public float? OffsetSleeveReferenceToImplantBoneLevel { get; set; }

    [XmlElement(nameof(OffsetSleeveReferenceToImplantBoneLevel))]
    public float OffsetSleeveReferenceToImplantBoneLevelXml
    {
        get => OffsetSleeveReferenceToImplantBoneLevel ?? 0;
        set => OffsetSleeveReferenceToImplantBoneLevel = value;
    }

    [XmlIgnore]
    public bool OffsetSleeveReferenceToImplantBoneLevelSpecified => OffsetSleeveReferenceToImplantBoneLevel.HasValue;

    [XmlIgnore]
    public bool OffsetSleeveReferenceToImplantBoneLevelXmlSpecified => OffsetSleeveReferenceToImplantBoneLevel.HasValue;

    public int CompareTo(PositionProperty other)
    {
        if (other == null) return -1;
        if (!OffsetSleeveReferenceToImplantBoneLevel.HasValue) return other.OffsetSleeveReferenceToImplantBoneLevel.HasValue ? 1 : 0;
        if (!other.OffsetSleeveReferenceToImplantBoneLevel.HasValue) return -1;
        return OffsetSleeveReferenceToImplantBoneLevel.Value.CompareTo(other.OffsetSleeveReferenceToImplantBoneLevel.Value);
    }

    public int CompareTo(object obj) => CompareTo(obj as PositionProperty);

    public override string ToString()
        => (OffsetSleeveReferenceToImplantBoneLevel?.ToString("0.##", CultureInfo.InvariantCulture) ?? "-") + " mm"
           + (DrillLengthKeywordSpecified ? " " + DrillLengthKeyword : "") + (string.IsNullOrWhiteSpace(DrillHandleKeyword) ? "" : " " + DrillHandleKeyword);
}
