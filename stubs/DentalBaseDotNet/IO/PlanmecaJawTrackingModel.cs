// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.IO.PlanmecaJawTrackingModel: a Planmeca jaw tracking recording
// (JSON, or XML converted to JSON): the document plus every array of {x, y, z[, t/time]} objects as a named track.
using System.Globalization;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DentalBaseDotNet.IO;

public partial class PlanmecaJawTrackingModel
{
    public string FileName { get; set; }
    public JToken Root { get; set; }
    public List<JawMovementPath> Tracks { get; } = new List<JawMovementPath>();

    public static PlanmecaJawTrackingModel FromFile(string fileName)
    {
        var text = File.ReadAllText(fileName);
        JToken root = text.TrimStart().StartsWith("<", StringComparison.Ordinal)
            ? JToken.Parse(JsonConvert.SerializeXNode(XDocument.Parse(text)))
            : JToken.Parse(text);
        var model = new PlanmecaJawTrackingModel { FileName = fileName, Root = root };
        foreach (var arr in root.SelectTokens("$..*").OfType<JArray>().Prepend(root as JArray).Where(a => a != null))
        {
            var path = new JawMovementPath(arr.Path.Length > 0 ? arr.Path : "root");
            int i = 0;
            foreach (var o in arr.OfType<JObject>())
            {
                double? x = Num(o, "x"), y = Num(o, "y"), z = Num(o, "z");
                if (x == null || y == null || z == null) { path = null; break; }
                path.Add(Num(o, "t") ?? Num(o, "time") ?? i, new Vec3(x.Value, y.Value, z.Value));
                i++;
            }
            if (path != null && path.Count > 0) model.Tracks.Add(path);
        }
        return model;
    }

    private static double? Num(JObject o, string name)
    {
        var t = o.Properties().FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase) || string.Equals(p.Name, "@" + name, StringComparison.OrdinalIgnoreCase))?.Value;
        if (t == null) return null;
        if (t.Type == JTokenType.Float || t.Type == JTokenType.Integer) return t.Value<double>();
        return double.TryParse(t.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : (double?)null;
    }
}
