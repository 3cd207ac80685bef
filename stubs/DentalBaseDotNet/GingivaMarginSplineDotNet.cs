// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.GingivaMarginSplineDotNet: builds a closed spline along the
// border of a labelled vertex region of a tooth mesh (the gingiva margin).
namespace DentalBaseDotNet;

public partial class GingivaMarginSplineDotNet
{
    // Closes gaps in the labelled border: 'iterations' rounds of dilation (label grows onto vertices with at least two labelled neighbours).
    public static int CloseHolesInBorderMorphologically(ViewerObject part, FeatureLabel label, int iterations)
    {
        if (part == null || iterations <= 0) return 0;
        var nb = Neighbours(part);
        int added = 0;
        for (int it = 0; it < iterations; it++)
        {
            var add = new List<int>();
            for (int v = 0; v < nb.Length; v++)
                if ((part.GetVertexFeatureLabel(v) & label) == 0 && nb[v].Count(w => (part.GetVertexFeatureLabel(w) & label) != 0) >= 2) add.Add(v);
            if (add.Count == 0) break;
            foreach (var v in add) part.SetVertexFeatureLabel(v, part.GetVertexFeatureLabel(v) | label);
            added += add.Count;
        }
        return added;
    }

    // Orders the vertices having 'label' into the longest closed path, samples control points every initialStep (world units) and inserts
    // points where the chord deviates more than refinementDeviation from the path (down to refinedStep). 'enough' is false when fewer than
    // 4 control points result.
    public static (bool enough, SplineCurveDrawingInterface spline) CreateGingivalMarginSplineFromFeatureLabel(ViewerObject part, FeatureLabel label,
        double initialStep, double refinedStep, double refinementDeviation, int toothNumber)
    {
        if (part == null || part.VertexCount == 0) return (false, null);
        var nb = Neighbours(part);
        var labelled = new HashSet<int>(Enumerable.Range(0, part.VertexCount).Where(v => (part.GetVertexFeatureLabel(v) & label) != 0));
        var path = LongestPath(labelled, nb);
        var m = part.MatrixToWorld;
        var pts = path.Select(v => m.Mult(part.GetVertexPosition(v))).ToList();
        if (pts.Count < 3) return (false, null);
        var ctrl = new List<Vec3> { pts[0] };
        double acc = 0; int lastIdx = 0;
        for (int i = 1; i < pts.Count; i++)
        {
            acc += pts[i].distanceTo(pts[i - 1]);
            bool deviates = false;
            if (acc >= refinedStep)
                for (int k = lastIdx + 1; k < i && !deviates; k++)
                    deviates = new LineSegment(pts[lastIdx], pts[i]).distanceTo(pts[k]) > refinementDeviation;
            if (acc >= initialStep || deviates) { ctrl.Add(pts[i]); acc = 0; lastIdx = i; }
        }
        if (ctrl.Count > 1 && ctrl[ctrl.Count - 1].distanceTo(ctrl[0]) < Math.Max(refinedStep, 1e-9) * 0.5) ctrl.RemoveAt(ctrl.Count - 1);
        var spline = new SplineCurveDrawingInterface(part.Viewer, false, false, 3) { NameShort = "GingivaMargin" + (toothNumber > 0 ? "_" + toothNumber : "") };
        spline.ClosedSpline = true;
        foreach (var p in ctrl) spline.AddControlPoint(p, Vec3.Zero);
        return (ctrl.Count >= 4, spline);
    }

    internal static List<int>[] Neighbours(ViewerObject part)
    {
        var nb = new List<int>[part.VertexCount];
        for (int i = 0; i < nb.Length; i++) nb[i] = new List<int>();
        var t = part.GetTriangleIndices();
        for (int i = 0; i + 2 < t.Length; i += 3)
            for (int k = 0; k < 3; k++)
            {
                int a = t[i + k], b = t[i + (k + 1) % 3];
                if (!nb[a].Contains(b)) nb[a].Add(b);
                if (!nb[b].Contains(a)) nb[b].Add(a);
            }
        return nb;
    }

    // Walks the labelled vertex set: from the start of the largest connected component, always to an unvisited labelled neighbour
    // (preferring the one with fewest further choices), giving one vertex path around a band-like border.
    private static List<int> LongestPath(HashSet<int> set, List<int>[] nb)
    {
        var best = new List<int>(); var seen = new HashSet<int>();
        foreach (var s in set)
        {
            if (seen.Contains(s)) continue;
            var comp = new List<int>(); var st = new Stack<int>(); st.Push(s); seen.Add(s);
            while (st.Count > 0) { var v = st.Pop(); comp.Add(v); foreach (var w in nb[v]) if (set.Contains(w) && seen.Add(w)) st.Push(w); }
            if (comp.Count <= best.Count) continue;
            var compSet = new HashSet<int>(comp);
            int start = comp.OrderBy(v => nb[v].Count(compSet.Contains)).First();
            var path = new List<int> { start }; var used = new HashSet<int> { start };
            for (int cur = start; ;)
            {
                var next = nb[cur].Where(w => compSet.Contains(w) && !used.Contains(w)).OrderBy(w => nb[w].Count(x => compSet.Contains(x) && !used.Contains(x))).FirstOrDefault(-1);
                if (next < 0) break;
                path.Add(next); used.Add(next); cur = next;
            }
            if (path.Count > best.Count) best = path;
        }
        return best;
    }
}
