// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.SplineCurveDrawingInterface: an editable curve through control points
// (Catmull-Rom for degree >= 2, a polyline for degree 1), sampled into render points and optionally snapped onto a target object's surface
// (nearest point, or along a direction). Its Location is the centre of the render points.
using System.Drawing;
using System.Globalization;
using System.IO;

namespace DentalBaseDotNet;

public partial class SplineCurveDrawingInterface : ViewerObject
{
    public delegate void ChangedControlPointEventHandler(SplineCurveDrawingInterface drawInterface, int controlPointID, ControlPointEventType eventType);
    public delegate void AddControlPointEventHandler(SplineCurveDrawingInterface drawInterface, int controlPointID, Vec3 position, bool beforePointWasSet, ref bool doNotSetThisPoint);

    private const int SamplesPerSegment = 16;
    private readonly List<Vec3> _controlPoints = new();
    private readonly List<Vec3> _directions = new();
    private List<Vec3> _renderPoints = new();
    // For each render point, the control-point segment it was sampled on.
    private List<int> _renderPointSegment = new();
    private bool _closedSpline;
    private Vec3 _projectionDirection = Vec3.NaN;

    public SplineCurveDrawingInterface(Viewer viewer, bool addToScene, bool selectable, int degree) : base(viewer)
    {
        Degree = Math.Max(1, degree);
        Selectable = selectable;
        if (!selectable) IsMouseCollider = MouseColliderState.Disabled;
        if (addToScene) IsAddedToViewer = true;
    }

    public event ChangedControlPointEventHandler OnSplineCurveDrawingInterfaceChangedControlPoint;
    public event AddControlPointEventHandler OnSplineCurveDrawingInterfaceAddControlPoint;

    private int Degree { get; }
    private bool Selectable { get; }
    public bool IsActive { get; set; } = true;
    public bool HideControlPoints { get; set; }
    public bool AllowAddingPointsAfterLast { get; set; } = true;
    public bool DisallowAddingOfAnyPointsByClicking { get; set; }
    public double ControlPointRadius { get; set; } = 0.3;
    public double ControlPointRadiusNearMouse { get; set; } = 0.45;
    public Color ColorOfLine { get; set; } = Color.Yellow;
    public Color ColorOfControlPoints { get; set; } = Color.Red;
    public Color ColorOfErrors { get; set; } = Color.Magenta;
    // The object clicked points and render points are snapped onto.
    public ViewerObject CurrentClickTargetObjectSingle { get; set; }
    public bool CurrentClickTargetObjectDoNotProjectRenderPoints { get; set; }

    public bool ClosedSpline
    {
        get => _closedSpline;
        set { if (_closedSpline == value) return; _closedSpline = value; RecomputeRenderPoints(); }
    }

    public int ControlPointCount => _controlPoints.Count;
    public List<Vec3> ControlPoints => new(_controlPoints);
    public List<Vec3> RenderPoints => new List<Vec3>(_renderPoints);
    public Vec3 RenderPointCenter
    {
        get
        {
            if (_renderPoints.Count == 0) return Vec3.NaN;
            var s = Vec3.Zero;
            foreach (var p in _renderPoints) s += p;
            return s / _renderPoints.Count;
        }
    }

    public Vec3 GetControlPoint(int index) => _controlPoints[index];

    public void AddControlPoint(Vec3 position, Vec3 projectionDirection) => AddControlPoint(position, projectionDirection, -1);

    // insertAt < 0 (or past the end) appends.
    public void AddControlPoint(Vec3 position, Vec3 projectionDirection, int insertAt)
    {
        int id = insertAt < 0 || insertAt > _controlPoints.Count ? _controlPoints.Count : insertAt;
        bool doNotSet = false;
        OnSplineCurveDrawingInterfaceAddControlPoint?.Invoke(this, id, position, true, ref doNotSet);
        if (doNotSet) return;
        _controlPoints.Insert(id, position);
        _directions.Insert(id, projectionDirection);
        RecomputeRenderPoints();
        bool unused = false;
        OnSplineCurveDrawingInterfaceAddControlPoint?.Invoke(this, id, position, false, ref unused);
        OnSplineCurveDrawingInterfaceChangedControlPoint?.Invoke(this, id, ControlPointEventType.ControlPointAdded);
    }

