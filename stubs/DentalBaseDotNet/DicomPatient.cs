// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.DicomPatient: one patient (group 0010 data elements and the studies).
namespace DentalBaseDotNet;

[Serializable]
public partial class DicomPatient
{
    private readonly SortedDictionary<DicomTagID, DicomTag> _tags = new SortedDictionary<DicomTagID, DicomTag>();
    public List<DicomStudy> Studies { get; } = new List<DicomStudy>();

    internal void TakeTags(DicomFileReader r)
    {
        foreach (var kv in r.Tags) if (kv.Key.group == 0x0010) _tags[kv.Key] = kv.Value;
    }
    public DicomTag GetTag(uint group, uint element) => _tags.TryGetValue(new DicomTagID(group, element), out var t) ? t : null;
    public DicomTag GetTag(DicomTagID id) => GetTag(id.group, id.element);
    public List<DicomTagID> GetListOfDefinedTagIDs() => _tags.Keys.ToList();
}
