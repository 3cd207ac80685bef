// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.Viewer, part I: the control itself, its camera and view maths
// (orthographic or perspective, row-vector Matrix4 convention), view animation, render settings, overlay images and screenshots.
// There is no 3D renderer: OnPaint fills BackColor and draws the overlay/underlay images. Objects, input and events are in Viewer.Objects.cs.
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.Serialization;
using System.Windows.Forms;
using DentalConfig.Config.Sydavia.XmlSetting;

namespace DentalBaseDotNet;

[Serializable]
public partial class Viewer : UserControl, ISerializable
{
    public const int ViewAxisRotationArea_Never = 0;

    // ---------------------------------------------------------------- camera state
    private struct Cam
    {
        public Vec3 C, R, U, D;   // view centre; right, up and view-direction axes (unit)
        public double H;          // visible height in world units at the view centre
        public double Dist;       // eye distance in orthographic mode
        public double Fov;        // vertical field of view in degrees; 0 = orthographic
        public double Depth;      // half depth range around the view centre used for the near/far planes
    }

    private static Cam DefaultCam => new() { C = Vec3.Zero, R = Vec3.AxisX, U = Vec3.AxisY, D = -Vec3.AxisZ, H = 100, Dist = 500, Fov = 0, Depth = 500 };

    private Cam _cam = DefaultCam;
    private Cam? _kioskDefaultView;
    private Vec3 _rotationCenter = Vec3.NaN;
    private Vec3 _limitRotationAxis = Vec3.NaN;
    private double _limitRotationAngle;

    private static readonly Stopwatch s_clock = Stopwatch.StartNew();
    private static double s_dpiX, s_dpiY;
    private static IntPtr s_mainWindowHandle;
    private readonly object _mapIDToViewerObjectLock = new();

    public Viewer()
    {
        PreInitializeComponent();
    }

    public Viewer(SerializationInfo info, StreamingContext context) : this(info, context, false) { }

    public Viewer(SerializationInfo info, StreamingContext context, bool postPoneDeserialization) : this()
    {
        if (!postPoneDeserialization) ViewerDeserializeCreateAndSetDataNow(info, context);
    }

    public void PreInitializeComponent()
    {
        SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
        BackColor = Color.FromArgb(64, 64, 72);
    }

    private static bool IsUsable(Vec3 v) => !v.isNaN_Or_Infinity && v.Length > 1e-12;
    private static Vec3 AnyPerpendicular(Vec3 n) => (Math.Abs(n.x) < 0.9 ? Vec3.AxisX : Vec3.AxisY).GetOrthogonalized(n).GetNormalized();
    private static double EyeDistanceOf(in Cam c) => c.Fov > 0 ? 0.5 * c.H / Math.Tan(c.Fov * Math.PI / 360) : c.Dist;
    private static Vec3 EyeOf(in Cam c) => c.C - c.D * EyeDistanceOf(c);
    private int PixelWidth => Math.Max(1, ClientSize.Width);
    private int PixelHeight => Math.Max(1, ClientSize.Height);
    private double Aspect => (double)PixelWidth / PixelHeight;

    // Every change of the camera ends here; it schedules a redraw (the view-changed events follow with the next frame).
    private void SetCam(Cam c)
    {
        if (!(c.H > 0) || double.IsInfinity(c.H)) c.H = _cam.H;
        _cam = c;
        RequestRedraw();
    }

    // Keeps d exactly and makes up orthogonal to it; the right axis follows (right = d x up).
    private static bool MakeFrame(ref Cam c, Vec3 d, Vec3 up)
    {
        if (!IsUsable(d)) return false;
        d = d.GetNormalized();
        if (!IsUsable(up) || Math.Abs(up.GetNormalized().Dot(d)) > 0.999999) up = c.U;
        if (!IsUsable(up) || Math.Abs(up.GetNormalized().Dot(d)) > 0.999999) up = c.R.Cross(d);
        if (!IsUsable(up) || Math.Abs(up.GetNormalized().Dot(d)) > 0.999999) up = AnyPerpendicular(d);
        up = up.GetOrthogonalized(d).GetNormalized();
        c.D = d; c.U = up; c.R = d.Cross(up).GetNormalized();
        return true;
    }

    private static Matrix4 ViewMatrixOf(in Cam c)
    {
        Vec3 e = EyeOf(c), r = c.R, u = c.U, d = c.D;
        return new Matrix4(r.x, u.x, d.x, 0, r.y, u.y, d.y, 0, r.z, u.z, d.z, 0, -e.Dot(r), -e.Dot(u), -e.Dot(d), 1);
    }

    // Reads the axes and the eye from a world-to-camera matrix; a scaled matrix changes the zoom by the mean axis length.
    private static bool CamFromViewMatrix(ref Cam c, Matrix4 m)
    {
        if (m.isNaN_Or_Infinity) return false;
        Vec3 r = m.GetColumn3(0), u = m.GetColumn3(1), d = m.GetColumn3(2);
        if (!IsUsable(r) || !IsUsable(u) || !IsUsable(d)) return false;
        double scale = (r.Length + u.Length + d.Length) / 3;
        var inv = m.Inverse();
        if (inv.isNaN_Or_Infinity) return false;
        c.R = r.GetNormalized(); c.U = u.GetNormalized(); c.D = d.GetNormalized();
        if (Math.Abs(scale - 1) > 1e-9) c.H /= scale;
        c.C = inv.Mult(Vec3.Zero) + c.D * EyeDistanceOf(c);
        return true;
    }

    private static Matrix4 ProjectionOf(in Cam c, double aspect, double zMinPercentage)
    {
        double dist = EyeDistanceOf(c), depth = Math.Max(c.Depth, 1e-6);
        double n = dist - depth, f = dist + depth;
        if (c.Fov > 0)
        {
            n = Math.Max(n, Math.Max(f * Math.Max(zMinPercentage, 1e-4) / 100, 1e-6));
            double ys = 1 / Math.Tan(c.Fov * Math.PI / 360), xs = ys / aspect, q = f / (f - n);
            return new Matrix4(xs, 0, 0, 0, 0, ys, 0, 0, 0, 0, q, 1, 0, 0, -n * q, 0);
        }
        double w = c.H * aspect;
        return new Matrix4(2 / w, 0, 0, 0, 0, 2 / c.H, 0, 0, 0, 0, 1 / (f - n), 0, 0, 0, -n / (f - n), 1);
    }

    // Normalised device coordinates (x, y in -1..1, y up) to pixels (y down), depth kept.
    private Matrix4 ViewportMatrix => new(PixelWidth / 2.0, 0, 0, 0, 0, -PixelHeight / 2.0, 0, 0, 0, 0, 1, 0, PixelWidth / 2.0, PixelHeight / 2.0, 0, 1);

    // Visible extent in world units at a distance in front of the eye.
    internal bool GetVisibleExtentAtDistance(double distance, out double width, out double height)
    {
        width = height = double.NaN;
        if (ClientSize.Width <= 0 || ClientSize.Height <= 0) return false;
        height = _cam.Fov > 0 ? 2 * distance * Math.Tan(_cam.Fov * Math.PI / 360) : _cam.H;
        width = height * Aspect;
        return true;
    }

    // ---------------------------------------------------------------- view properties
    public Matrix4 ViewMatrix
    {
        get => ViewMatrixOf(_cam);
        set { var c = _cam; if (CamFromViewMatrix(ref c, value)) SetCam(c); }
    }
    public Matrix4 ProjectionMatrix => ProjectionOf(_cam, Aspect, zValueMinPercentage);
    public Matrix4 RenderMatrix => ViewMatrix * ProjectionMatrix;
    // World to pixel coordinates (x right, y down, z = depth 0..1).
    public Matrix4 ScreenMatrix
    {
        get => ViewMatrix * ProjectionMatrix * ViewportMatrix;
        set
        {
            var ps = (ProjectionMatrix * ViewportMatrix).Inverse();
            var c = _cam;
            if (!ps.isNaN_Or_Infinity && CamFromViewMatrix(ref c, value * ps)) SetCam(c);
        }
    }

    public Vec3 ViewCenter { get => _cam.C; set { if (value.isNaN_Or_Infinity) return; var c = _cam; c.C = value; SetCam(c); } }
    public void SetViewCenter(Vec3 centerGlobal) => ViewCenter = centerGlobal;
    public Vec3 ViewPosition
    {
        get => EyeOf(_cam);
        set { if (value.isNaN_Or_Infinity) return; var c = _cam; c.C = value + c.D * EyeDistanceOf(c); SetCam(c); }
    }
    public Vec3 ViewDirection { get => _cam.D; set { var c = _cam; if (MakeFrame(ref c, value, c.U)) SetCam(c); } }
    public Vec3 ViewAxisZ { get => ViewDirection; set => ViewDirection = value; }
    public Vec3 ViewAxisUp { get => _cam.U; set { var c = _cam; if (MakeFrame(ref c, c.D, value)) SetCam(c); } }
    public Vec3 ViewAxisRight
    {
        get => _cam.R;
        set
        {
            if (!IsUsable(value)) return;
            var c = _cam;
            var r = value.GetOrthogonalized(c.D);
            if (!IsUsable(r)) return;
            if (MakeFrame(ref c, c.D, r.GetNormalized().Cross(c.D))) SetCam(c);
        }
    }
    public double ViewHeight { get => _cam.H; set { if (!(value > 0)) return; var c = _cam; c.H = value; SetCam(c); } }
    public double ViewWidth { get => _cam.H * Aspect; set { if (!(value > 0)) return; var c = _cam; c.H = value / Aspect; SetCam(c); } }
    // Pixels per world unit at the view centre.
    public double ZoomFactor { get => PixelHeight / _cam.H; set { if (value > 0) ViewHeight = PixelHeight / value; } }
    public CPlane ViewPlane => new(_cam.D, _cam.C);
    public double PerspectiveViewFOV { get => _cam.Fov; set => SetPerspectiveViewFOV(value, null); }
    public double zValueMinPercentage { get; set; } = 0.1;
    public Vec3 ViewRotationPivot { get => GetRotationCenter(); set => _rotationCenter = value; }
    public bool IsProjectionSettingFlipped => _cam.R.Dot(_cam.D.Cross(_cam.U)) < 0;
    public ViewerCamera Camera => _camera ??= new ViewerCamera(this);
    private ViewerCamera _camera;