    public void SetControlPoint(int index, Vec3 position)
    {
        _controlPoints[index] = position;
        RecomputeRenderPoints();
        OnSplineCurveDrawingInterfaceChangedControlPoint?.Invoke(this, index, ControlPointEventType.ControlPointChanged);
    }

    public void RemoveControlPoint(int index)
    {
        if (index < 0 || index >= _controlPoints.Count) return;
        _controlPoints.RemoveAt(index);
        _directions.RemoveAt(index);
        RecomputeRenderPoints();
        OnSplineCurveDrawingInterfaceChangedControlPoint?.Invoke(this, index, ControlPointEventType.ControlPointChanged);
    }

    public void ClearControlPoints()
    {
        if (_controlPoints.Count == 0) return;
        _controlPoints.Clear();
        _directions.Clear();
        RecomputeRenderPoints();
        OnSplineCurveDrawingInterfaceChangedControlPoint?.Invoke(this, -1, ControlPointEventType.ControlPointChanged);
    }

    public int GetNearestControlPointID(Vec3 position)
    {
        int best = -1;
        double bestD = double.MaxValue;
        for (int i = 0; i < _controlPoints.Count; i++)
        {
            double d = (_controlPoints[i] - position).LengthSquared;
            if (d < bestD) { bestD = d; best = i; }
        }
        return best;
    }

    // Nearest point on the render polyline. closestSegment is the control-point segment (the curve between control
    // points i and i+1), closestPolyline the index of the render-polyline piece.
    public Vec3 GetNearestRenderPoint(Vec3 position, out int closestSegment, out int closestPolyline)
        => NearestRenderPoint(position, 0, out closestSegment, out closestPolyline);

    // As above; the search starts at render-polyline piece firstPolyline.
    public Vec3 GetNearestRenderPoint(Vec3 position, ref int closestSegment, ref int closestPolyline, int firstPolyline = 0)
        => NearestRenderPoint(position, firstPolyline, out closestSegment, out closestPolyline);

    private Vec3 NearestRenderPoint(Vec3 position, int first, out int segment, out int polyline)
    {
        segment = -1; polyline = -1;
        int n = _renderPoints.Count;
        if (n == 0) return Vec3.NaN;
        if (n == 1) { segment = 0; polyline = 0; return _renderPoints[0]; }
        Vec3 best = Vec3.NaN;
        double bestD = double.MaxValue;
        int pieces = _closedSpline ? n : n - 1;
        for (int i = Math.Max(0, first); i < pieces; i++)
        {
            Vec3 a = _renderPoints[i], b = _renderPoints[(i + 1) % n], ab = b - a;
            double len2 = ab.LengthSquared;
            double t = len2 > 0 ? Math.Max(0, Math.Min(1, (position - a).Dot(ab) / len2)) : 0;
            var q = a + ab * t;
            double d = (q - position).LengthSquared;
            if (d < bestD) { bestD = d; best = q; polyline = i; segment = _renderPointSegment[i]; }
        }
        return best;
    }

    public void TransformCurve(Matrix4 transformation)
    {
        for (int i = 0; i < _controlPoints.Count; i++)
        {
            _controlPoints[i] = transformation.Mult(_controlPoints[i]);
            if (!_directions[i].isNaN_Or_Infinity) _directions[i] = transformation.MultDirMatrix(_directions[i]).GetNormalizedOrDefault(_directions[i]);
        }
        RecomputeRenderPoints();
    }

    // Render points are cast onto target along the direction (see RecomputeRenderPoints).
    public void SetDirectionalProjectionToMeshSplineEvaluator(ViewerObject target, Vec3 direction)
    {
        CurrentClickTargetObjectSingle = target;
        _projectionDirection = direction;
        RecomputeRenderPoints();
    }

