// The member of SplineCurvePartInDicomData (DicomDataProvider.2.cs) that src calls and no piece of the class holds.
using DentalBaseDotNet;
using Newtonsoft.Json.Linq;

namespace EvreNor;

public abstract partial class SplineCurvePartInDicomData
{
    /// <summary>
    /// The curve points of an annotation: the first array in it whose items are points, as objects with x, y and z
    /// (any letter case) or as arrays of three numbers (a guess: the tree does not show the layout). Throws when there is
    /// none, which fails the load.
    /// </summary>
    protected static List<Vec3> GetPointsFromAnnotation(JObject annotation)
    {
        foreach (JArray array in annotation.DescendantsAndSelf().OfType<JArray>().Where(a => a.Count > 0))
        {
            var points = array.Select(ToPoint).ToList();
            if (points.All(p => p.HasValue))
                return points.Select(p => p.Value).ToList();
        }
        throw new FormatException("The annotation holds no curve points.");

        static Vec3? ToPoint(JToken token)
        {
            if (token is JObject o)
            {
                var x = o.GetValue("x", StringComparison.OrdinalIgnoreCase);
                var y = o.GetValue("y", StringComparison.OrdinalIgnoreCase);
                var z = o.GetValue("z", StringComparison.OrdinalIgnoreCase);
                return IsNumber(x) && IsNumber(y) && IsNumber(z) ? new Vec3((double)x, (double)y, (double)z) : null;
            }
            if (token is JArray a && a.Count == 3 && a.All(IsNumber))
                return new Vec3((double)a[0], (double)a[1], (double)a[2]);
            return null;
        }

        static bool IsNumber(JToken t) => t != null && (t.Type == JTokenType.Float || t.Type == JTokenType.Integer);
    }
}