    public void FixFlippedProjectionSettings()
    {
        if (!IsProjectionSettingFlipped) return;
        var c = _cam; c.R = -c.R; SetCam(c);
    }

    public Vec3[] GetViewAxes() => new[] { _cam.R, _cam.U, _cam.D };
    public bool GetViewAxes(out Vec3 axisRight, out Vec3 axisUp, out Vec3 viewDirection)
    {
        axisRight = _cam.R; axisUp = _cam.U; viewDirection = _cam.D;
        return true;
    }
    public Vec3[] GetViewAxesForViewMatrix(Matrix4 viewMatrix) => GetViewAxesForViewMatrix(viewMatrix, out var r, out var u, out var d) ? new[] { r, u, d } : null;
    public bool GetViewAxesForViewMatrix(Matrix4 viewMatrix, out Vec3 axisRight, out Vec3 axisUp, out Vec3 viewDirection)
    {
        axisRight = viewMatrix.GetColumn3(0); axisUp = viewMatrix.GetColumn3(1); viewDirection = viewMatrix.GetColumn3(2);
        if (!IsUsable(axisRight) || !IsUsable(axisUp) || !IsUsable(viewDirection)) { axisRight = axisUp = viewDirection = Vec3.NaN; return false; }
        axisRight = axisRight.GetNormalized(); axisUp = axisUp.GetNormalized(); viewDirection = viewDirection.GetNormalized();
        return true;
    }

    // The given right axis is kept as given when it mirrors the frame (see IsProjectionSettingFlipped).
    public void SetViewAxes(Vec3 axisRight, Vec3 axisUp, Vec3 viewDirection)
    {
        var c = _cam;
        if (!IsUsable(axisUp) && IsUsable(axisRight) && IsUsable(viewDirection)) axisUp = axisRight.Cross(viewDirection);
        if (!MakeFrame(ref c, viewDirection, axisUp)) return;
        if (IsUsable(axisRight) && axisRight.Dot(c.R) < 0) c.R = -c.R;
        SetCam(c);
    }

    // The current view; setting one applies its axes, centre, field of view and zoom (ZoomFactor, or else fits ViewWidth x ViewHeight).
    public ViewDefinition ViewDefinition
    {
        get => new() { ViewMatrix = ViewMatrixOf(_cam), ViewCenter = _cam.C, ViewHeight = _cam.H, ViewWidth = _cam.H * Aspect, ZoomFactor = PixelHeight / _cam.H, PerspectiveViewFOV = _cam.Fov };
        set
        {
            if (value == null) return;
            var c = _cam;
            c.Fov = Math.Max(0, value.PerspectiveViewFOV);
            if (!CamFromViewMatrix(ref c, value.ViewMatrix)) return;
            var eye = EyeOf(c);
            if (!value.ViewCenter.isNaN_Or_Infinity) c.C = value.ViewCenter;
            if (c.Fov <= 0 && (c.C - eye).Dot(c.D) > 0) c.Dist = (c.C - eye).Dot(c.D);
            if (value.ZoomFactor > 0) c.H = PixelHeight / value.ZoomFactor;
            else if (value.ViewWidth > 0 || value.ViewHeight > 0) c.H = Math.Max(value.ViewHeight, value.ViewWidth / Aspect);
            SetCam(c);
        }
    }

    public ViewDefinition ViewDefinitionCreateForCustomViewAxes(Vec3 axisRight, Vec3 axisUp, Vec3 viewDirection) => ViewDefinitionCreateForCustomViewAxes(axisRight, axisUp, viewDirection, _cam.C);
    public ViewDefinition ViewDefinitionCreateForCustomViewAxes(Vec3 axisRight, Vec3 axisUp, Vec3 viewDirection, Vec3 viewCenter)
    {
        var c = _cam;
        MakeFrame(ref c, viewDirection, axisUp);
        if (IsUsable(axisRight) && axisRight.Dot(c.R) < 0) c.R = -c.R;
        if (!viewCenter.isNaN_Or_Infinity) c.C = viewCenter;
        return new ViewDefinition { ViewMatrix = ViewMatrixOf(c), ViewCenter = c.C, ViewHeight = c.H, ViewWidth = c.H * Aspect, ZoomFactor = PixelHeight / c.H, PerspectiveViewFOV = c.Fov };
    }

    public Vec3 GetViewDirection(Vec3 target) => _cam.Fov > 0 && !target.isNaN_Or_Infinity ? (target - EyeOf(_cam)).GetNormalizedOrDefault(_cam.D) : _cam.D;
    public double GetDistanceToCamera(Vec3 locationGlobal) => _cam.Fov > 0 ? (locationGlobal - EyeOf(_cam)).Length : (locationGlobal - EyeOf(_cam)).Dot(_cam.D);
    public double GetZoomFactor(Vec3 position)
    {
        if (_cam.Fov <= 0 || position.isNaN_Or_Infinity) return ZoomFactor;
        return GetRendererPixelPerWorldUnitRatio((float)(position - EyeOf(_cam)).Dot(_cam.D));
    }
    public float GetRendererPixelPerWorldUnitRatio(float perspectiveDepth)
    {
        if (_cam.Fov <= 0) return (float)ZoomFactor;
        return perspectiveDepth > 0 ? (float)(PixelHeight / (2 * perspectiveDepth * Math.Tan(_cam.Fov * Math.PI / 360))) : float.NaN;
    }
    public float GetViewFrustumWidth() => (float)ViewWidth;
    public Rectangle GetViewport() => new(Point.Empty, ClientSize);

    // Changes the field of view; the zoom at pointWithFixedZoomFactor (or at the view centre) stays the same.
    public void SetPerspectiveViewFOV(double fovInDeg, Vec3? pointWithFixedZoomFactor)
    {
        if (double.IsNaN(fovInDeg)) return;
        fovInDeg = Math.Max(0, Math.Min(170, fovInDeg));
        var c = _cam;
        if (pointWithFixedZoomFactor is Vec3 p && !p.isNaN_Or_Infinity)
        {
            double zoom = GetZoomFactor(p);
            c.C += c.D * (p - c.C).Dot(c.D);
            if (zoom > 0) c.H = PixelHeight / zoom;
        }
        c.Fov = fovInDeg;
        SetCam(c);
    }

    // ---------------------------------------------------------------- scene box
    private IEnumerable<ViewerObject> SceneObjects() => ViewerObjects ?? new List<ViewerObject>();

    public ABox3 DetermineSceneBox(IEnumerable<ViewerObject> onlyConsiderThese, bool onlyViewerObjectsWithTriangles, bool considerOnlyVisible)
    {
        var box = new ABox3();
        foreach (var vo in (onlyConsiderThese ?? SceneObjects()).ToList())
        {
            if (vo == null || (considerOnlyVisible && !vo.Visible) || (onlyViewerObjectsWithTriangles && vo.TriangleCount <= 0)) continue;
            var ob = vo.BoundingBoxO;
            if (!ob.IsEmpty) box.ExtendBy(ob);
        }
        return box;
    }
    public ABox3 SceneBox => DetermineSceneBox(null, false, true);
    public ABox3 SceneSize => DetermineSceneBox(null, false, false);
    public MinMaxDouble SceneSizeFromViewPointInViewDirection => GetSceneSizeFromPointInDirection(ViewPosition, ViewDirection);
    public MinMaxDouble GetSceneSizeInDirection(Vec3 direction) => GetSceneSizeFromPointInDirection(Vec3.Zero, direction);
    // Range of (corner - point) . direction over the visible scene box.
    public MinMaxDouble GetSceneSizeFromPointInDirection(Vec3 point, Vec3 direction)
    {
        var r = new MinMaxDouble();
        if (!IsUsable(direction) || point.isNaN_Or_Infinity) return r;
        var d = direction.GetNormalized();
        foreach (var corner in SceneBox.Corners) r.ExtendBy((corner - point).Dot(d));
        return r;
    }

    // ---------------------------------------------------------------- zoom and view changes
    private const double FitMargin = 1.1;