    public void RecomputeRenderPoints()
    {
        var pts = new List<Vec3>();
        var seg = new List<int>();
        int n = _controlPoints.Count;
        if (n == 1) { pts.Add(_controlPoints[0]); seg.Add(0); }
        else if (n > 1)
        {
            int segments = _closedSpline ? n : n - 1;
            for (int s = 0; s < segments; s++)
            {
                Vec3 p1 = _controlPoints[s], p2 = _controlPoints[(s + 1) % n];
                Vec3 p0 = s > 0 || _closedSpline ? _controlPoints[(s - 1 + n) % n] : p1 * 2 - p2;
                Vec3 p3 = s + 2 < n || _closedSpline ? _controlPoints[(s + 2) % n] : p2 * 2 - p1;
                int samples = Degree <= 1 ? 1 : SamplesPerSegment;
                for (int k = 0; k < samples; k++)
                {
                    double t = (double)k / samples;
                    pts.Add(Degree <= 1 ? Vec3.Lerp(p1, p2, t) : CatmullRom(p0, p1, p2, p3, t));
                    seg.Add(s);
                }
            }
            if (!_closedSpline) { pts.Add(_controlPoints[n - 1]); seg.Add(segments - 1); }
        }
        var target = CurrentClickTargetObjectSingle;
        if (target != null && !CurrentClickTargetObjectDoNotProjectRenderPoints)
        {
            for (int i = 0; i < pts.Count; i++)
            {
                var hit = target.findNearestPoint(pts[i]);
                if (hit != null && !hit.LocationGlobal.isNaN_Or_Infinity) pts[i] = hit.LocationGlobal;
            }
        }
        else if (target != null && !_projectionDirection.isNaN_Or_Infinity)
        {
            // Directional projection: each render point goes to the nearest hit on the line through it along the direction.
            for (int i = 0; i < pts.Count; i++)
            {
                ObjectPartInfo a = target.findRayIntersection(new Ray(pts[i], _projectionDirection)), b = target.findRayIntersection(new Ray(pts[i], -_projectionDirection));
                var hit = b == null || a != null && a.DistanceToRayOriginIfApplicable <= b.DistanceToRayOriginIfApplicable ? a : b;
                if (hit != null) pts[i] = hit.LocationGlobal;
            }
        }
        _renderPoints = pts;
        _renderPointSegment = seg;
        // The curve's location is the centre of its render points.
        if (pts.Count > 0) Location = RenderPointCenter;
    }

    // Centripetal Catmull-Rom between p1 and p2.
    private static Vec3 CatmullRom(Vec3 p0, Vec3 p1, Vec3 p2, Vec3 p3, double t)
    {
        double K(Vec3 a, Vec3 b) => Math.Max(Math.Sqrt((b - a).Length), 1e-9);
        double t0 = 0, t1 = t0 + K(p0, p1), t2 = t1 + K(p1, p2), t3 = t2 + K(p2, p3);
        double u = t1 + (t2 - t1) * t;
        Vec3 a1 = p0 * ((t1 - u) / (t1 - t0)) + p1 * ((u - t0) / (t1 - t0));
        Vec3 a2 = p1 * ((t2 - u) / (t2 - t1)) + p2 * ((u - t1) / (t2 - t1));
        Vec3 a3 = p2 * ((t3 - u) / (t3 - t2)) + p3 * ((u - t2) / (t3 - t2));
        Vec3 b1 = a1 * ((t2 - u) / (t2 - t0)) + a2 * ((u - t0) / (t2 - t0));
        Vec3 b2 = a2 * ((t3 - u) / (t3 - t1)) + a3 * ((u - t1) / (t3 - t1));
        return b1 * ((t2 - u) / (t2 - t1)) + b2 * ((u - t1) / (t2 - t1));
    }

