/*
 * Provides plane helpers: three serializable classes and a newer vertical variant built on
 * HelperNew. Each serializable class adds one plane of size 200 through the Helper base, takes its
 * colour from configuration, refuses scaling and uses a rotational marker for orientation. In
 * these classes base.Initialize runs before the plane is added to _planes, and
 * InitializeEditControls creates the rotation marker once and re-enables it on later calls. The
 * newer variant is made of a polyline and two sphere markers, adds them in Initialize and
 * repositions them from Location in Update.
 */
using DentalBaseDotNet;
using DentalConfig;
using System.Windows.Forms;
using EvreNor.SmileDesign;

namespace EvreNor.SmileDesign.Helpers
{
    #region Plane-Helpers
    /// <summary>
    /// Plane with direction (1, 0, 0). Its SyncOrientation is empty, so orientation changes passed
    /// in from another helper leave it unchanged.
    /// </summary>
    [System.Serializable()]
    public class HelperPlaneFree : EvreNor.SmileDesign.Helpers.Helper
    {
        /// <summary>
        /// Passes (30, 0, 0) and a zero vector to the base; the vertical helper passes (0, 30, 0)
        /// instead.
        /// </summary>
        public HelperPlaneFree(Scene scene, Vec3 center, Matrix4 orientation, Matrix4 viewOrientation, HelperDeleted helperDeleted = null, SyncOrientationMethod sync = null)
            : base(scene, center, orientation, new Vec3(30, 0, 0), Vec3.Zero, viewOrientation, helperDeleted, sync)
        {

        }
        protected override DentalBaseDotNet.ColorHSL Color { get { return new DentalBaseDotNet.ColorHSL(Config.ColorParams.GetColor("SmileDesign.HelperLineFree.Line")); } }
        protected override bool CanScale(Marker marker = null)
        { return false; }
        public override void SyncOrientation(Helper origin, DentalBaseDotNet.Matrix4 orientation)
        { }
        public override string DisplayName
        {
            get { return DentalConfig.ConfigBase.Translation["SmileDesign.HelperFreeLine"]; }
        }
        /// <summary>
        /// The rotation marker is created on the first call only, and later calls re-enable free
        /// forming on the existing one. It gets a delete callback only when the helper itself has
        /// one.
        /// </summary>
        public override void InitializeEditControls(Marker.MarkerDeleted markerDelete = null)
        {
            base.InitializeEditControls();
            Marker.MarkerDeleted deleted = null;
            if (_helperDeleted != null) deleted = new Marker.MarkerDeleted(MarkerDelete);
            if (_rotationControl == null) _rotationControl = new RotationalMarker(Scene, OrientationControlLocation(), _center, (System.Drawing.Color)Color, RotationMoved, deleted, Hover);
            else _rotationControl.ReEnableFreeforming();
        }
        protected override void Initialize()
        {
            base.Initialize();
            // Added after base.Initialize, with a zero offset, direction (1, 0, 0) and size 200 in
            // the configured colour.
            _planes.Add(new Plane(Scene, _viewOrientation, _center, _orientation, Vec3.Zero, new Vec3(1, 0, 0), 200, (System.Drawing.Color)Color));
        }
    }

    /// <summary>
    /// Same setup as the free helper with its own colour key; orientation syncing is left to the
    /// base.
    /// </summary>
    [System.Serializable()]
    public class HelperPlaneHorizontal : Helper
    {
        public HelperPlaneHorizontal(Scene scene, Vec3 center, Matrix4 orientation, Matrix4 viewOrientation, HelperDeleted helperDeleted = null, SyncOrientationMethod sync = null)
            : base(scene, center, orientation, new Vec3(30, 0, 0), Vec3.Zero, viewOrientation, helperDeleted, sync)
        {
        }
        protected override DentalBaseDotNet.ColorHSL Color { get { return new DentalBaseDotNet.ColorHSL(Config.ColorParams.GetColor("SmileDesign.HelperLineHorizontal.Line")); } }
        protected override bool CanScale(Marker marker = null)
        { return false; }
        public override string DisplayName
        {
            get { return DentalConfig.ConfigBase.Translation["SmileDesign.HelperHorizontalLine"]; }
        }
        public override void InitializeEditControls(Marker.MarkerDeleted markerDelete = null)
        {
            base.InitializeEditControls();
            Marker.MarkerDeleted deleted = null;
            if (_helperDeleted != null) deleted = new Marker.MarkerDeleted(MarkerDelete);
            if (_rotationControl == null) _rotationControl = new RotationalMarker(Scene, OrientationControlLocation(), _center, (System.Drawing.Color)Color, RotationMoved, deleted, Hover);
            else _rotationControl.ReEnableFreeforming();
        }
        protected override void Initialize()
        {
            base.Initialize();
            // Plane direction matches the free helper: (1, 0, 0).
            _planes.Add(new Plane(Scene, _viewOrientation, _center, _orientation, Vec3.Zero, new Vec3(1, 0, 0), 200, (System.Drawing.Color)Color));
        }
    }