    // Centres the view on center and zooms so that all points fit inside the viewport less the padding (pixels).
    private void FitPoints(ref Cam c, IList<Vec3> points, Vec3 center, Padding padding, double margin)
    {
        double hw = 0, hh = 0, depth = 0;
        foreach (var p in points)
        {
            var v = p - center;
            hw = Math.Max(hw, Math.Abs(v.Dot(c.R))); hh = Math.Max(hh, Math.Abs(v.Dot(c.U))); depth = Math.Max(depth, Math.Abs(v.Dot(c.D)));
        }
        double pw = Math.Max(1.0, PixelWidth - padding.Left - padding.Right) / PixelWidth;
        double ph = Math.Max(1.0, PixelHeight - padding.Top - padding.Bottom) / PixelHeight;
        double h = Math.Max(2 * hh / ph, 2 * hw / (Aspect * pw)) * margin;
        if (h > 0) c.H = h;
        double wpp = c.H / PixelHeight;
        c.C = center - c.R * ((padding.Left - padding.Right) / 2.0 * wpp) + c.U * ((padding.Top - padding.Bottom) / 2.0 * wpp);
        c.Depth = Math.Max(Math.Max(depth, Math.Max(hw, hh)) * 2, c.H);
        c.Dist = c.Depth + c.H;
    }

    private void ZoomToPoints(IList<Vec3> points, Vec3 center, Vec3 viewDirection, Vec3 vUp, Padding padding, double margin = FitMargin)
    {
        if (points.Count == 0 || center.isNaN_Or_Infinity) return;
        var c = _cam;
        if (IsUsable(viewDirection)) MakeFrame(ref c, viewDirection, IsUsable(vUp) ? vUp : c.U);
        FitPoints(ref c, points, center, padding, margin);
        SetCam(c);
    }

    private static List<Vec3> SpherePoints(Vec3 center, double radius) =>
        new() { center + Vec3.AxisX * radius, center - Vec3.AxisX * radius, center + Vec3.AxisY * radius, center - Vec3.AxisY * radius, center + Vec3.AxisZ * radius, center - Vec3.AxisZ * radius };

    // The fit of a sphere holds for every view direction.
    private void ZoomToSphereCore(Vec3 center, double radius, Vec3 viewDirection, Vec3 vUp)
    {
        var c = _cam;
        if (IsUsable(viewDirection)) MakeFrame(ref c, viewDirection, IsUsable(vUp) ? vUp : c.U);
        var pts = new List<Vec3> { center + c.R * radius, center - c.R * radius, center + c.U * radius, center - c.U * radius, center + c.D * radius, center - c.D * radius };
        FitPoints(ref c, pts, center, Padding.Empty, FitMargin);
        SetCam(c);
    }

    public void ZoomToSphere(Vec3 position, double radius, Vec3 viewDirection, Vec3 viewUp)
    {
        if (position.isNaN_Or_Infinity || !(radius > 0)) return;
        ZoomToSphereCore(position, radius, viewDirection, viewUp);
    }

    public void ZoomToScene(ABox3 sceneBox) => ZoomToScene(sceneBox, false, Vec3.NaN, Vec3.NaN);
    public void ZoomToScene(ABox3 sceneBox, bool makeSoSmallThatAnyRotationIsInView) => ZoomToScene(sceneBox, makeSoSmallThatAnyRotationIsInView, Vec3.NaN, Vec3.NaN);
    public void ZoomToScene(ABox3 sceneBox, bool makeSoSmallThatAnyRotationIsInView, Vec3 viewDirection) => ZoomToScene(sceneBox, makeSoSmallThatAnyRotationIsInView, viewDirection, Vec3.NaN);
    public void ZoomToScene(ABox3 sceneBox, bool makeSoSmallThatAnyRotationIsInView, Vec3 viewDirection, Vec3 vUp)
    {
        if (sceneBox == null || sceneBox.IsEmpty) return;
        if (makeSoSmallThatAnyRotationIsInView) ZoomToSphereCore(sceneBox.Center, Math.Max((sceneBox.Max - sceneBox.Min).Length / 2, 1e-6), viewDirection, vUp);
        else ZoomToPoints(sceneBox.Corners, sceneBox.Center, viewDirection, vUp, Padding.Empty);
    }

    public void ZoomToFullScene() => ZoomToFullScene(Vec3.NaN, Vec3.NaN, false);
    public void ZoomToFullScene(bool makeSoSmallThatAnyRotationIsInView) => ZoomToFullScene(Vec3.NaN, Vec3.NaN, makeSoSmallThatAnyRotationIsInView);
    public void ZoomToFullScene(Vec3 viewDirection) => ZoomToFullScene(viewDirection, Vec3.NaN, false);
    public void ZoomToFullScene(Vec3 viewDirection, bool makeSoSmallThatAnyRotationIsInView) => ZoomToFullScene(viewDirection, Vec3.NaN, makeSoSmallThatAnyRotationIsInView);
    public void ZoomToFullScene(Vec3 viewDirection, Vec3 vUpDirection, bool makeSoSmallThatAnyRotationIsInView)
    {
        var box = SceneBox;
        if (box.IsEmpty) box = SceneSize;
        ZoomToScene(box, makeSoSmallThatAnyRotationIsInView, viewDirection, vUpDirection);
    }

    public void ZoomToBox(OBox3 scenebox) => ZoomToBox(scenebox, Vec3.NaN, Vec3.NaN, Padding.Empty);
    public void ZoomToBox(OBox3 scenebox, Vec3 viewDirection) => ZoomToBox(scenebox, viewDirection, Vec3.NaN, Padding.Empty);
    public void ZoomToBox(OBox3 scenebox, Vec3 viewDirection, Vec3 vUp) => ZoomToBox(scenebox, viewDirection, vUp, Padding.Empty);
    public void ZoomToBox(OBox3 scenebox, Vec3 viewDirection, Vec3 vUp, Padding customPixelOffsetLeftRightTopBottom)
    {
        if (scenebox.IsEmpty) return;
        ZoomToPoints(scenebox.Corners, scenebox.Center, viewDirection, vUp, customPixelOffsetLeftRightTopBottom);
    }
    public void ZoomToBox(ABox3 scenebox) => ZoomToScene(scenebox, false, Vec3.NaN, Vec3.NaN);
    public void ZoomToBox(ABox3 scenebox, Vec3 viewDirection) => ZoomToScene(scenebox, false, viewDirection, Vec3.NaN);
    public void ZoomToBox(ABox3 scenebox, Vec3 viewDirection, Vec3 vUp) => ZoomToScene(scenebox, false, viewDirection, vUp);

    // Zooms out (never in) around the current centre until the box is inside the viewport; true when the zoom changed.
    public bool ZoomOutUntilFullyVisible(OBox3 box)
    {
        if (box.IsEmpty || IsCompletly_InDrawArea(box)) return false;
        var c = _cam;
        double needed = 0;
        foreach (var p in box.Corners)
        {
            var v = p - c.C;
            double scale = c.Fov > 0 ? EyeDistanceOf(c) / Math.Max((p - EyeOf(c)).Dot(c.D), 1e-6) : 1;
            needed = Math.Max(needed, Math.Max(2 * Math.Abs(v.Dot(c.U)), 2 * Math.Abs(v.Dot(c.R)) / Aspect) * scale);
        }
        if (!(needed * 1.02 > c.H)) return false;
        c.H = needed * 1.02;
        SetCam(c);
        return true;
    }

    private IEnumerable<Vec3> ToScreen(OBox3 box) { var m = ScreenMatrix; return box.Corners.Select(m.Mult); }
    public bool IsCompletly_InDrawArea(OBox3 box) =>
        !box.IsEmpty && ToScreen(box).All(p => !p.isNaN_Or_Infinity && p.x >= 0 && p.y >= 0 && p.x <= PixelWidth && p.y <= PixelHeight);
    public bool IsVisible_InDrawArea(OBox3 box)
    {
        if (box.IsEmpty) return false;
        var pts = ToScreen(box).Where(p => !p.isNaN_Or_Infinity).ToList();
        if (pts.Count == 0) return false;
        return pts.Max(p => p.x) >= 0 && pts.Min(p => p.x) <= PixelWidth && pts.Max(p => p.y) >= 0 && pts.Min(p => p.y) <= PixelHeight;
    }

    // Pans by steps of 5 % of the visible size; stepsZ zooms in (positive) or out by 10 % per step.
    public void MoveView(float stepsX, float stepsY) => MoveView(stepsX, stepsY, 0);
    public void MoveView(float stepsX, float stepsY, float stepsZ)
    {
        var c = _cam;
        c.C += c.R * (stepsX * 0.05 * c.H * Aspect) + c.U * (stepsY * 0.05 * c.H);
        if (stepsZ != 0) c.H *= Math.Pow(1.1, -stepsZ);
        SetCam(c);
    }

    // Rotates by 5 degrees per step: stepsX about the up axis, stepsY about the right axis, stepsZ about the view direction,
    // around the pivot (or the rotation centre when the pivot is NaN).
    public void RotateView(float stepsX, float stepsY, float stepsZ, Vec3 NaN_Or_optional_pivot_point)
    {
        if (ViewRotationByUserDisabled) return;
        var pivot = NaN_Or_optional_pivot_point.isNaN_Or_Infinity ? GetRotationCenter() : NaN_Or_optional_pivot_point;
        var c = _cam;
        const double step = 5 * Math.PI / 180;
        var m = Matrix4.Rotation(c.U, stepsX * step, pivot) * Matrix4.Rotation(c.R, stepsY * step, pivot) * Matrix4.Rotation(c.D, stepsZ * step, pivot);
        var d = m.MultDirMatrix(c.D).GetNormalized();
        if (IsUsable(_limitRotationAxis) && d.CalculateInnerAngle(_limitRotationAxis) > _limitRotationAngle) return;
        c.R = m.MultDirMatrix(c.R).GetNormalized(); c.U = m.MultDirMatrix(c.U).GetNormalized(); c.D = d;
        c.C = m.Mult(c.C);
        SetCam(c);
    }

