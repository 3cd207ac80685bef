// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.DicomInfo: the DICOM files found in a folder (recursively) or
// given as a list, grouped into patients, studies and series by Patient ID, Study and Series Instance UID.
namespace DentalBaseDotNet;

[Serializable]
public partial class DicomInfo
{
    private string Source { get; }
    public List<DicomPatient> Patients { get; } = new List<DicomPatient>();
    private int SkippedFiles { get; set; }

    public DicomInfo(string folderOrFile, AsyncOperationWatchDog watchDog = null)
    {
        Source = folderOrFile;
        IEnumerable<string> files = Directory.Exists(folderOrFile) ? Directory.EnumerateFiles(folderOrFile, "*", SearchOption.AllDirectories)
            : File.Exists(folderOrFile) ? new[] { folderOrFile } : Enumerable.Empty<string>();
        AddFiles(files, watchDog);
    }

    private void AddFiles(IEnumerable<string> files, AsyncOperationWatchDog watchDog)
    {
        var seriesByUid = new Dictionary<string, DicomSeries>();
        var studyByUid = new Dictionary<string, DicomStudy>();
        var patientById = new Dictionary<string, DicomPatient>();
        foreach (var f in files)
        {
            if (watchDog != null && watchDog.CancellationPending) return;
            if (string.Equals(Path.GetFileName(f), "DICOMDIR", StringComparison.OrdinalIgnoreCase)) continue;
            var r = DicomFileReader.Read(f, headersOnly: true);
            if (r == null || r.Get(0x0028, 0x0010) == null) { SkippedFiles++; continue; }
            string pid = r.Get(0x0010, 0x0020) ?? "", stUid = r.Get(0x0020, 0x000D) ?? "", seUid = r.Get(0x0020, 0x000E) ?? f;
            if (!patientById.TryGetValue(pid, out var patient)) { patient = new DicomPatient(); patient.TakeTags(r); patientById[pid] = patient; Patients.Add(patient); }
            if (!studyByUid.TryGetValue(stUid, out var study)) { study = new DicomStudy(); study.TakeTags(r); studyByUid[stUid] = study; patient.Studies.Add(study); }
            if (!seriesByUid.TryGetValue(seUid, out var series)) { series = new DicomSeries(); seriesByUid[seUid] = series; study.Series.Add(series); }
            series.AddFile(r);
        }
    }
}
