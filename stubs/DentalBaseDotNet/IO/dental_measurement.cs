// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.IO.dental_measurement: a measurement file of a study
// ("projection.dent", XML): the document plus every element that carries a 3D point (x/y/z attributes or child elements).
using System.Globalization;
using System.Xml.Linq;

namespace DentalBaseDotNet.IO;

public partial class dental_measurement
{
    public string FileName { get; set; }
    public XElement Root { get; set; }
    // Element path (names joined by '/', with a "name"/"id" attribute when present) -> point.
    public Dictionary<string, Vec3> Points { get; } = new Dictionary<string, Vec3>();

    public static dental_measurement Load(string fileName)
    {
        var doc = XDocument.Load(fileName);
        var dm = new dental_measurement { FileName = fileName, Root = doc.Root };
        foreach (var e in doc.Root.DescendantsAndSelf())
            if (TryPoint(e, out var p)) dm.Points[PathOf(e)] = p;
        return dm;
    }

    private static bool TryPoint(XElement e, out Vec3 p)
    {
        string V(string n) => (string)e.Attribute(n) ?? (string)e.Attribute(n.ToUpperInvariant()) ?? (e.Element(n) ?? e.Element(n.ToUpperInvariant()))?.Value;
        p = Vec3.NaN;
        string x = V("x"), y = V("y"), z = V("z");
        if (x == null || y == null || z == null) return false;
        bool ok = double.TryParse(x, NumberStyles.Float, CultureInfo.InvariantCulture, out var a) & double.TryParse(y, NumberStyles.Float, CultureInfo.InvariantCulture, out var b) & double.TryParse(z, NumberStyles.Float, CultureInfo.InvariantCulture, out var c);
        if (ok) p = new Vec3(a, b, c);
        return ok;
    }
    private static string PathOf(XElement e)
    {
        var parts = e.AncestorsAndSelf().Reverse().Select(a =>
        {
            var n = (string)a.Attribute("name") ?? (string)a.Attribute("id");
            return a.Name.LocalName + (n != null ? "[" + n + "]" : "");
        });
        return string.Join("/", parts);
    }
}