    // Limits RotateView to view directions within angle (radians) of viewDirection; a non-positive angle removes the limit.
    public bool SetLimitViewRotationToAxisAndAngle(Vec3 viewDirection, double angle)
    {
        if (!(angle > 0)) { _limitRotationAxis = Vec3.NaN; return true; }
        if (!IsUsable(viewDirection)) return false;
        _limitRotationAxis = viewDirection.GetNormalized();
        _limitRotationAngle = angle;
        return true;
    }

    public Vec3 GetRotationCenter()
    {
        if (!_rotationCenter.isNaN_Or_Infinity) return _rotationCenter;
        var box = SceneBox;
        return box.IsEmpty ? _cam.C : box.Center;
    }
    public void SetRotationCenter(Vec3 locationGlobal, bool setViewAsWell)
    {
        if (locationGlobal.isNaN_Or_Infinity) return;
        _rotationCenter = locationGlobal;
        if (setViewAsWell) ViewCenter = locationGlobal;
    }
    public void SetRotationCenter(ViewerObject obj, bool setViewAsWell)
    {
        if (obj == null) return;
        var box = obj.BoundingBoxO;
        SetRotationCenter(box.IsEmpty ? obj.Location : box.Center, setViewAsWell);
    }
    public void SetRotationCenter(ObjectPartInfo info, bool setViewAsWell)
    {
        if (info != null) SetRotationCenter(info.LocationGlobal, setViewAsWell);
    }
    public void SetRotationCenter(List<ViewerObject> objectListForcenter, bool onlyVisibleObjects, bool setViewAsWell)
    {
        var box = DetermineSceneBox(objectListForcenter ?? new List<ViewerObject>(), false, onlyVisibleObjects);
        if (!box.IsEmpty) SetRotationCenter(box.Center, setViewAsWell);
    }
    public void SetRotationCenterDefault(bool onlyVisibleObjects, bool setViewAsWell)
    {
        var box = DetermineSceneBox(null, false, onlyVisibleObjects);
        _rotationCenter = Vec3.NaN;
        if (setViewAsWell && !box.IsEmpty) ViewCenter = box.Center;
    }
    public void ViewRotationPivotSetToSceneCenter()
    {
        var box = SceneBox;
        _rotationCenter = box.IsEmpty ? Vec3.NaN : box.Center;
    }

    // Default view: looking along -Z with +Y up, zoomed to the whole scene.
    public void ResetView()
    {
        var c = DefaultCam;
        c.Fov = _cam.Fov;
        _rotationCenter = Vec3.NaN;
        SetCam(c);
        ZoomToFullScene();
    }
    public void SetKioskModeDefaultViewToCurrentView() => _kioskDefaultView = _cam;
    public void ActivateDefaultView()
    {
        if (_kioskDefaultView is Cam c) SetCam(c);
        else ResetView();
    }

    // ---------------------------------------------------------------- animation
    private int _animateDisabledCount;
    private Cam? _animateFrom;
    private Cam _animStart, _animTarget;
    private long _animStartMs, _animPausedAtMs;
    private int _animDuration;
    private bool _animRunning, _animPaused;
    private System.Windows.Forms.Timer _animTimer;

    public virtual int AnimateDefaultDuration => 400;
    public AnimateDisabledLock GetAnimateDisabledLock() => new(this);
    public bool AnimateFromIsActive => _animateFrom.HasValue;
    public bool AnimationOfViewIsGoingOn { get { StepAnimation(); return _animRunning; } }
    public int AnimationOfViewMillisecondsRemaining
    {
        get
        {
            StepAnimation();
            if (!_animRunning) return 0;
            long now = _animPaused ? _animPausedAtMs : s_clock.ElapsedMilliseconds;
            return (int)Math.Max(0, _animDuration - (now - _animStartMs));
        }
    }

    // Remembers the current view; the next AnimateTo animates from it to the view set in between.
    public void AnimateFrom()
    {
        StepAnimation();
        _animateFrom = _cam;
    }
    public void AnimateTo() => AnimateTo(AnimateDefaultDuration, true);
    public void AnimateTo(bool interruptCurrentAnimation) => AnimateTo(AnimateDefaultDuration, interruptCurrentAnimation);
    public void AnimateTo(int duration) => AnimateTo(duration, true);
    public void AnimateTo(int duration, bool interruptCurrentAnimation)
    {
        if (!(_animateFrom is Cam from)) return;
        _animateFrom = null;
        var target = _cam;
        if (_animRunning && !interruptCurrentAnimation) from = _cam = Interpolated();
        if (_animateDisabledCount > 0 || duration <= 0 || SameView(from, target))
        {
            _animTarget = target;
            FinishAnimation();
            return;
        }
        _animStart = from; _animTarget = target;
        _animStartMs = s_clock.ElapsedMilliseconds; _animDuration = duration;
        _animRunning = true; _animPaused = false;
        SetCam(from);
        if (IsHandleCreated && !InvokeRequired)
        {
            _animTimer ??= new System.Windows.Forms.Timer { Interval = 15 };
            _animTimer.Tick -= AnimTimerTick;
            _animTimer.Tick += AnimTimerTick;
            _animTimer.Start();
        }
    }
    private void AnimTimerTick(object sender, EventArgs e) => StepAnimation();

    private static bool SameView(in Cam a, in Cam b) =>
        a.C.isAlmostEqual(b.C) && a.R.isAlmostEqual(b.R) && a.U.isAlmostEqual(b.U) && a.D.isAlmostEqual(b.D) && Math.Abs(a.H - b.H) <= 1e-9 * Math.Max(1, a.H) && a.Fov == b.Fov;

    private Cam Interpolated()
    {
        double t = Math.Max(0, Math.Min(1, (double)((_animPaused ? _animPausedAtMs : s_clock.ElapsedMilliseconds) - _animStartMs) / Math.Max(1, _animDuration)));
        t = t * t * (3 - 2 * t);
        Cam a = _animStart, b = _animTarget, c = b;
        c.C = Vec3.Lerp(a.C, b.C, t);
        c.H = Math.Exp(Math.Log(a.H) + (Math.Log(b.H) - Math.Log(a.H)) * t);
        c.Fov = a.Fov + (b.Fov - a.Fov) * t;
        c.Dist = a.Dist + (b.Dist - a.Dist) * t;
        c.Depth = a.Depth + (b.Depth - a.Depth) * t;
        var d = Vec3.Lerp(a.D, b.D, t);
        var u = Vec3.Lerp(a.U, b.U, t);
        if (!IsUsable(d)) d = Vec3.Lerp(a.D, b.U, t);
        if (MakeFrame(ref c, d, u) && b.R.Dot(c.R) < 0) c.R = -c.R;
        return c;
    }

    private void StepAnimation()
    {
        if (!_animRunning || _animPaused) return;
        if (s_clock.ElapsedMilliseconds - _animStartMs >= _animDuration) FinishAnimation();
        else SetCam(Interpolated());
    }

    private void FinishAnimation()
    {
        bool wasRunning = _animRunning;
        _animRunning = _animPaused = false;
        _animTimer?.Stop();
        SetCam(_animTarget);
        if (wasRunning) InvokeOnViewerAnimateFinished(false);
    }

    public void AnimateStop()
    {
        if (!_animRunning) return;
        var c = Interpolated();
        _animRunning = _animPaused = false;
        _animTimer?.Stop();
        SetCam(c);
        InvokeOnViewerAnimateFinished(true);
    }
    public void AnimateFinishNow() { if (_animRunning) FinishAnimation(); }
    public bool AnimatePause()
    {
        if (!_animRunning || _animPaused) return false;
        _animPaused = true; _animPausedAtMs = s_clock.ElapsedMilliseconds;
        return true;
    }
    public bool AnimateContinue()
    {
        if (!_animRunning || !_animPaused) return false;
        _animStartMs += s_clock.ElapsedMilliseconds - _animPausedAtMs;
        _animPaused = false;
        return true;
    }

    // The scene moved: the start, target and pending AnimateFrom views are premultiplied like the current one; returns how many were changed.
    public int AnimationOfViewGoingOnPremultiplyViewMatrixToAll(Matrix4 viewMatToPremultiply)
    {
        int n = 0;
        bool Apply(ref Cam c) => CamFromViewMatrix(ref c, viewMatToPremultiply * ViewMatrixOf(c));
        if (_animRunning)
        {
            if (Apply(ref _animStart)) n++;
            if (Apply(ref _animTarget)) n++;
        }
        if (_animateFrom is Cam f && Apply(ref f)) { _animateFrom = f; n++; }
        return n;
    }

    // ---------------------------------------------------------------- drawing, frames, screenshots
    private ulong _lastDrawMs, _prevDrawMs;
    private bool _isDrawing, _isDrawingOverlay;

