// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.DicomStudy: one study (study-level data elements and its series).
namespace DentalBaseDotNet;

[Serializable]
public partial class DicomStudy
{
    private readonly SortedDictionary<DicomTagID, DicomTag> _tags = new SortedDictionary<DicomTagID, DicomTag>();
    public List<DicomSeries> Series { get; } = new List<DicomSeries>();

    internal void TakeTags(DicomFileReader r)
    {
        foreach (var kv in r.Tags)
            if (kv.Key.group == 0x0008 || kv.Key.group == 0x0020 || kv.Key.group == 0x0032) _tags[kv.Key] = kv.Value;
    }
    public DicomTag GetTag(uint group, uint element) => _tags.TryGetValue(new DicomTagID(group, element), out var t) ? t : null;
    public DicomTag GetTag(DicomTagID id) => GetTag(id.group, id.element);
    public List<DicomTagID> GetListOfDefinedTagIDs() => _tags.Keys.ToList();
}
