// Part of the stand-in for the maker's DentalBaseDotNet assembly (helper): a plain DICOM Part 10 reader for the DentalBaseDotNet DICOM classes: explicit and implicit VR little endian data sets (headers and
// native pixel data). Big endian and compressed (encapsulated) pixel data are not decoded: such files give headers only.
using System.Globalization;
using System.Text;

namespace DentalBaseDotNet;

public sealed class DicomFileReader
{
    private const string ImplicitVRLittleEndian = "1.2.840.10008.1.2";
    private const string ExplicitVRLittleEndian = "1.2.840.10008.1.2.1";
    private const string ExplicitVRBigEndian = "1.2.840.10008.1.2.2";

    public string FileName { get; }
    private string TransferSyntax { get; set; } = ImplicitVRLittleEndian;
    public bool HasFileMetaInformation { get; private set; }
    public bool PixelDataIsNative { get; private set; }
    public SortedDictionary<DicomTagID, DicomTag> Tags { get; } = new SortedDictionary<DicomTagID, DicomTag>();
    public byte[] PixelData { get; private set; }

    private static readonly Encoding Latin1 = Encoding.GetEncoding(28591);
    private static readonly HashSet<string> LongVR = new HashSet<string> { "OB", "OD", "OF", "OL", "OV", "OW", "SQ", "SV", "UC", "UN", "UR", "UT", "UV" };
    private static readonly HashSet<string> TextVR = new HashSet<string> { "AE", "AS", "CS", "DA", "DS", "DT", "IS", "LO", "LT", "PN", "SH", "ST", "TM", "UC", "UI", "UR", "UT" };

    private DicomFileReader(string fileName) { FileName = fileName; }

    // Reads the file; with headersOnly the pixel data is skipped. Returns null when the file is not DICOM.
    public static DicomFileReader Read(string fileName, bool headersOnly)
    {
        byte[] data;
        try { data = File.ReadAllBytes(fileName); } catch (IOException) { return null; } catch (UnauthorizedAccessException) { return null; }
        var r = new DicomFileReader(fileName);
        return r.Parse(data, headersOnly) ? r : null;
    }

    private bool Parse(byte[] d, bool headersOnly)
    {
        int pos = 0;
        if (d.Length >= 132 && d[128] == 'D' && d[129] == 'I' && d[130] == 'C' && d[131] == 'M')
        {
            pos = 132;
            HasFileMetaInformation = true;
            while (pos + 8 <= d.Length && BitConverter.ToUInt16(d, pos) == 0x0002)
                if (!ReadElement(d, ref pos, explicitVR: true, store: true, headersOnly)) return false;
            if (Tags.TryGetValue(new DicomTagID(2, 0x10), out var ts)) TransferSyntax = ts.Value.Trim();
        }
        else
        {
            if (d.Length < 8) return false;
            ushort g = BitConverter.ToUInt16(d, 0);
            bool looksExplicit = char.IsUpper((char)d[4]) && char.IsUpper((char)d[5]);
            if (!(g == 0x0002 || g == 0x0008 || g == 0x0010 || g == 0x0018 || g == 0x0020 || g == 0x0028)) return false;
            TransferSyntax = looksExplicit ? ExplicitVRLittleEndian : ImplicitVRLittleEndian;
        }
        if (TransferSyntax == ExplicitVRBigEndian) return Tags.Count > 0;
        bool explicitVR = TransferSyntax != ImplicitVRLittleEndian;
        PixelDataIsNative = TransferSyntax == ImplicitVRLittleEndian || TransferSyntax == ExplicitVRLittleEndian || TransferSyntax == "1.2.840.10008.1.2.1.99";
        while (pos + 8 <= d.Length)
            if (!ReadElement(d, ref pos, explicitVR, store: true, headersOnly)) break;
        return Tags.Count > 0;
    }