    public bool IsInitialized { get; private set; }
    public RetVal RendererInitializationState { get; private set; } = RetVal.NOT_INITIALIZED;
    public static string GraphicsCardInfoOfLastRenderer { get; private set; }
    public bool? HasShaderSupport => IsInitialized ? false : null;
    public ulong GetCurrentTimePointInMs() => (ulong)s_clock.ElapsedMilliseconds;
    public ulong GetLastDrawTimeInMs() => _lastDrawMs;
    public ulong GetLastDrawForTheFrameBeforeTheLastFrameTimeInMs() => _prevDrawMs;
    public double DeltaTime => _lastDrawMs > _prevDrawMs && _prevDrawMs > 0 ? (_lastDrawMs - _prevDrawMs) / 1000.0 : 0;
    public double Fps => DeltaTime > 0 ? 1 / DeltaTime : 0;
    public bool ViewerIsDrawingRightNow => _isDrawing;
    public bool ViewerIsDrawingOverlayControlsRightNow => _isDrawingOverlay;
    public bool ViewerIsDrawingOverlayControls => Controls.Count > 0;
    public bool AlwaysRedrawForBenchmarks { get; set; }
    public bool AlwaysRedraw => AlwaysRedrawForBenchmarks || KioskModeAnimationRunning != 0 || _animRunning;
    public bool IdleMode { get; set; }
    public int RefreshTimeInMillisecondsIdleModeOn { get; set; } = 1000;
    public int RefreshTimeInMillisecondsIdleModeOff { get; set; } = 16;
    public void IdleModeSet(bool onOff, bool callEnforceDrawNowWhenIdleIsTurnedOff)
    {
        bool was = IdleMode;
        IdleMode = onOff;
        if (was && !onOff && callEnforceDrawNowWhenIdleIsTurnedOff) EnforceDrawNow();
    }

    public RetVal Initialize(IntPtr hwnd)
    {
        if (hwnd != IntPtr.Zero && s_mainWindowHandle == IntPtr.Zero) s_mainWindowHandle = hwnd;
        return Initialize();
    }
    public RetVal Initialize()
    {
        if (IsInitialized) return RetVal.OK;
        InitializeStart();
        IsInitialized = true;
        RendererInitializationState = RetVal.OK;
        GraphicsCardInfoOfLastRenderer = "GDI+ background only (no 3D renderer)";
        InitializeDone(true);
        return RetVal.OK;
    }
    public virtual void InitializeStart() { }
    public virtual void InitializeDone(bool success) { if (success) RequestRedraw(); }
    public virtual RetVal Uninitialize()
    {
        if (!IsInitialized) return RetVal.NOT_INITIALIZED;
        AnimateStop();
        _animTimer?.Dispose();
        _animTimer = null;
        DestroyOverlayImage();
        DestroyUnderlayImage();
        IsInitialized = false;
        RendererInitializationState = RetVal.NOT_INITIALIZED;
        return RetVal.OK;
    }

    public void SetMainWindowHandle(IntPtr handle) => s_mainWindowHandle = handle;

    private unsafe DentalBase.Viewer* _nativeViewer;
    public int ViewerIdentifierBySetViewerNativeCallNumber { get; private set; }
    public unsafe void setViewerNative(DentalBase.Viewer* pViewer, bool deleteOldViewer)
    {
        _nativeViewer = pViewer;
        ViewerIdentifierBySetViewerNativeCallNumber++;
    }

    public RetVal EnforceDrawNow() => EnforceDrawNow(false, true, false);
    public RetVal EnforceDrawNow(bool enforceDrawNowDirectlyEvenWhenThisThreadIsNotTheGUIThread) => EnforceDrawNow(enforceDrawNowDirectlyEvenWhenThisThreadIsNotTheGUIThread, true, false);
    public RetVal EnforceDrawNow(bool enforceDrawNowDirectlyEvenWhenThisThreadIsNotTheGUIThread, bool allowBeginInvokeToMainThread, bool forceDrawEvenIfWindowIsNotVisible)
    {
        if (IsDisposed) return RetVal.NotPerformed;
        if (!IsInitialized) return RetVal.NOT_INITIALIZED;
        if (IsHandleCreated && InvokeRequired && !enforceDrawNowDirectlyEvenWhenThisThreadIsNotTheGUIThread)
        {
            if (!allowBeginInvokeToMainThread) return RetVal.NotPerformed;
            BeginInvoke(new Action(() => do_native_draw(false, forceDrawEvenIfWindowIsNotVisible)));
            return RetVal.OK;
        }
        return do_native_draw(false, forceDrawEvenIfWindowIsNotVisible);
    }
    public virtual void EnforceDrawSoon() => RequestRedraw();
    public void EnforceDrawLater() => RequestRedraw();

    // Schedules a repaint; internal changes use this rather than the virtual EnforceDrawSoon, which a derived class may
    // override with code that needs its own constructor to have run.
    private void RequestRedraw()
    {
        if (IsDisposed || Disposing || !IsHandleCreated) return;
        if (InvokeRequired) BeginInvoke(new Action(Invalidate)); else Invalidate();
    }

    // The viewer initializes itself once it has a window.
    protected override void OnHandleCreated(EventArgs e)
    {
        base.OnHandleCreated(e);
        if (!IsInitialized) Initialize(Handle);
    }
    protected override void OnHandleDestroyed(EventArgs e)
    {
        if (IsInitialized && !RecreatingHandle) Uninitialize();
        base.OnHandleDestroyed(e);
    }

    // One frame: paints synchronously on the GUI thread, or only counts the frame on other threads.
    public RetVal do_native_draw(bool calledFromGUITimer, bool forceDrawEvenIfWindowIsNotVisible)
    {
        if (IsDisposed) return RetVal.NotPerformed;
        if (!IsInitialized) return RetVal.NOT_INITIALIZED;
        if (!forceDrawEvenIfWindowIsNotVisible && !ViewerCheckWindowVisibility()) return RetVal.NotPerformed;
        if (IsHandleCreated && !InvokeRequired) Refresh();
        else
        {
            StepAnimation();
            _isDrawing = true;
            try
            {
                if (InvokeOnNativeViewerStartsDrawing(true, true))
                {
                    CountFrame();
                    InvokeOnNativeViewerFinishedDrawing();
                }
            }
            finally { _isDrawing = false; }
        }
        if (ViewerSharingChildrenAutoEnforceDrawMode != 0) ViewerSharingChildrenEnforceDraw(ViewerSharingChildrenAutoEnforceDrawMode);
        return RetVal.OK;
    }

    private void CountFrame()
    {
        _prevDrawMs = _lastDrawMs;
        _lastDrawMs = Math.Max(1, GetCurrentTimePointInMs());
    }

    public bool ViewerCheckWindowVisibility()
    {
        if (IsDisposed || !IsHandleCreated || !Visible) return false;
        for (Control c = this; c != null; c = c.Parent) if (!c.Visible) return false;
        var form = FindForm();
        return form == null || form.WindowState != FormWindowState.Minimized;
    }

    public virtual void intern_MyIViewerCallbacks_OnDrawHudBefore() { }
    public virtual void intern_MyIViewerCallbacks_OnDrawHudAfter() { }

    protected override void OnPaint(PaintEventArgs e)
    {
        StepAnimation();
        _isDrawing = true;
        try
        {
            var g = e.Graphics;
            PaintViewerBackground(g, ClientRectangle);
            DrawImageAt(g, _underlay, UnderlayImagePosition);
            DrawSphereAnimations(g);
            _isDrawingOverlay = true;
            intern_MyIViewerCallbacks_OnDrawHudBefore();
            DrawImageAt(g, _overlay, OverlayImagePosition);
            intern_MyIViewerCallbacks_OnDrawHudAfter();
            _isDrawingOverlay = false;
            CountFrame();
            base.OnPaint(e);
        }
        finally { _isDrawing = _isDrawingOverlay = false; }
        if (_animRunning || _sphereAnimations.Count > 0) RequestRedraw();
    }

    // Negative coordinates count from the right or bottom edge.
    private void DrawImageAt(Graphics g, Bitmap bmp, PointF pos)
    {
        if (bmp == null) return;
        float x = pos.X < 0 ? ClientSize.Width + pos.X : pos.X, y = pos.Y < 0 ? ClientSize.Height + pos.Y : pos.Y;
        g.DrawImage(bmp, x, y, bmp.Width, bmp.Height);
    }

    private readonly List<(Vec3 Position, Color Color, long StartMs, int Duration, double StartRadius, double FinalScale)> _sphereAnimations = new();

    // A sphere at position that grows from startRadius to startRadius * finalScale and fades out over duration ms (drawn as a projected circle).
    public void SphereAnimation(Vec3 position, Color color, double renderDepthOffset, int duration, double startRadius, double finalScale)
    {
        if (position.isNaN_Or_Infinity || duration <= 0 || !(startRadius > 0)) return;
        _sphereAnimations.Add((position, color, s_clock.ElapsedMilliseconds, duration, startRadius, finalScale));
        RequestRedraw();
    }

