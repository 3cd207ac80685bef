// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.LineSegment: a segment from Start to End.
namespace DentalBaseDotNet;

public partial class LineSegment
{
    public Vec3 Start { get; set; }
    public Vec3 End { get; set; }

    public LineSegment() { Start = Vec3.Zero; End = Vec3.Zero; }
    public LineSegment(Vec3 start, Vec3 end) { Start = start; End = end; }

    // Nearest point on the infinite line (treatAsInfiniteLine) or on the segment.
    public Vec3 nearestPoint(Vec3 p, bool treatAsInfiniteLine)
    {
        var d = End - Start;
        double dd = d.Dot(d);
        if (dd == 0) return Start;
        double t = (p - Start).Dot(d) / dd;
        if (!treatAsInfiniteLine) t = Math.Max(0, Math.Min(1, t));
        return Start + d * t;
    }
    public double distanceTo(Vec3 p, bool treatAsInfiniteLine = false) => nearestPoint(p, treatAsInfiniteLine).distanceTo(p);
}
