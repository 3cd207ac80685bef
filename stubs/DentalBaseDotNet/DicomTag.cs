// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.DicomTag: one DICOM data element as read from a file: tag, VR, standard name, value as text and raw bytes.
namespace DentalBaseDotNet;

[Serializable]
public class DicomTag
{
    private uint Group { get; }
    private uint Element { get; }
    private string VR { get; }
    private byte[] Raw { get; }
    public string Value { get; }
    public string Description => DicomFileReader.NameOf(Group, Element);

    public DicomTag(uint group, uint element, string vr, byte[] raw, string value) { Group = group; Element = element; VR = vr; Raw = raw; Value = value; }

    public override string ToString() => $"({Group:x4},{Element:x4}) {VR} {Description}: {Value}";
}