    private void DrawSphereAnimations(Graphics g)
    {
        long now = s_clock.ElapsedMilliseconds;
        _sphereAnimations.RemoveAll(a => now - a.StartMs >= a.Duration);
        var m = ScreenMatrix;
        foreach (var a in _sphereAnimations)
        {
            double t = (double)(now - a.StartMs) / a.Duration;
            var p = m.Mult(a.Position);
            if (p.isNaN_Or_Infinity) continue;
            float r = (float)(a.StartRadius * (1 + (a.FinalScale - 1) * t) * GetZoomFactor(a.Position));
            using var brush = new SolidBrush(Color.FromArgb((int)(a.Color.A * (1 - t)), a.Color));
            g.FillEllipse(brush, (float)p.x - r, (float)p.y - r, 2 * r, 2 * r);
        }
    }

    public BackgroundGradient BackgroundGradient { get; set; }

    // BackColor, or the background gradient when one is set and allowed.
    private void PaintViewerBackground(Graphics g, Rectangle area)
    {
        g.Clear(BackColor);
        if (BackgroundGradientAllowed) BackgroundGradient?.Fill(g, area);
    }

    private Bitmap BackgroundBitmap(int width, int height, bool transparent)
    {
        var bmp = new Bitmap(Math.Max(1, width), Math.Max(1, height), PixelFormat.Format32bppArgb);
        using var g = Graphics.FromImage(bmp);
        if (transparent) g.Clear(Color.Transparent); else PaintViewerBackground(g, new Rectangle(0, 0, bmp.Width, bmp.Height));
        return bmp;
    }

    public Image Screenshot(Rectangle rectangle)
    {
        var size = rectangle.Width > 0 && rectangle.Height > 0 ? rectangle.Size : ClientSize;
        return BackgroundBitmap(size.Width, size.Height, false);
    }

    // The view at nStepsX x nStepsY times the control size (rendered tile by tile by the real viewer) on backColor;
    // a transparent backColor keeps the alpha channel.
    public Image ScreenshotHuge(int nStepsX, int nStepsY, Color backColor)
    {
        var size = ClientSize;
        var bmp = new Bitmap(Math.Max(1, size.Width) * Math.Max(1, nStepsX), Math.Max(1, size.Height) * Math.Max(1, nStepsY), PixelFormat.Format32bppArgb);
        using var g = Graphics.FromImage(bmp);
        g.Clear(backColor);
        return bmp;
    }

    public Image DrawToImage(Vec3 bottomLeft, Vec3 right, Vec3 up, int horizontalResolution) => DrawToImage(bottomLeft, right, up, horizontalResolution, true, 0, false);
    public Image DrawToImage(Vec3 bottomLeft, Vec3 right, Vec3 up, int horizontalResolution, bool restoreProjectionSettingsAndMatrices) => DrawToImage(bottomLeft, right, up, horizontalResolution, restoreProjectionSettingsAndMatrices, 0, false);
    public Image DrawToImage(Vec3 bottomLeft, Vec3 right, Vec3 up, int horizontalResolution, bool restoreProjectionSettingsAndMatrices, int maximumVerticalResolution) => DrawToImage(bottomLeft, right, up, horizontalResolution, restoreProjectionSettingsAndMatrices, maximumVerticalResolution, false);
    // An image of the area bottomLeft + [0..1] * right + [0..1] * up; its height follows the aspect of up and right.
    public Image DrawToImage(Vec3 bottomLeft, Vec3 right, Vec3 up, int horizontalResolution, bool restoreProjectionSettingsAndMatrices, int maximumVerticalResolution, bool saveAlphaChannel)
    {
        if (horizontalResolution <= 0 || !IsUsable(right) || !IsUsable(up)) return null;
        double w = horizontalResolution, h = w * up.Length / right.Length;
        if (maximumVerticalResolution > 0 && h > maximumVerticalResolution) { w *= maximumVerticalResolution / h; h = maximumVerticalResolution; }
        return BackgroundBitmap((int)Math.Round(w), (int)Math.Round(h), saveAlphaChannel);
    }

    public byte[] CreateU3D(Dictionary<ViewerObject, List<string>> treePathes) => null;

    public ViewerObject CreateMeshFromWholeScene(bool visibleOnly)
    {
        var parts = SceneObjects().Where(vo => vo != null && vo.TriangleCount > 0 && (!visibleOnly || vo.Visible)).ToList();
        if (parts.Count == 0) return null;
        var merged = new ViewerObject(this);
        merged.SetMeshByMerging(parts, true);
        return merged;
    }

    // ---------------------------------------------------------------- overlay / underlay images and overlay controls
    private Bitmap _overlay, _underlay;
    public PointF OverlayImagePosition { get; set; }
    public PointF UnderlayImagePosition { get; set; }

    public Bitmap GetOverlayImage(bool create_if_does_not_exist) => _overlay ??= create_if_does_not_exist ? BackgroundBitmap(ClientSize.Width, ClientSize.Height, true) : null;
    public Bitmap GetUnderlayImage(bool create_if_does_not_exist) => _underlay ??= create_if_does_not_exist ? BackgroundBitmap(ClientSize.Width, ClientSize.Height, true) : null;
    public void DestroyOverlayImage() { _overlay?.Dispose(); _overlay = null; RequestRedraw(); }
    public void DestroyUnderlayImage() { _underlay?.Dispose(); _underlay = null; RequestRedraw(); }
    public void SetOverlayOrUnderlayImage(bool isOverlayNotUnderlay, Bitmap image) => SetOverlayOrUnderlayImage(isOverlayNotUnderlay, image, 0, 0, true);
    // Replaces the image (null removes it) and places it at targetX/targetY; deleteOldBmp disposes the replaced bitmap.
    public void SetOverlayOrUnderlayImage(bool isOverlayNotUnderlay, Bitmap image, int targetX, int targetY, bool deleteOldBmp)
    {
        var old = isOverlayNotUnderlay ? _overlay : _underlay;
        if (isOverlayNotUnderlay) { _overlay = image; OverlayImagePosition = new PointF(targetX, targetY); }
        else { _underlay = image; UnderlayImagePosition = new PointF(targetX, targetY); }
        if (deleteOldBmp && old != null && !ReferenceEquals(old, image)) old.Dispose();
        RequestRedraw();
    }

    public Control GetOverlayControlAtPoint(Point pointInViewerCoordinates, bool findOverlayControlsChildAtPoint)
    {
        var ctrl = GetChildAtPoint(pointInViewerCoordinates, GetChildAtPointSkip.Invisible);
        while (findOverlayControlsChildAtPoint && ctrl != null)
        {
            var child = ctrl.GetChildAtPoint(ctrl.PointToClient(PointToScreen(pointInViewerCoordinates)), GetChildAtPointSkip.Invisible);
            if (child == null) break;
            ctrl = child;
        }
        return ctrl;
    }
    public RetVal UpdateOverlayRenderControlOnlyIfItWasAdded(Control ctrl)
    {
        if (ctrl == null || !Controls.Contains(ctrl)) return RetVal.NotPerformed;
        ctrl.Invalidate(true);
        RequestRedraw();
        return RetVal.OK;
    }

    private DentalConfig.Vec4 _renderingOffsetRect, _renderingOffsetLocalRect;
    public void SetRenderingOffset(DentalConfig.Vec4 rect, DentalConfig.Vec4 localRect)
    {
        _renderingOffsetRect = rect;
        _renderingOffsetLocalRect = localRect;
        RequestRedraw();
    }

    // ---------------------------------------------------------------- view clip planes
    private List<KeyValuePair<int, CPlane>> _viewClipPlanes = new();
    private readonly HashSet<int> _disabledViewClipPlanes = new();
    public List<KeyValuePair<int, CPlane>> ViewClipPlanesWithID { get => _viewClipPlanes; set { _viewClipPlanes = value ?? new(); RequestRedraw(); } }
    public IEnumerable<int> ViewClipPlaneIDs => _viewClipPlanes.Select(kv => kv.Key).ToList();
    public void ClearViewClipPlanes() { _viewClipPlanes.Clear(); _disabledViewClipPlanes.Clear(); RequestRedraw(); }
    public void set_ViewClipPlanesEnabled(int id, bool enabled)
    {
        if (enabled) _disabledViewClipPlanes.Remove(id); else _disabledViewClipPlanes.Add(id);
        RequestRedraw();
    }

    // ---------------------------------------------------------------- lights and renderer settings
    private const int LightSlots = 8;
    private readonly Dictionary<int, DentalConfig.Light> _lights = new();
    private readonly Dictionary<int, DentalConfig.ViewerLightFlags> _lightFlags = new();
    private readonly HashSet<int> _lightsOff = new();
    private DentalConfig.ViewerRendererSettings _rendererSettings;
    private bool _rendererSettingsSet;