    // Reads one element at pos (nested sequences are skipped over); false at a structural error.
    private bool ReadElement(byte[] d, ref int pos, bool explicitVR, bool store, bool headersOnly)
    {
        uint group = BitConverter.ToUInt16(d, pos), element = BitConverter.ToUInt16(d, pos + 2);
        pos += 4;
        string vr;
        long len;
        if (group == 0xFFFE) { len = BitConverter.ToUInt32(d, pos); pos += 4; vr = "--"; }
        else if (explicitVR)
        {
            if (pos + 4 > d.Length) return false;
            vr = Encoding.ASCII.GetString(d, pos, 2);
            if (LongVR.Contains(vr)) { if (pos + 8 > d.Length) return false; len = BitConverter.ToUInt32(d, pos + 4); pos += 8; }
            else { len = BitConverter.ToUInt16(d, pos + 2); pos += 4; }
        }
        else { len = BitConverter.ToUInt32(d, pos); pos += 4; vr = ImplicitVR(group, element); }

        if (len == 0xFFFFFFFF)
        {
            // Undefined length: a sequence or encapsulated pixel data; walk items until the sequence delimiter.
            var fragments = new List<byte[]>();
            while (pos + 8 <= d.Length)
            {
                uint ig = BitConverter.ToUInt16(d, pos), ie = BitConverter.ToUInt16(d, pos + 2);
                uint il = BitConverter.ToUInt32(d, pos + 4);
                pos += 8;
                if (ig == 0xFFFE && ie == 0xE0DD) break;
                if (ig != 0xFFFE || ie != 0xE000) return false;
                if (il == 0xFFFFFFFF)
                {
                    while (pos + 8 <= d.Length)
                    {
                        if (BitConverter.ToUInt16(d, pos) == 0xFFFE && BitConverter.ToUInt16(d, pos + 2) == 0xE00D) { pos += 8; break; }
                        if (!ReadElement(d, ref pos, explicitVR, store: false, headersOnly)) return false;
                    }
                }
                else
                {
                    if (pos + il > d.Length) return false;
                    if (group == 0x7FE0) { var f = new byte[il]; Buffer.BlockCopy(d, pos, f, 0, (int)il); fragments.Add(f); }
                    pos += (int)il;
                }
            }
            if (store) Tags[new DicomTagID(group, element)] = new DicomTag(group, element, vr, null, group == 0x7FE0 ? "<encapsulated pixel data>" : "<sequence>");
            if (group == 0x7FE0 && element == 0x0010) PixelDataIsNative = false;
            return true;
        }
        if (pos + len > d.Length) return false;
        if (store && group != 0xFFFE)
        {
            bool isPixels = group == 0x7FE0 && element == 0x0010;
            if (isPixels)
            {
                if (!headersOnly) { PixelData = new byte[len]; Buffer.BlockCopy(d, pos, PixelData, 0, (int)len); }
                Tags[new DicomTagID(group, element)] = new DicomTag(group, element, vr, null, $"<pixel data {len} bytes>");
            }
            else if (vr == "SQ")
            {
                // Defined-length sequence: skip its content.
                Tags[new DicomTagID(group, element)] = new DicomTag(group, element, vr, null, "<sequence>");
            }
            else
            {
                var raw = new byte[len];
                Buffer.BlockCopy(d, pos, raw, 0, (int)len);
                Tags[new DicomTagID(group, element)] = new DicomTag(group, element, vr, raw, ValueToString(vr, raw));
            }
        }
        pos += (int)len;
        return true;
    }

    private static string ValueToString(string vr, byte[] raw)
    {
        if (raw == null) return "";
        string Join<T>(int size, Func<int, T> get) => string.Join("\\", Enumerable.Range(0, raw.Length / size).Select(i => Convert.ToString(get(i * size), CultureInfo.InvariantCulture)));
        switch (vr)
        {
            case "US": return Join(2, o => BitConverter.ToUInt16(raw, o));
            case "SS": return Join(2, o => BitConverter.ToInt16(raw, o));
            case "UL": return Join(4, o => BitConverter.ToUInt32(raw, o));
            case "SL": return Join(4, o => BitConverter.ToInt32(raw, o));
            case "FL": return Join(4, o => BitConverter.ToSingle(raw, o));
            case "FD": return Join(8, o => BitConverter.ToDouble(raw, o));
            case "AT": return Join(4, o => $"({BitConverter.ToUInt16(raw, o):x4},{BitConverter.ToUInt16(raw, o + 2):x4})");
        }
        if (TextVR.Contains(vr) || raw.All(b => b == 0 || b == 9 || b == 10 || b == 13 || (b >= 32 && b < 127) || b >= 160))
            return Latin1.GetString(raw).TrimEnd('\0', ' ').TrimStart(' ');
        return $"<binary {raw.Length} bytes>";
    }

    private static double[] ParseNumbers(string value)
    {
        if (string.IsNullOrWhiteSpace(value)) return new double[0];
        return value.Split('\\').Select(s => double.TryParse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : double.NaN).ToArray();
    }

    public string Get(uint group, uint element) => Tags.TryGetValue(new DicomTagID(group, element), out var t) ? t.Value : null;
    public double[] Numbers(uint group, uint element) => ParseNumbers(Get(group, element));
    public double Number(uint group, uint element, double fallback) { var n = Numbers(group, element); return n.Length > 0 && !double.IsNaN(n[0]) ? n[0] : fallback; }