    /// <summary>
    /// Differs from the horizontal helper in its base offset (0, 30, 0) and its plane direction (0,
    /// 1, 0).
    /// </summary>
    [System.Serializable()]
    public class HelperPlaneVertical : Helper
    {
        public HelperPlaneVertical(Scene scene, Vec3 center, Matrix4 orientation, Matrix4 viewOrientation, HelperDeleted helperDeleted = null, SyncOrientationMethod sync = null)
            : base(scene, center, orientation, new Vec3(0, 30, 0), Vec3.Zero, viewOrientation, helperDeleted, sync)
        {
        }
        protected override DentalBaseDotNet.ColorHSL Color { get { return new DentalBaseDotNet.ColorHSL(Config.ColorParams.GetColor("SmileDesign.HelperLineVertical.Line")); } }
        protected override bool CanScale(Marker marker = null)
        { return false; }
        public override string DisplayName
        {
            get { return DentalConfig.ConfigBase.Translation["SmileDesign.HelperVerticalLine"]; }
        }
        public override void InitializeEditControls(Marker.MarkerDeleted markerDelete = null)
        {
            base.InitializeEditControls();
            Marker.MarkerDeleted deleted = null;
            if (_helperDeleted != null) deleted = new Marker.MarkerDeleted(MarkerDelete);
            if (_rotationControl == null) _rotationControl = new RotationalMarker(Scene, OrientationControlLocation(), _center, (System.Drawing.Color)Color, RotationMoved, deleted, Hover);
            else _rotationControl.ReEnableFreeforming();
        }
        protected override void Initialize()
        {
            base.Initialize();
            _planes.Add(new Plane(Scene, _viewOrientation, _center, _orientation, Vec3.Zero, new Vec3(0, 1, 0), 200, (System.Drawing.Color)Color));
        }
    }
    #endregion Plane-Helpers

    /// <summary>
    /// A single polyline of LineLength along y, plus a center sphere marker and a rotation sphere
    /// marker, all placed from Location in Update.
    /// </summary>
    public class HelperPlaneVerticalNew : HelperNew
    {
        Marker _centerMarker, _rotationMarker;
        PolyLine _line;
        /// <summary>
        /// Offset along y of the rotation marker from Location; Initialize sets it to 50 again.
        /// </summary>
        double _rotationControlDistance = 50;

        public HelperPlaneVerticalNew(Scene scene, Vec3 location) : base(scene, location)
        { }

        public void CenterMoved(Marker marker, Matrix4 movement)
        {
        }
        public void RotationMoved(Marker marker, Matrix4 movement)
        {
        }

        protected override void Initialize()
        {
            base.Initialize();

            // The segment length is LineLength, centered on the origin.
            _line = AddLine(new Vec3(0, LineLength * 0.5, 0), new Vec3(0, -LineLength * 0.5, 0));

            _markers.Add(_centerMarker = new SphereMarker(Scene, Location, (System.Drawing.Color)Color, CenterMoved));
            // Both markers start at Location, and Update later moves the second one
            // _rotationControlDistance above it along y.
            _markers.Add(_rotationMarker = new SphereMarker(Scene, Location, (System.Drawing.Color)Color, RotationMoved));
            _rotationControlDistance = 50;
        }

        protected PolyLine AddLine(Vec3 p0, Vec3 p1)
        {
            var line = new PolyLine(_scene, (System.Drawing.Color)Color, LineWidth);
            line.AddPoint(p0);
            line.AddPoint(p1);
            // The line's viewer objects join _objs, so they count among the helper's own objects.
            _objs.AddRange(line.AllMyHelperViewerObjects);
            return line;
        }

        /// <summary>
        /// Assumes marker 0 is the center and marker 1 the rotation marker, the order in which
        /// Initialize adds them. The count check skips markers when fewer than two exist. Example:
        /// Location (10, 20, 0) puts the rotation marker at (10, 70, 0).
        /// </summary>
        public override void Update()
        {
            _line.Location = Location;
            if (_markers.Count > 1)
            {
                _markers[0].Location = Location;
                _markers[1].Location = Location + new Vec3(0, _rotationControlDistance, 0);
            }
        }

        public override ColorHSL Color => new ColorHSL(Config.ColorParams.GetColor("SmileDesign.HelperLineVertical.Line"));
        /// <summary>
        /// Width 3 and length 100 are defaults that subclasses may override; AddLine and Initialize
        /// read them.
        /// </summary>
        public virtual double LineWidth => 3;
        public virtual double LineLength => 100;

        public override void ApplyTransformationToToothPartAxes(Matrix4 mat)
        {
            // NaN or infinite, all-zero and identity matrices are ignored, so only a real
            // transformation reaches the base.
            if (mat.isNaN_Or_Infinity || mat.isZero || mat.isIdentity) return;
            // The line is one of _objs, so the base moves it with the markers.
            base.ApplyTransformationToToothPartAxes(mat);
        }
    }
}