    public int MaxLightCount => LightSlots;
    public DentalConfig.Light GetLight(int lightId)
    {
        if (!_lights.TryGetValue(lightId, out var l)) _lights[lightId] = l = Activator.CreateInstance<DentalConfig.Light>();
        return l;
    }
    public DentalConfig.ViewerLightFlags GetLightFlags(int lightId)
    {
        if (!_lightFlags.TryGetValue(lightId, out var f)) _lightFlags[lightId] = f = Activator.CreateInstance<DentalConfig.ViewerLightFlags>();
        return f;
    }
    public void SetLight(int lightId, DentalConfig.Light light, DentalConfig.ViewerLightFlags flags)
    {
        if (lightId < 0 || lightId >= LightSlots) return;
        _lights[lightId] = light;
        _lightFlags[lightId] = flags;
        _lightsOff.Remove(lightId);
        RequestRedraw();
    }
    public void SetLight(int lightId, bool onOff)
    {
        if (lightId < 0 || lightId >= LightSlots) return;
        if (onOff) _lightsOff.Remove(lightId); else _lightsOff.Add(lightId);
        RequestRedraw();
    }
    public DentalConfig.ViewerRendererSettings ViewerRendererSettingsForThisViewer
    {
        get
        {
            if (!_rendererSettingsSet) { _rendererSettings = Activator.CreateInstance<DentalConfig.ViewerRendererSettings>(); _rendererSettingsSet = true; }
            return _rendererSettings;
        }
        set { _rendererSettings = value; _rendererSettingsSet = true; }
    }
    public int AntiAliasingSampleCount => 1;
    public int TransparencyMode { get; set; }
    public bool RangeImageGPURendererSupported { get; set; }
    public bool RendererSortsMeshTrianglesForTransparency { get; set; } = true;
    public bool DicomSupported => false;
    // Drawing through Direct3D interop (WPF hosting) needs the native renderer; this stand-in draws with GDI+ only.
    public bool IsUsingD3DInterop => false;
    public bool LightingEnabled { get; set; } = true;
    public bool VSync { get; set; } = true;
    public bool MathUseLAPACK { get; set; }
    private bool _performanceTestAlternativeRenderMode;
    public void PerformanceTest_ToggleRenderMode() { _performanceTestAlternativeRenderMode = !_performanceTestAlternativeRenderMode; RequestRedraw(); }

    public bool UseAmbientOcclusion { get; set; }
    public bool AmbientOcclusionUseCS { get; set; }
    public bool AmbientOcclusionMultiBounceApprox { get; set; }
    public int AmbientOcclusionDownsamplingFactor { get; set; } = 1;
    public int AmbientOcclusionKernelsize { get; set; } = 16;
    public float AmbientOcclusionDistance { get; set; } = 1f;
    public float AmbientOcclusionIntensityVariance { get; set; } = 0.1f;
    public float AmbientOcclusionSpatialVariance { get; set; } = 2f;
    public float AmbientOcclusionPower { get; set; } = 1f;
    public float AmbientOcclusionOutputMinClamp { get; set; }
    public float AmbientOcclusionOutputMaxClamp { get; set; } = 1f;

    // ---------------------------------------------------------------- display settings
    public bool ShowAxes { get; set; }
    public bool ShowAxesInOverlay { get; set; }
    public bool ShowAxesFullSceneBoxCalcutionIgnore { get; set; }
    public bool ShowBoundingBoxes { get; set; }
    public bool ShowFPS { get; set; }
    public bool ShowHud { get; set; } = true;
    public bool ShowViewRotation { get; set; }
    public int ShowViewAxisRotationArea { get; set; } = ViewAxisRotationArea_Never;
    public double ViewAxisRotationAreaSize { get; set; } = 0.1;
    public bool ViewRotationByUserDisabled { get; set; }
    public bool DrawScale { get; set; }
    public ScaleSettings ScaleSettings { get; set; } = new ScaleSettings();
    public Vec3 Grid3D { get; set; } = Vec3.Zero;
    public bool BackgroundGradientAllowed { get; set; }
    public Color WireframeColor { get; set; } = Color.Black;
    public double TextOutlineDeviation { get; set; } = 1;
    public double SuggestedControlPointSizeFactor { get; set; } = 1;
    public bool VisualizeRotationCenterDuringRotation { get; set; }
    public double RotationCenterVisualizationRadius { get; set; } = 1;
    public Color RotationCenterVisualizationColor { get; set; } = Color.LimeGreen;
    public bool VisualizeDisableAllHighlightEffects { get; set; }
    public Viewer.CutViewOverlayWindowProperties CutViewOverlayWindow { get; set; }
    public bool LimitUserZoom { get; set; }
    public float MaximumUserZoomHeight { get; set; } = float.MaxValue;
    public float MinimumUserZoomHeight { get; set; }
    public float MaximumUserZoomWidth { get; set; } = float.MaxValue;
    public float MinimumUserZoomWidth { get; set; }
    public bool ViewerHibernation { get; set; }
    public bool ViewerTestModus { get; set; }
    public Vec3 __Vec3_For_Any_DebuggingTests_WhoKnows_What_It_Does { get; set; }
    public string Description => $"{GetType().Name} {ClientSize.Width}x{ClientSize.Height} ({(_cam.Fov > 0 ? "perspective" : "orthographic")}, no 3D renderer)";

    public int KioskMode { get; set; }
    public int KioskModeAnimationRunning { get; set; }
    public ulong KioskModeAnimationStartMS { get; set; }
    public double KioskModeRotationAngleSpeed { get; set; } = 10;

    public double WindowsDPIScalingFactor { get { GetDPISettings(out double x, out _); return x / 96.0; } }
    public void GetDPISettings(out double dpiX, out double dpiY) => SolverenSystemHelper.GetDPISettingsForWindow(out dpiX, out dpiY);

    // ---------------------------------------------------------------- file dialogs
    public string FileDialog_LoadMesh_Filter => "Meshes (*.stl;*.ply;*.obj;*.off)|*.stl;*.ply;*.obj;*.off" + (FileDialog_ShowOnlyStandardMeshes ? "" : "|STL (*.stl)|*.stl|PLY (*.ply)|*.ply|OBJ (*.obj)|*.obj|OFF (*.off)|*.off") + "|All files (*.*)|*.*";
    public string FileDialog_SaveMesh_Filter => "STL (*.stl)|*.stl|PLY (*.ply)|*.ply|OBJ (*.obj)|*.obj|OFF (*.off)|*.off";
    public string FileDialog_Save2dImage_Filter => "PNG (*.png)|*.png|JPEG (*.jpg)|*.jpg;*.jpeg|Bitmap (*.bmp)|*.bmp";
    public string FileDialog_SavePointCloud_Extensions => "*.ply;*.xyz";
    public bool FileDialog_ShowOnlyStandardMeshes { get; set; } = true;

    // File names chosen by the user (multi-select), or null when cancelled.
    public string[] GetMeshFilenamesFromDialog(string title, bool includeDocumentationFiles, bool defaultSelectionShowsTriangulatedFiles, string projectDir)
    {
        if (IsHandleCreated && InvokeRequired)
            return (string[])Invoke(new Func<string[]>(() => GetMeshFilenamesFromDialog(title, includeDocumentationFiles, defaultSelectionShowsTriangulatedFiles, projectDir)));
        string filter = FileDialog_LoadMesh_Filter + (includeDocumentationFiles ? "|Documents (*.pdf;*.png;*.jpg)|*.pdf;*.png;*.jpg" : "");
        // The first entry lists the mesh files; otherwise the last one (all files or documents) is preselected.
        using var dlg = new OpenFileDialog { Title = title ?? "", Multiselect = true, Filter = filter, FilterIndex = defaultSelectionShowsTriangulatedFiles ? 1 : filter.Split('|').Length / 2 };
        if (!string.IsNullOrEmpty(projectDir) && Directory.Exists(projectDir)) dlg.InitialDirectory = projectDir;
        return dlg.ShowDialog(FindForm()) == DialogResult.OK ? dlg.FileNames : null;
    }

