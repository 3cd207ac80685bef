// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.DicomTagID: identifier (group, element) of a DICOM data element.
namespace DentalBaseDotNet;

[Serializable]
public struct DicomTagID : IEquatable<DicomTagID>, IComparable<DicomTagID>
{
    public uint group;
    public uint element;

    public DicomTagID(uint group, uint element) { this.group = group; this.element = element; }
    public bool Equals(DicomTagID o) => group == o.group && element == o.element;
    public override bool Equals(object obj) => obj is DicomTagID o && Equals(o);
    public override int GetHashCode() => (int)((group << 16) ^ element);
    public int CompareTo(DicomTagID o) => group != o.group ? group.CompareTo(o.group) : element.CompareTo(o.element);
    public override string ToString() => $"({group:x4},{element:x4})";
}
