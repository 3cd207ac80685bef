// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.ToothObject: mesh generators for production extras
// (denture oversize surfaces, enlarged meshes for shrinkage compensation).
namespace DentalBaseDotNet;

public partial class ToothObject
{
    // One offset surface per part (index 0: the base, then one per tooth part): each vertex is moved by 'offset' along its normal; within
    // 'fading' of an open border the offset fades linearly to zero. Parts narrower than minimalWidth (across the occlusal axis) get no surface
    // (an empty object keeps the indexing).
    public static List<ViewerObject> CreateDentureOversizeSurface(ViewerObject prostheticBase, IEnumerable<ViewerObject> teethParts, double offset, double fading,
        double minimalWidth, Vec3 axisOcclusal, AsyncOperationWatchDog watchDog)
    {
        var res = new List<ViewerObject>();
        foreach (var part in new[] { prostheticBase }.Concat(teethParts ?? Enumerable.Empty<ViewerObject>()))
        {
            if (watchDog != null && watchDog.CancellationPending) return res;
            var o = new ViewerObject(part?.Viewer);
            res.Add(o);
            if (part == null || part.TriangleCount == 0) continue;
            o.CopyMeshFrom(part);
            var box = part.GetBoundingBoxO_XY(axisOcclusal);
            if (!box.IsEmpty && Math.Min(box.Axis0.Length, box.Axis1.Length) * 2 < minimalWidth) { o.ClearMesh(); continue; }
            var dist = BorderDistances(o);
            var pos = o.GetVertexPositions();
            for (int i = 0; i < pos.Length; i++)
            {
                double f = fading > 0 ? Math.Min(1, dist[i] / fading) : 1;
                pos[i] = pos[i] + o.GetVertexNormal(i) * (offset * f);
            }
            for (int i = 0; i < pos.Length; i++) o.SetVertexPosition(i, pos[i]);
        }
        return res;
    }

    // Copy of the part scaled by 'factor' about its centre; open border vertices are then moved outward (away from the axis through the
    // centre along 'axis') by additionalBoundaryLength.
    public static ViewerObject ExperimentalCreateEnlargedMeshForShrinkageCompensation(ViewerObject part, Vec3 axis, double factor, double additionalBoundaryLength)
    {
        if (part == null || part.TriangleCount == 0) return null;
        var o = new ViewerObject(part.Viewer);
        o.CopyMeshFrom(part);
        var pos = o.GetVertexPositions();
        var c = new ABox3(pos).Center;
        var a = (axis.isNaN_Or_Infinity || axis.isZeroVector ? Vec3.AxisZ : axis).GetNormalized();
        var dist = BorderDistances(o);
        for (int i = 0; i < pos.Length; i++)
        {
            var p = c + (pos[i] - c) * factor;
            if (dist[i] == 0 && additionalBoundaryLength != 0) p += (p - c).GetOrthogonalized(a).GetNormalizedOrDefault(Vec3.Zero) * additionalBoundaryLength;
            o.SetVertexPosition(i, p);
        }
        return o;
    }

    // Geodesic (edge path) distance of every vertex to the nearest open border vertex; infinity on closed meshes.
    private static double[] BorderDistances(ViewerObject o)
    {
        var mesh = MeshFactoryDotNet.GetMesh(o);
        var d = Enumerable.Repeat(double.PositiveInfinity, o.VertexCount).ToArray();
        var nb = GingivaMarginSplineDotNet.Neighbours(o);
        var queue = new SortedSet<(double, int)>();
        foreach (var loop in mesh.BoundaryLoops()) foreach (var v in loop) { d[v] = 0; queue.Add((0, v)); }
        while (queue.Count > 0)
        {
            var (dv, v) = queue.Min; queue.Remove(queue.Min);
            foreach (var w in nb[v])
            {
                double nd = dv + o.GetVertexPosition(v).distanceTo(o.GetVertexPosition(w));
                if (nd < d[w]) { if (!double.IsPositiveInfinity(d[w])) queue.Remove((d[w], w)); d[w] = nd; queue.Add((nd, w)); }
            }
        }
        return d;
    }
}