    public virtual RetVal SaveToFileWithGUIDialog(ViewerObject obj, bool showErrorMessageBoxes)
    {
        if (CustomerDisableOutputWriting) return RetVal.CUSTOMER_DISABLES_SAVING;
        if (obj == null) return RetVal.INVALID_PARAMS;
        using var dlg = new SaveFileDialog { Filter = FileDialog_SaveMesh_Filter, FileName = obj.NameShort ?? "" };
        if (dlg.ShowDialog(FindForm()) != DialogResult.OK) return RetVal.CANCELLED;
        var rv = obj.SaveToFile(MeshFileFormat.Auto_Detect_By_Extension, dlg.FileName);
        if (rv != RetVal.OK && showErrorMessageBoxes) MessageBox.Show(this, $"{dlg.FileName}: {rv}", Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
        return rv;
    }

    // ---------------------------------------------------------------- scene and serialization
    private bool _isSerializingRightNow;
    public bool IsSerializingRightNow => _isSerializingRightNow;

    // Removes every viewer object from this viewer.
    public void ClearScene()
    {
        AnimateStop();
        foreach (var vo in SceneObjects().ToList()) vo.IsAddedToViewer = false;
        _rotationCenter = Vec3.NaN;
        RequestRedraw();
    }

    // Writes the view (camera) into info; ViewerDeserializeCreateAndSetDataNow reads it back with the input settings of GetObjectData.
    private void SerializeViewState(SerializationInfo info)
    {
        _isSerializingRightNow = true;
        try
        {
            info.AddValue("Viewer.ViewMatrix", ViewMatrix);
            info.AddValue("Viewer.ViewHeight", _cam.H);
            info.AddValue("Viewer.EyeDistance", _cam.Dist);
            info.AddValue("Viewer.ViewDepth", _cam.Depth);
            info.AddValue("Viewer.PerspectiveViewFOV", _cam.Fov);
            info.AddValue("Viewer.BackColor", BackColor.ToArgb());
        }
        finally { _isSerializingRightNow = false; }
    }

    public void ViewerDeserializeCreateAndSetDataNow(SerializationInfo info, StreamingContext context)
    {
        if (info == null) return;
        var c = _cam;
        foreach (SerializationEntry e in info)
        {
            switch (e.Name)
            {
                case "Viewer.ViewHeight" when e.Value is double h && h > 0: c.H = h; break;
                case "Viewer.PerspectiveViewFOV" when e.Value is double f: c.Fov = f; break;
                case "Viewer.EyeDistance" when e.Value is double d && d > 0: c.Dist = d; break;
                case "Viewer.ViewDepth" when e.Value is double d && d > 0: c.Depth = d; break;
                case "Viewer.BackColor" when e.Value is int argb: BackColor = Color.FromArgb(argb); break;
                case "Viewer.MouseViewMove" when e.Value is int b: MouseViewMove = (ViewerMouseButtons)b; break;
                case "Viewer.MouseViewRotate" when e.Value is int b: MouseViewRotate = (ViewerMouseButtons)b; break;
                case "Viewer.MouseWheelZoom" when e.Value is int z: MouseWheelZoom = z; break;
                case "Viewer.MouseViewZoom" when e.Value is int z: MouseViewZoom = z; break;
                case "Viewer.KeyboardViewMove" when e.Value is int k: KeyboardViewMove = k; break;
                case "Viewer.KeyboardViewMoveSpeedFactor" when e.Value is float f: KeyboardViewMoveSpeedFactor = f; break;
                case "Viewer.KeyboardViewRotateSpeedFactor" when e.Value is float f: KeyboardViewRotateSpeedFactor = f; break;
                case "Viewer.FreeformButtons" when e.Value is int b: FreeformButtons = (ViewerMouseButtons)b; break;
                case "Viewer.IlluminatePickableState" when e.Value is bool b: IlluminatePickableState = b; break;
                case "Viewer.VisualizeSelectedDisabled" when e.Value is bool b: VisualizeSelectedDisabled = b; break;
            }
        }
        foreach (SerializationEntry e in info)
            if (e.Name == "Viewer.ViewMatrix" && e.Value is Matrix4 m) CamFromViewMatrix(ref c, m);
        SetCam(c);
    }

    // Reads a serialized viewer or view definition (binary formatter) and takes over its view.
    public RetVal LoadSerializedData(string fileName)
    {
        if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName)) return RetVal.COULDNT_LOAD_FILE;
        object data;
        try
        {
            using var fs = File.OpenRead(fileName);
#pragma warning disable SYSLIB0011
            data = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Deserialize(fs);
#pragma warning restore SYSLIB0011
        }
        catch (Exception ex) when (ex is SerializationException || ex is IOException) { return RetVal.COULDNT_LOAD_FILE; }
        switch (data)
        {
            case Viewer v: ViewMatrix = v.ViewMatrix; ViewHeight = v.ViewHeight; PerspectiveViewFOV = v.PerspectiveViewFOV; v.Dispose(); return RetVal.OK;
            case ViewDefinition d: ViewMatrix = d.ViewMatrix; if (d.ViewHeight > 0) ViewHeight = d.ViewHeight; ViewCenter = d.ViewCenter; return RetVal.OK;
            default: return RetVal.INVALID_PARAMS;
        }
    }

    // ---------------------------------------------------------------- sharing (child viewers that draw with this one)
    private Viewer _sharingParent;
    private readonly List<Viewer> _sharingChildren = new();
    public List<Viewer> ViewerSharingChildren => _sharingChildren;
    public Viewer ViewerSharingParent
    {
        get => _sharingParent;
        set
        {
            if (ReferenceEquals(_sharingParent, value) || ReferenceEquals(value, this)) return;
            _sharingParent?._sharingChildren.Remove(this);
            _sharingParent = value;
            if (value != null && !value._sharingChildren.Contains(this)) value._sharingChildren.Add(this);
        }
    }
    public static Viewer GetViewerSharingRoot(Viewer viewer)
    {
        var seen = new HashSet<Viewer>();
        while (viewer?.ViewerSharingParent != null && seen.Add(viewer)) viewer = viewer.ViewerSharingParent;
        return viewer;
    }
    // 0 = off, 1 = draw now, 2 = draw soon, 3 = draw later.
    public int ViewerSharingChildrenAutoEnforceDrawMode { get; set; }
    public int ViewerSharingChildrenEnforceDraw(int mode)
    {
        int n = 0;
        foreach (var child in _sharingChildren.ToList())
        {
            if (child == null || child.IsDisposed) continue;
            switch (mode)
            {
                case 1: child.EnforceDrawNow(); break;
                case 2: child.EnforceDrawSoon(); break;
                case 3: child.EnforceDrawLater(); break;
                default: continue;
            }
            n++;
        }
        return n;
    }
    public int ViewerSharingChildrenEnforceDrawNow() => ViewerSharingChildrenEnforceDraw(1);
    public int ViewerSharingChildrenEnforceDrawSoon() => ViewerSharingChildrenEnforceDraw(2);
    public int ViewerSharingChildrenEnforceDrawLater() => ViewerSharingChildrenEnforceDraw(3);

    // ---------------------------------------------------------------- process-wide settings
    public static string CommandLine => Environment.CommandLine;
    // A customer build: 0 (the maker's internal build, which enables developer checks) is never reported.
    public static int CustomerID => 1;
    public static string Customer => string.Empty;
    public static bool CustomerDisableOutputWriting { get; set; }
    public static bool CustomerDisableOutputWritingScenes { get; set; }
    public static bool CustomerOutputEncrypted { get; set; }
    // The encrypted LCSDFA output format needs the native writer, which this stand-in does not have.
    public static bool LCSDFASupported => false;

    public static void GarbageCollector()
    {
        GC.Collect();
        GC.WaitForPendingFinalizers();
        GC.Collect();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            _animTimer?.Dispose();
            _animTimer = null;
            _overlay?.Dispose(); _overlay = null;
            _underlay?.Dispose(); _underlay = null;
            ViewerSharingParent = null;
            foreach (var child in _sharingChildren.ToList()) child.ViewerSharingParent = null;
        }
        base.Dispose(disposing);
    }

    // ---------------------------------------------------------------- helpers the scene uses by their short names
    public static class IconProvider
    {
        // A GDI+ copy of a WPF image (PNG round trip); null for null or unsupported images.
        public static Bitmap BitmapWPFToBitmap(System.Windows.Media.ImageSource image)
        {
            var source = image as System.Windows.Media.Imaging.BitmapSource;
            if (source == null && image is System.Windows.Media.DrawingImage di)
            {
                var visual = new System.Windows.Media.DrawingVisual();
                using (var dc = visual.RenderOpen()) dc.DrawImage(di, new System.Windows.Rect(0, 0, di.Width, di.Height));
                var rtb = new System.Windows.Media.Imaging.RenderTargetBitmap(Math.Max(1, (int)Math.Ceiling(di.Width)), Math.Max(1, (int)Math.Ceiling(di.Height)), 96, 96, System.Windows.Media.PixelFormats.Pbgra32);
                rtb.Render(visual);
                source = rtb;
            }
            if (source == null) return null;
            var encoder = new System.Windows.Media.Imaging.PngBitmapEncoder();
            encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(source));
            using var ms = new MemoryStream();
            encoder.Save(ms);
            ms.Position = 0;
            using var tmp = new Bitmap(ms);
            return new Bitmap(tmp);
        }
    }

    public static class SolverenSystemHelper
    {
        // Screen DPI (96 when it cannot be queried, e.g. without a display).
        public static void GetDPISettingsForWindow(out double dpiX, out double dpiY)
        {
            if (s_dpiX <= 0)
            {
                try { using var g = Graphics.FromHwnd(IntPtr.Zero); s_dpiX = g.DpiX; s_dpiY = g.DpiY; }
                catch (Exception) { s_dpiX = s_dpiY = 96; }
                if (!(s_dpiX > 0) || !(s_dpiY > 0)) s_dpiX = s_dpiY = 96;
            }
            dpiX = s_dpiX; dpiY = s_dpiY;
        }
    }

    public static class MultiMessageBoxMoveable
    {
        // Shows the translated text with one button per translated key; returns the index of the pressed button, -1 when closed.
        public static int Show(string textKey, string[] buttonKeys)
        {
            buttonKeys ??= new[] { "OK" };
            int result = -1;
            using var form = new Form { Text = Application.ProductName, FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterParent, MinimizeBox = false, MaximizeBox = false, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, Padding = new Padding(12) };
            var panel = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, Dock = DockStyle.Fill };
            panel.Controls.Add(new Label { Text = Translate(textKey), AutoSize = true, MaximumSize = new Size(480, 0), Margin = new Padding(0, 0, 0, 12) });
            var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.LeftToRight, AutoSize = true };
            for (int i = 0; i < buttonKeys.Length; i++)
            {
                int index = i;
                var b = new Button { Text = Translate(buttonKeys[i]), AutoSize = true };
                b.Click += (_, _) => { result = index; form.Close(); };
                buttons.Controls.Add(b);
            }
            panel.Controls.Add(buttons);
            form.Controls.Add(panel);
            form.ShowDialog();
            return result;
        }

        private static string Translate(string key)
        {
            if (string.IsNullOrEmpty(key)) return key ?? "";
            try { var s = DentalConfig.ConfigBase.Translation[key]; return string.IsNullOrEmpty(s) ? key : s; }
            catch (Exception) { return key; }
        }
    }
}
