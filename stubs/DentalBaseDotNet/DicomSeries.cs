// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.DicomSeries: the images of one DICOM series, their header
// data elements and (after LoadVolumeData) the voxel volume, read with DicomFileReader.
using DentalConfig;

namespace DentalBaseDotNet;

[Serializable]
public partial class DicomSeries
{
    private readonly SortedDictionary<DicomTagID, DicomTag> _tags = new SortedDictionary<DicomTagID, DicomTag>();

    public List<string> Files { get; } = new List<string>();
    public List<ImageInfo> Images { get; } = new List<ImageInfo>();
    public int ImageCount => Images.Count;
    public RecoverableErrorFlags RecoverableErrors { get; set; }

    private string SeriesInstanceUID => Get(0x0020, 0x000E);
    public string Description => Get(0x0008, 0x103E) ?? Get(0x0008, 0x1030) ?? SeriesInstanceUID;
    public string Modality => Get(0x0008, 0x0060) ?? "";
    public string ImageType => Get(0x0008, 0x0008) ?? "";

    // Grey value windows: Windows[0] is the range of the data, further entries come from the header (Window Center/Width).
    public List<DicomWindow> Windows { get; } = new List<DicomWindow>();
    public DicomWindow DefaultWindow => Windows.Count > 1 ? Windows[1] : Windows.Count == 1 ? Windows[0] : new DicomWindow(0, 0, "empty");

    // ---- volume (after LoadVolumeData) ----
    public bool VolumeLoaded { get; private set; }
    public int SizeX { get; private set; }
    public int SizeY { get; private set; }
    public int SizeZ { get; private set; }
    // Stored values; the grey value is Voxels[i] * Slope + Intercept.
    [NonSerialized] private short[] _voxels;
    public short[] Voxels => _voxels;
    public double Slope { get; private set; } = 1;
    public double Intercept { get; private set; }
    public Vec3 Spacing { get; private set; } = new Vec3(1, 1, 1);
    // Patient coordinates of voxel (0,0,0) and the directions of increasing x (columns), y (rows), z (slices).
    private Vec3 Origin { get; set; }
    private Vec3 AxisX { get; set; } = Vec3.AxisX;
    private Vec3 AxisY { get; set; } = Vec3.AxisY;
    private Vec3 AxisZ { get; set; } = Vec3.AxisZ;
    public double MaxSlicePositioningError { get; private set; }
    public double MinValue { get; private set; }
    public double MaxValue { get; private set; }

    public DicomSeries() { }

    internal void AddFile(DicomFileReader r)
    {
        if (!r.HasFileMetaInformation) RecoverableErrors |= RecoverableErrorFlags.WrongDicomReadTypeFileMetaInfoAttribute;
        if (Files.Count == 0) { foreach (var kv in r.Tags) _tags[kv.Key] = kv.Value; ReadHeaderWindows(r); }
        Files.Add(r.FileName);
        AddImages(r);
    }

    private void AddImages(DicomFileReader r)
    {
        int frames = Math.Max(1, (int)r.Number(0x0028, 0x0008, 1));
        var pos = r.Numbers(0x0020, 0x0032);
        var ori = r.Numbers(0x0020, 0x0037);
        var ps = r.Numbers(0x0028, 0x0030);
        double thick = r.Number(0x0018, 0x0088, r.Number(0x0018, 0x0050, 1));
        Vec3 ax = ori.Length >= 6 ? new Vec3(ori[0], ori[1], ori[2]) : Vec3.AxisX, ay = ori.Length >= 6 ? new Vec3(ori[3], ori[4], ori[5]) : Vec3.AxisY;
        var p0 = pos.Length >= 3 ? new Vec3(pos[0], pos[1], pos[2]) : new Vec3(0, 0, Images.Count * thick);
        // Pixel Spacing is (row spacing, column spacing): the column step (along x) is the second value.
        var spacing = new Vec3(ps.Length >= 2 ? ps[1] : 1, ps.Length >= 1 ? ps[0] : 1, thick);
        for (int f = 0; f < frames; f++)
            Images.Add(new ImageInfo
            {
                FileName = r.FileName, Frame = f, Spacing = spacing,
                Position = p0 + ax.Cross(ay).GetNormalized() * (thick * f),
                Rows = (int)r.Number(0x0028, 0x0010, 0), Columns = (int)r.Number(0x0028, 0x0011, 0),
                InstanceNumber = r.Number(0x0020, 0x0013, Images.Count),
            });
    }

    private void ReadHeaderWindows(DicomFileReader r)
    {
        var c = r.Numbers(0x0028, 0x1050); var w = r.Numbers(0x0028, 0x1051);
        var ex = (r.Get(0x0028, 0x1055) ?? "").Split('\\');
        int bits = (int)r.Number(0x0028, 0x0101, 16);
        bool signed = r.Number(0x0028, 0x0103, 0) == 1;
        double slope = r.Number(0x0028, 0x1053, 1), icpt = r.Number(0x0028, 0x1052, 0);
        double lo = signed ? -(1 << (bits - 1)) : 0, hi = signed ? (1 << (bits - 1)) - 1 : (1 << bits) - 1;
        Windows.Clear();
        Windows.Add(DicomWindow.FromRange(lo * slope + icpt, hi * slope + icpt, "Full range"));
        for (int i = 0; i < Math.Min(c.Length, w.Length); i++)
            if (!double.IsNaN(c[i]) && w[i] > 0) Windows.Add(new DicomWindow(c[i], w[i], i < ex.Length && ex[i].Length > 0 ? ex[i] : "Window " + (i + 1)));
    }