    // VR of the data elements whose binary encoding matters when the file has no explicit VRs.
    private static string ImplicitVR(uint g, uint e)
    {
        if (g == 0x7FE0 && e == 0x0010) return "OW";
        if (g == 0x0028 && (e == 0x0002 || e == 0x0010 || e == 0x0011 || e == 0x0100 || e == 0x0101 || e == 0x0102 || e == 0x0103 || e == 0x0006)) return "US";
        if (e == 0x0000) return "UL";
        return Dictionary.TryGetValue((g << 16) | e, out var x) ? x.vr : "UN";
    }

    public static string NameOf(uint g, uint e)
    {
        if (Dictionary.TryGetValue((g << 16) | e, out var x)) return x.name;
        if (e == 0x0000) return "Group Length";
        if ((g & 1) == 1) return e >= 0x0010 && e <= 0x00FF ? "Private Creator" : "Private Tag";
        return "Unknown Tag";
    }

    // Names and VRs of common data elements (DICOM PS3.6).
    private static readonly Dictionary<uint, (string vr, string name)> Dictionary = new Dictionary<uint, (string, string)>
    {
        [0x00020010] = ("UI", "Transfer Syntax UID"), [0x00020002] = ("UI", "Media Storage SOP Class UID"), [0x00020003] = ("UI", "Media Storage SOP Instance UID"),
        [0x00080008] = ("CS", "Image Type"), [0x00080016] = ("UI", "SOP Class UID"), [0x00080018] = ("UI", "SOP Instance UID"),
        [0x00080020] = ("DA", "Study Date"), [0x00080021] = ("DA", "Series Date"), [0x00080030] = ("TM", "Study Time"), [0x00080031] = ("TM", "Series Time"),
        [0x00080050] = ("SH", "Accession Number"), [0x00080060] = ("CS", "Modality"), [0x00080070] = ("LO", "Manufacturer"),
        [0x00080080] = ("LO", "Institution Name"), [0x00080090] = ("PN", "Referring Physician's Name"), [0x00081030] = ("LO", "Study Description"),
        [0x0008103E] = ("LO", "Series Description"), [0x00081090] = ("LO", "Manufacturer's Model Name"),
        [0x00100010] = ("PN", "Patient's Name"), [0x00100020] = ("LO", "Patient ID"), [0x00100030] = ("DA", "Patient's Birth Date"), [0x00100040] = ("CS", "Patient's Sex"),
        [0x00101010] = ("AS", "Patient's Age"), [0x00180050] = ("DS", "Slice Thickness"), [0x00180060] = ("DS", "KVP"), [0x00180088] = ("DS", "Spacing Between Slices"),
        [0x00181020] = ("LO", "Software Versions"), [0x00181150] = ("IS", "Exposure Time"), [0x00181151] = ("IS", "X-Ray Tube Current"),
        [0x0020000D] = ("UI", "Study Instance UID"), [0x0020000E] = ("UI", "Series Instance UID"), [0x00200010] = ("SH", "Study ID"),
        [0x00200011] = ("IS", "Series Number"), [0x00200013] = ("IS", "Instance Number"), [0x00200032] = ("DS", "Image Position (Patient)"),
        [0x00200037] = ("DS", "Image Orientation (Patient)"), [0x00200052] = ("UI", "Frame of Reference UID"), [0x00201041] = ("DS", "Slice Location"),
        [0x00280002] = ("US", "Samples per Pixel"), [0x00280004] = ("CS", "Photometric Interpretation"), [0x00280008] = ("IS", "Number of Frames"),
        [0x00280010] = ("US", "Rows"), [0x00280011] = ("US", "Columns"), [0x00280030] = ("DS", "Pixel Spacing"),
        [0x00280100] = ("US", "Bits Allocated"), [0x00280101] = ("US", "Bits Stored"), [0x00280102] = ("US", "High Bit"), [0x00280103] = ("US", "Pixel Representation"),
        [0x00281050] = ("DS", "Window Center"), [0x00281051] = ("DS", "Window Width"), [0x00281052] = ("DS", "Rescale Intercept"),
        [0x00281053] = ("DS", "Rescale Slope"), [0x00281054] = ("LO", "Rescale Type"), [0x00281055] = ("LO", "Window Center & Width Explanation"),
        [0x7FE00010] = ("OW", "Pixel Data"),
    };
}