    // Builds a closed tube of the given radius around the render points and copies it into target.
    public void GenerateTubeMeshAndSetItToViewerObject(double radius, ViewerObject target)
    {
        if (target == null || _renderPoints.Count < 2 || !(radius > 0)) return;
        const int sides = 12;
        var rings = new List<Vec3[]>();
        var pts = _renderPoints;
        Vec3 normal = Vec3.NaN;
        for (int i = 0; i < pts.Count; i++)
        {
            var tangent = (pts[Math.Min(i + 1, pts.Count - 1)] - pts[Math.Max(i - 1, 0)]).GetNormalizedOrDefault(Vec3.AxisZ);
            if (normal.isNaN_Or_Infinity || Math.Abs(normal.Dot(tangent)) > 0.99)
                normal = (Math.Abs(tangent.x) < 0.9 ? Vec3.AxisX : Vec3.AxisY).GetOrthogonalized(tangent).GetNormalized();
            else normal = normal.GetOrthogonalized(tangent).GetNormalized();
            var binormal = tangent.Cross(normal);
            var ring = new Vec3[sides];
            for (int k = 0; k < sides; k++)
            {
                double a = 2 * Math.PI * k / sides;
                ring[k] = pts[i] + (normal * Math.Cos(a) + binormal * Math.Sin(a)) * radius;
            }
            rings.Add(ring);
        }
        var tris = new List<(Vec3, Vec3, Vec3)>();
        for (int i = 0; i + 1 < rings.Count; i++)
            for (int k = 0; k < sides; k++)
            {
                Vec3 a = rings[i][k], b = rings[i][(k + 1) % sides], c = rings[i + 1][k], d = rings[i + 1][(k + 1) % sides];
                tris.Add((a, c, b)); tris.Add((b, c, d));
            }
        for (int k = 1; k + 1 < sides; k++)
        {
            tris.Add((rings[0][0], rings[0][k + 1], rings[0][k]));
            var last = rings[rings.Count - 1];
            tris.Add((last[0], last[k], last[k + 1]));
        }
        string file = Path.Combine(Path.GetTempPath(), "tube_" + Guid.NewGuid().ToString("N") + ".stl");
        try
        {
            using (var w = new BinaryWriter(File.Create(file)))
            {
                w.Write(new byte[80]);
                w.Write(tris.Count);
                foreach (var (a, b, c) in tris)
                {
                    var n = (b - a).Cross(c - a).GetNormalizedOrDefault(Vec3.Zero);
                    foreach (var v in new[] { n, a, b, c }) { w.Write((float)v.x); w.Write((float)v.y); w.Write((float)v.z); }
                    w.Write((ushort)0);
                }
            }
            using var tube = new ViewerObject(target.Viewer ?? Viewer, file);
            target.CopyMeshFrom(tube);
        }
        finally
        {
            try { File.Delete(file); } catch (IOException) { }
        }
    }

    // Reads a curve stored in source's metadata under key + "_Points", "_Directions", "_closedCurve", "_splineType";
    // null when no points are stored.
    public static SplineCurveDrawingInterface RestoreSplineCurveFromMeshMetaData(ViewerObject source, string key)
    {
        if (source == null || string.IsNullOrEmpty(key)) return null;
        var points = source.GetMeshData_PointArray(key + "_Points");
        if (points == null) return null;
        var pointList = new List<Vec3>(points);
        if (pointList.Count == 0) return null;
        var dirs = source.GetMeshData_PointArray(key + "_Directions");
        var dirList = dirs == null ? new List<Vec3>() : new List<Vec3>(dirs);
        int degree = source.GetMeshData_Int(key + "_splineType") ?? 3;
        var spline = new SplineCurveDrawingInterface(source.Viewer, false, true, degree <= 0 ? 3 : degree);
        spline._closedSpline = (source.GetMeshData_Int(key + "_closedCurve") ?? 0) != 0;
        for (int i = 0; i < pointList.Count; i++)
        {
            spline._controlPoints.Add(pointList[i]);
            spline._directions.Add(i < dirList.Count ? dirList[i] : Vec3.NaN);
        }
        spline.RecomputeRenderPoints();
        return spline;
    }

    public override string ToString() => string.Format(CultureInfo.InvariantCulture, "SplineCurve({0} control points, closed={1})", _controlPoints.Count, _closedSpline);
}