    private string Get(uint g, uint e) => _tags.TryGetValue(new DicomTagID(g, e), out var t) ? t.Value : null;
    public DicomTag GetTag(uint group, uint element) => _tags.TryGetValue(new DicomTagID(group, element), out var t) ? t : null;
    public DicomTag GetTag(DicomTagID id) => GetTag(id.group, id.element);
    public List<DicomTagID> GetListOfDefinedTagIDs() => _tags.Keys.ToList();

    // Reads the pixel data of all images into one volume, sorted along the slice normal. Returns false when cancelled or unreadable.
    public bool LoadVolumeData(AsyncOperationWatchDog watchDog)
    {
        if (Images.Count == 0) return false;
        var first = DicomFileReader.Read(Images[0].FileName, headersOnly: true);
        if (first == null) return false;
        var ori = first.Numbers(0x0020, 0x0037);
        Vec3 ax = ori.Length >= 6 ? new Vec3(ori[0], ori[1], ori[2]).GetNormalized() : Vec3.AxisX, ay = ori.Length >= 6 ? new Vec3(ori[3], ori[4], ori[5]).GetNormalized() : Vec3.AxisY;
        var az = ax.Cross(ay).GetNormalized();
        int rows = Images[0].Rows, cols = Images[0].Columns;
        var slices = Images.Where(i => i.Rows == rows && i.Columns == cols).OrderBy(i => i.Position.Dot(az)).ThenBy(i => i.InstanceNumber).ToList();
        if (slices.Count < Images.Count) RecoverableErrors |= RecoverableErrorFlags.InconsistentSliceSizeSkipped;
        if (rows <= 0 || cols <= 0 || slices.Count == 0) return false;

        double slope = first.Number(0x0028, 0x1053, 1), icpt = first.Number(0x0028, 0x1052, 0);
        int bitsAlloc = (int)first.Number(0x0028, 0x0100, 16);
        bool signed = first.Number(0x0028, 0x0103, 0) == 1;
        int spp = (int)first.Number(0x0028, 0x0002, 1);
        // Unsigned 16-bit data is stored shifted into the short range.
        double shift = bitsAlloc == 16 && !signed ? 32768 : 0;
        var vox = new short[(long)rows * cols * slices.Count];
        var cache = new Dictionary<string, DicomFileReader>();
        long slice = (long)rows * cols;
        double vmin = double.PositiveInfinity, vmax = double.NegativeInfinity;
        for (int z = 0; z < slices.Count; z++)
        {
            if (watchDog != null && watchDog.CancellationPending) return false;
            var im = slices[z];
            if (!cache.TryGetValue(im.FileName, out var rd)) { cache.Clear(); rd = DicomFileReader.Read(im.FileName, headersOnly: false); cache[im.FileName] = rd; }
            if (rd == null || rd.PixelData == null || !rd.PixelDataIsNative) { RecoverableErrors |= RecoverableErrorFlags.UnreadableFilesSkipped; continue; }
            var px = rd.PixelData;
            int bpp = bitsAlloc / 8 * spp;
            long frameOff = slice * bpp * im.Frame;
            for (long i = 0; i < slice; i++)
            {
                long o = frameOff + i * bpp;
                if (o + (bitsAlloc / 8) > px.Length) break;
                double raw = bitsAlloc == 8 ? (signed ? (sbyte)px[o] : px[o]) : signed ? BitConverter.ToInt16(px, (int)o) : BitConverter.ToUInt16(px, (int)o);
                short s = (short)(raw - shift);
                vox[z * slice + i] = s;
                if (s < vmin) vmin = s;
                if (s > vmax) vmax = s;
            }
            watchDog?.ReportProgress((z + 1.0) / slices.Count, "Loading DICOM slices");
        }
        Slope = slope; Intercept = icpt + shift * slope;
        _voxels = vox; SizeX = cols; SizeY = rows; SizeZ = slices.Count;
        double dz = slices[0].Spacing.z;
        if (slices.Count > 1)
        {
            var gaps = Enumerable.Range(1, slices.Count - 1).Select(i => (slices[i].Position - slices[i - 1].Position).Dot(az)).ToList();
            dz = gaps.Average();
            MaxSlicePositioningError = gaps.Max(g => Math.Abs(g - dz));
            if (MaxSlicePositioningError > 0.01 * Math.Abs(dz)) RecoverableErrors |= RecoverableErrorFlags.UnevenSliceSpacing;
        }
        Spacing = new Vec3(slices[0].Spacing.x, slices[0].Spacing.y, Math.Abs(dz) > 0 ? Math.Abs(dz) : slices[0].Spacing.z);
        Origin = slices[0].Position; AxisX = ax; AxisY = ay; AxisZ = az;
        MinValue = vmin * Slope + Intercept; MaxValue = vmax * Slope + Intercept;
        if (Windows.Count == 0) Windows.Add(DicomWindow.FromRange(MinValue, MaxValue, "Data range"));
        else Windows[0] = DicomWindow.FromRange(MinValue, MaxValue, "Data range");
        VolumeLoaded = true;
        return true;
    }

    public double GetValue(int x, int y, int z) => _voxels == null ? double.NaN : _voxels[((long)z * SizeY + y) * SizeX + x] * Slope + Intercept;
    // Maps voxel indices (x, y, z) to patient coordinates.
    public Matrix4 VoxelToPatientMatrix => Matrix4.TransformationToCoordinateSystem(AxisX * Spacing.x, AxisY * Spacing.y, AxisZ * Spacing.z, Origin);
}
