// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.IO.ADFileParser: reads AD jaw movement files.
// Lines: "[name]" opens a section, "{" / "}" delimit blocks, "key: value" pairs, a csv header "time left.x ... ant.z", "calib" followed by
// nine numbers, and position lines of an index followed by nine numbers (decimal point or comma).
using System.Globalization;
using System.Text.RegularExpressions;

namespace DentalBaseDotNet.IO;

public static partial class ADFileParser
{
    private static readonly Regex Section = new Regex(@"^\s*\[([^]]+)\]\s*$");
    private const string Num = @"-?[0-9]+(?:[,.][0-9]+)?";
    private static readonly Regex Calib = new Regex(@"^\s*calib((?:[ \t]+" + Num + @"){9})\s*$", RegexOptions.IgnoreCase);
    private static readonly Regex Pos = new Regex(@"^\s*([0-9]+)((?:[ \t]+" + Num + @"){9})\s*$");
    private static readonly Regex Header = new Regex(@"^\s*time\s+left\.x\s+left\.y\s+left\.z\s+right\.x\s+right\.y\s+right\.z\s+ant\.x\s+ant\.y\s+ant\.z\s*$", RegexOptions.IgnoreCase);
    private static readonly Regex KeyValue = new Regex(@"^([^:\n]+):([^:\n]+)$");

    public static ADFile CreateADFile(string fileName)
    {
        if (!File.Exists(fileName)) throw new FileNotFoundException("AD file not found", fileName);
        var ad = new ADFile { FileName = fileName };
        string section = "";
        int lineNo = 0;
        foreach (var raw in File.ReadLines(fileName))
        {
            lineNo++;
            var line = raw.TrimEnd('\r');
            if (string.IsNullOrWhiteSpace(line) || line.Trim() == "{" || line.Trim() == "}") continue;
            Match m;
            if ((m = Section.Match(line)).Success) { section = m.Groups[1].Value.Trim(); if (!ad.Sections.ContainsKey(section)) ad.Sections[section] = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase); continue; }
            if (Header.IsMatch(line)) { ad.ColumnNames.Clear(); ad.ColumnNames.AddRange(line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)); continue; }
            if ((m = Calib.Match(line)).Success) { ad.Calibrations.Add(Numbers(m.Groups[1].Value)); continue; }
            if ((m = Pos.Match(line)).Success)
            {
                var n = Numbers(m.Groups[2].Value);
                ad.Samples.Add(new ADFile.Sample
                {
                    Time = double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture),
                    Left = new Vec3(n[0], n[1], n[2]), Right = new Vec3(n[3], n[4], n[5]), Anterior = new Vec3(n[6], n[7], n[8]),
                });
                continue;
            }
            if ((m = KeyValue.Match(line.Trim())).Success)
            {
                if (!ad.Sections.TryGetValue(section, out var d)) ad.Sections[section] = d = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                d[m.Groups[1].Value.Trim()] = m.Groups[2].Value.Trim();
                continue;
            }
            throw new FormatException($"AD file '{fileName}', line {lineNo}: unrecognised content");
        }
        return ad;
    }

    private static double[] Numbers(string s) => s.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)
        .Select(t => double.Parse(t.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture)).ToArray();
}
