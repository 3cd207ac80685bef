/*
 * Represents a closed lip outline as a spline helper. The outline is either built from a default
 * template scaled to a width or drawn point by point on an image with the mouse. Construction goes
 * through GenerateSpline and the static LipCurve builder. StartDrawing clears the curve, opens it
 * and hooks mouse and spline events, and StopDrawing or Dispose unhooks them. While drawing,
 * DrawPointDown snapshots the point count, MovePreviewVertex drags a trailing preview point,
 * DrawPointUp adds, inserts or removes points, and SplineChange and DrawPointDouble close the
 * curve; the flags _vertexPreview, _vertexPreviewClosed and _modifiyingControlPoints are shared by
 * all these handlers.
 */
using DentalBaseDotNet;
using System.IO;
using EvreNor.SmileDesign;
using System.Collections.Generic;
using System.ComponentModel;
using DentalConfig;
using System;
using System.Windows.Forms;
using System.Linq;

namespace EvreNor.SmileDesign.Helpers
{
    [System.Serializable()]
    public class HelperLipCurve : HelperSpline
    {
        /// <summary>
        /// Template outline in units of half the width. x runs from -1 to +1, so once LipCurve
        /// multiplies both columns by width * 0.5 the default curve spans exactly the given width.
        /// Rows are added in order as control points of a closed spline.
        /// </summary>
        static double[,] DefaultLipCurve = { { 0, +0.1162790698 }, { +0.4651162791, +0.1395348837 }, { +0.8139534884, +0.1162790698 }, { +1, +0.1046511628 }, { +0.5348837209, -0.09302325581 }, { 0, -0.1395348837 }, { -0.5348837209, -0.09302325581 }, { -1, +0.1046511628 }, { -0.8139534884, +0.1162790698 }, { -0.4651162791, +0.1395348837 } };

        double _width;
        /// <summary>
        /// Raised with true when a left click or double click leaves the curve closed with at least
        /// three points. Raised with false when a right click empties a closed curve.
        /// </summary>
        [field: NonSerialized]
        public event Action<bool> IsClosedChanged;

        [NonSerialized]
        private ViewerObject _image;
        /// <summary>
        /// Point count recorded on mouse down. DrawPointUp only adds a point when the count is
        /// unchanged at mouse up, so a click during which the count already changed adds nothing
        /// more.
        /// </summary>
        int _controlPointCount;
        /// <summary>
        /// Set by SplineChange when a point is added or moved during the current click. It blocks
        /// right-click removal and, outside preview mode, left-click adding; DrawPointUp clears it
        /// at its end.
        /// </summary>
        bool _modifiyingControlPoints = false;

        /// <summary>
        /// Optional mapping applied to mouse locations before they become points; when null, the
        /// global hit location is used as is.
        /// </summary>
        [NonSerialized]
        private Func<Vec3, Vec3> _projectVectorToViewDepth;
        [NonSerialized]
        private bool _disposed;

        /// <summary>
        /// Builds the curve from controlPoints, or from the scaled default template when the list
        /// is null. The two offset vectors handed to the base grow with width: width 40 gives (25,
        /// 0, 0) and (0, -9, 0).
        /// </summary>
        public HelperLipCurve(Scene scene, ViewerObject image, Vec3 center, Matrix4 orientation, double width, Matrix4 viewOrientation, Helper.HelperDeleted helperDeleted, List<Vec3> controlPoints = null)
            : base(scene, center, orientation, new Vec3(width * 0.5 + 5, 0, 0), new Vec3(0, -(width * 0.1 + 5), 0), viewOrientation, null, helperDeleted)
        {
            _image = image;
            _width = width;
            _rotationControl2ScaleOnly = true;
            GenerateSpline(controlPoints);
        }

        /// <summary>
        /// Starts at the origin with identity orientation and passes an empty list. The spline
        /// therefore begins with no points rather than the template, and gets its points from
        /// StartDrawing and the mouse handlers.
        /// </summary>
        public HelperLipCurve(Scene scene, ViewerObject image, double width, Matrix4 viewOrientation, Helper.HelperDeleted helperDeleted)
            : base(scene, Vec3.Zero, Matrix4.Identity, new Vec3(width * 0.5 + 5, 0, 0), new Vec3(0, -(width * 0.1 + 5), 0), viewOrientation, null, helperDeleted)
        {
            _image = image;
            _width = width;
            _rotationControl2ScaleOnly = true;
            GenerateSpline(new List<Vec3>());
        }

        public bool IsClosed
        {
            // A closed flag alone is not enough: fewer than three points cannot enclose an area,
            // so both conditions are required.
            get { return _spline.ClosedSpline && 3 <= _spline.ControlPointCount; }
        }

        public double GetWidth
        {
            get { return _width; }
        }

        /// <summary>
        /// Returns only the file name without its directory, or null when no image is attached.
        /// </summary>
        public string GetImageFilename()
        {
            if (_image == null) return null;
            return Path.GetFileName(_image.FileName);
        }

        public List<Vec3> GetControlPoints()
        {
            if (_spline == null)
                return null;
            return _spline.ControlPoints;
        }

        /// <summary>
        /// A null list yields the default template; any other list, even an empty one, is used as
        /// is. The result replaces the current spline, and editing is then turned off through
        /// SetEditable.
        /// </summary>
        protected override void GenerateSpline(List<Vec3> controlPoints = null)
        {
            if (controlPoints == null)
            {
                SetSpline(LipCurve(Scene, _viewOrientation.GetRow3(2), _image as Image2DPart, _center, _orientation, _width, null));
            }
            else
            {
                SetSpline(LipCurve(Scene, _viewOrientation.GetRow3(2), _image as Image2DPart, _center, _orientation, _width, controlPoints));
            }
            SetEditable(false);
        }

        /// <summary>
        /// Returns null when the spline manager creates no curve. A missing colour definition
        /// passes a null colour, and every point gets z, the third row of the view orientation, as
        /// its axis.
        /// </summary>
        static SplineCurveDrawingInterface LipCurve(Scene scene, Vec3 z, Image2DPart image, Vec3 center, Matrix4 orientation, double width, List<Vec3> controlPoints = null)
        {
            var spline = SplineManager.InitializeSplineCurve(scene, image, true, Config.ColorParams.GetColorDefinition("SmileDesign.LipCurve.Line")?.TypeColor);
            if (spline == null) return null;
            spline.ClosedSpline = true;

            double split = width * 0.5;
            if (controlPoints == null)
            {
                for (int i = 0; i < DefaultLipCurve.GetLength(0); i++)
                {
                    // With width 40 the template row (+1, +0.1046511628) becomes (20, about 2.09,
                    // 0).
                    var cp = new Vec3(DefaultLipCurve[i, 0] * split, DefaultLipCurve[i, 1] * split, 0);
                    spline.AddControlPoint(cp, z);
                }
            }
            else
            {
                // Supplied points are added unscaled and in list order.
                controlPoints.ForEach(cp => spline.AddControlPoint(cp, z));
            }

            return spline;
        }
        public override string DisplayName
        {
            get { return DentalConfig.ConfigBase.Translation["SmileDesign.HelperLipCurve"]; }
        }

        public Func<Vec3, Vec3> ProjectVectorToViewDepth { get => _projectVectorToViewDepth; set => _projectVectorToViewDepth = value; }

        protected override void VisibilityChanged(ViewerObject obj)
        {
            // The spline's activity mirrors _visible after the base handling has run.
            base.VisibilityChanged(obj);
            if (_spline != null)
            {
                _spline.IsActive = _visible;
            }
        }

        /// <summary>
        /// Stores the target even without a spline, so a later StartDrawing or StopDrawing hooks
        /// the new object's mouse events.
        /// </summary>
        public void SetClickTarget(ViewerObject vo)
        {
            _image = vo;
            if (_spline == null) return;
            _spline.CurrentClickTargetObjectSingle = vo;
        }

        /// <summary>
        /// Measures the curve after the helper's stored transformation and spline scaling. x is the
        /// straight distance between the leftmost and rightmost points. y is the height of the
        /// highest point (upper) or lowest point above the midpoint of those two.
        /// </summary>
        public Vec3 GetDimensions(bool upper)
        {
            if (_spline == null) return Vec3.Zero;

            Vec3 dim = Vec3.Zero;
            // Sentinels start at the far ends of the range so the first point replaces each of
            // them; on ties the earlier point is kept.
            Vec3 left = new Vec3(double.MaxValue, 0, 0);
            Vec3 right = new Vec3(double.MinValue, 0, 0);
            Vec3 bottom = new Vec3(0, double.MaxValue, 0);
            Vec3 top = new Vec3(0, double.MinValue, 0);

            var trans = _previousTransformation * _splineScaling;
            _spline.ControlPoints.ForEach((p) =>
            {
                var pt = trans * p;
                if (pt.x < left.x) left = pt;
                if (pt.x > right.x) right = pt;
                if (pt.y < bottom.y) bottom = pt;
                if (pt.y > top.y) top = pt;
            });

            dim.x = (right - left).Length;
            if (upper)
            {
                // Example: left (-10, 0), right (10, 2) and top (0, 8) give x of about 20.1 and,
                // with upper, y = 8 - 1 = 7.
                dim.y = (top - ((right + left) * 0.5)).y;
            }
            else
            {
                dim.y = (bottom - ((right + left) * 0.5)).y;
            }
            // With no control points the x sentinels leave an infinite width, which these checks
            // reset to 0.
            if (double.IsNaN(dim.x) || double.IsInfinity(dim.x)) dim.x = 0;
            if (double.IsNaN(dim.y) || double.IsInfinity(dim.y)) dim.y = 0;
            if (double.IsNaN(dim.z) || double.IsInfinity(dim.z)) dim.z = 0;

            return dim;
        }

        protected override void SetEditable(bool editable)
        {
            editable = false;
            base.SetEditable(editable);
            if (_spline == null) return;
            _spline.IsMouseCollider = editable ? MouseColliderState.CheckPipeline : MouseColliderState.Disabled;
            _spline.HideControlPoints = !editable;
        }
        /// <summary>
        /// Gives the second control the scale mesh, matching _rotationControl2ScaleOnly set in the
        /// constructors.
        /// </summary>
        public override void InitializeEditControls(Marker.MarkerDeleted markerDelete = null)
        {
            base.InitializeEditControls();
            _rotationControl2.MeshFile = MeshMarker.LibraryMeshes.Scale;
        }

        /// <summary>
        /// Does nothing unless both an image and a spline exist. It clears existing points and
        /// opens the curve. It then hooks image mouse down, up and move, the scene double click and
        /// spline point events. Adding points by clicking on the spline itself is switched off, and
        /// DrawPointUp appends them instead.
        /// </summary>
        public void StartDrawing(Func<Vec3, Vec3> projectVectorToViewDepth = null)
        {
            if (_image == null) return;
            if (_spline == null) return;

            _projectVectorToViewDepth = projectVectorToViewDepth;
            _spline.ClearControlPoints();
            _spline.ClosedSpline = false;
            _image.OnMouseDownObject += DrawPointDown;
            _image.OnMouseUpObject += DrawPointUp;
            Scene.MouseDoubleClick += DrawPointDouble;
            _spline.OnSplineCurveDrawingInterfaceChangedControlPoint += SplineChange;
            _modifiyingControlPoints = false;
            _spline.HideControlPoints = false;
            _spline.DisallowAddingOfAnyPointsByClicking = true;

            // Preview mode starts with the first left click, not here.
            _vertexPreview = false;
            _vertexPreviewClosed = false;
            _image.OnMouseMoveOverObject += MovePreviewVertex;
        }

        /// <summary>
        /// Unhooks every handler StartDrawing attached. The image and scene handlers are removed
        /// even when there is no spline.
        /// </summary>
        public void StopDrawing()
        {
            if (_image == null) return;
            _image.OnMouseMoveOverObject -= MovePreviewVertex;
            _image.OnMouseDownObject -= DrawPointDown;
            _image.OnMouseUpObject -= DrawPointUp;
            Scene.MouseDoubleClick -= DrawPointDouble;
            if (_spline == null) return;
            _spline.OnSplineCurveDrawingInterfaceChangedControlPoint -= SplineChange;
            _spline.HideControlPoints = true;
        }

        /// <summary>
        /// When point 0 is added while at least three points exist and an open preview point trails
        /// the curve, that preview is removed and the curve closed. Adds and moves both mark the
        /// current click as modifying.
        /// </summary>
        public void SplineChange(DentalBaseDotNet.SplineCurveDrawingInterface drawInterface, int controlPointID, ControlPointEventType eventType)
        {
            if (_spline == null) return;
            switch (eventType)
            {
                case ControlPointEventType.ControlPointAdded:
                    if (controlPointID == 0 && 3 <= _spline.ControlPointCount)
                    {
                        if (!_vertexPreviewClosed && _vertexPreview)
                        {
                            _spline.RemoveControlPoint(_spline.ControlPointCount - 1);
                            _spline.ClosedSpline = true;
                        }
                        _vertexPreviewClosed = false;
                        _vertexPreview = false;
                    }
                    _modifiyingControlPoints = true;
                    break;
                case ControlPointEventType.ControlPointChanged:
                    _modifiyingControlPoints = true;
                    break;
            }
        }

        /// <summary>
        /// Snapshot for the count check in DrawPointUp; the event arguments are not used.
        /// </summary>
        public void DrawPointDown(ViewerMouseEventArgs argsMayBeNull)
        {
            if (_spline == null) return;
            _controlPointCount = _spline.ControlPointCount;
        }

        /// <summary>
        /// A left double click finishes the outline: the trailing open preview point is dropped and
        /// the curve closed. IsClosedChanged fires only if at least three points remain, since
        /// IsClosed requires that.
        /// </summary>
        public void DrawPointDouble(object sender, MouseEventArgs e)
        {
            if (_spline == null) return;
            if (e.Button != MouseButtons.Left) return;

            if (_vertexPreview && !_vertexPreviewClosed)
            {
                _spline.RemoveControlPoint(_spline.ControlPointCount - 1);
            }
            _spline.ClosedSpline = true;
            _vertexPreviewClosed = false;
            _vertexPreview = false;

            if (IsClosed)
            {
                if (IsClosedChanged != null) IsClosedChanged.Invoke(true);
            }
        }

        /// <summary>
        /// _vertexPreview means the last control point is a preview that follows the mouse.
        /// _vertexPreviewClosed means that preview was removed because the mouse sits near the
        /// first point and the curve is shown closed.
        /// </summary>
        bool _vertexPreview, _vertexPreviewClosed;

        private void MovePreviewVertex(ViewerMouseEventArgs argsMayBeNull)
        {
            // Runs only in preview mode and with event arguments present.
            if (_spline == null || !_vertexPreview || argsMayBeNull == null) return;

            double controlPointThresholdDistance = 2.0;
            int pointCount = _spline.ControlPointCount;
            Vec3 pt = _projectVectorToViewDepth == null ? argsMayBeNull.ObjectPartInfo.LocationGlobal : _projectVectorToViewDepth(argsMayBeNull.ObjectPartInfo.LocationGlobal);
            // With more than three points, moving within 2.0 of the first point drops the preview
            // and shows the curve closed, and moving away re-adds a point at the mouse and reopens
            // it. Example: with the first point at (0, 0, 0), a mouse at (1.5, 0, 0) closes and
            // one at (3, 0, 0) reopens.
            if (3 < pointCount)
            {
                if ((_spline.GetControlPoint(0) - pt).Length < controlPointThresholdDistance)
                {
                    if (!_vertexPreviewClosed)
                    {
                        _spline.RemoveControlPoint(pointCount - 1);
                        _spline.ClosedSpline = true;
                        _vertexPreviewClosed = true;
                    }
                }
                else
                {
                    if (_vertexPreviewClosed)
                    {
                        _spline.AddControlPoint(pt, _spline.Viewer.ViewAxisZ);
                        _spline.ClosedSpline = false;
                        _vertexPreviewClosed = false;
                    }
                }
            }
            // Otherwise the last point, which is the preview, follows the mouse.
            if (!_vertexPreviewClosed && 0 < pointCount)
            {
                _spline.SetControlPoint(_spline.ControlPointCount - 1, pt);
            }
        }

        /// <summary>
        /// The right button removes points, the left button adds or inserts one, and any other
        /// button only refreshes rendering. _modifiyingControlPoints is reset at the end for the
        /// next click.
        /// </summary>
        public void DrawPointUp(ViewerMouseEventArgs argsMayBeNull)
        {
            if (_spline == null) return;

            // Limit used both for picking a point to remove and for hitting the curve or an
            // existing point when adding.
            double controlPointThresholdDistance = 1.0;

            if (argsMayBeNull == null) return;
            if (argsMayBeNull.Button == MouseButtons.Right)
            {
                // Undo-style removal while the outline is still open, or only shown closed through
                // the preview.
                if ((_vertexPreview && _vertexPreviewClosed) || !_spline.ClosedSpline)
                {
                    // Too little would remain: one fixed point plus its preview, or fewer than two
                    // points without a preview.
                    if ((_spline.ControlPointCount < 3 && _vertexPreview && !_vertexPreviewClosed) || (_spline.ControlPointCount < 2 && !_vertexPreview))
                    {
                        // delete everything
                        _spline.ClearControlPoints();
                        _vertexPreview = false;
                    }
                    else
                    {
                        // there are at least 2 points still displayed. delete one off if us in vertex preview mode. otherwise delete one, as long as we are over 2.
                        if (_vertexPreview && !_vertexPreviewClosed)
                        {
                            // Index count - 2 is the last fixed point, so the preview at the end
                            // stays under the mouse.
                            _spline.RemoveControlPoint(_spline.ControlPointCount - 2);
                        }
                        else
                        {
                            _spline.RemoveControlPoint(_spline.ControlPointCount - 1);
                        }

                        // With fewer than three points the outline can no longer be closed, so
                        // preview mode ends and the curve is reopened.
                        if (_vertexPreviewClosed && _spline.ControlPointCount < 3)
                        {
                            _spline.ClosedSpline = false;
                            _vertexPreviewClosed = false;
                            _vertexPreview = false;
                        }
                    }
                }
                else
                {
                    // nearest control point removal
                    Vec3 currentMouseLocation = argsMayBeNull.ObjectPartInfo.LocationGlobal;

                    // The nearest point is found by full 3D distance and is then accepted only if
                    // it lies within 1.0 after the view matrix combined with a scale that zeroes
                    // z.
                    int indexOfNearestControlPoint = -1;
                    double minDistanceControlPoint = 10000000;
                    for (int i = 0; i < _spline.ControlPointCount; i++)
                    {
                        Vec3 controlPoint = _spline.GetControlPoint(i);
                        double currentDist = controlPoint.distanceTo(currentMouseLocation);
                        if (minDistanceControlPoint > currentDist)
                        {
                            minDistanceControlPoint = currentDist;
                            indexOfNearestControlPoint = i;
                        }
                    }
                    if (indexOfNearestControlPoint >= 0)
                    {
                        Vec3 nearestControlPoint = _spline.GetControlPoint(indexOfNearestControlPoint);
                        var transform = _spline.Viewer.ViewMatrix * DentalBaseDotNet.Matrix4.Scaling(new Vec3(1, 1, 0));
                        var closeEnough = (transform * nearestControlPoint - transform * currentMouseLocation).Length < controlPointThresholdDistance;
                        if (closeEnough)
                        {
                            // Removing one of three or fewer points could not leave a closed
                            // outline, so everything is cleared and IsClosedChanged reports false.
                            if (_spline.ControlPointCount < 4)
                            {
                                _spline.ClearControlPoints();
                                _vertexPreview = _vertexPreviewClosed = _spline.ClosedSpline = false;
                                if (IsClosedChanged != null) IsClosedChanged.Invoke(false);
                            }
                            else if (!_modifiyingControlPoints)
                            {
                                // Skipped when SplineChange reported an add or move during this
                                // same click.
                                _spline.RemoveControlPoint(indexOfNearestControlPoint);
                            }
                        }
                    }
                }
                argsMayBeNull.IgnoreFurtherEvents = true;
                _spline.RecomputeRenderPoints();
            }
            else
            if (argsMayBeNull.Button == MouseButtons.Left)
            {
                // left click: add control point
                Vec3 loc = _projectVectorToViewDepth == null ? argsMayBeNull.ObjectPartInfo.LocationGlobal : _projectVectorToViewDepth(argsMayBeNull.ObjectPartInfo.LocationGlobal);
                var transform = _spline.Viewer.ViewMatrix * DentalBaseDotNet.Matrix4.Scaling(new Vec3(1, 1, 0));

                // Acts only when the point count is unchanged since mouse down. It also requires
                // that no point was added or moved in this click, unless preview mode is on.
                if (_controlPointCount == _spline.ControlPointCount)
                {
                    if (!_modifiyingControlPoints || _vertexPreview)
                    {
                        int closestSegment = 0, closestPoly = 0;
                        int nearestControlPoint = _spline.GetNearestControlPointID(loc);
                        Vec3 nearestPt = _spline.GetNearestRenderPoint(loc, out closestSegment, out closestPoly);

                        // closeEnough means a segment was found and the click lies within 1.0 of
                        // the rendered curve. tooClose means it lies within 1.0 of an existing
                        // control point.
                        bool closeEnough = closestSegment >= 0 && (nearestPt - loc).Length < controlPointThresholdDistance;
                        bool tooClose = _spline.ControlPoints.Any(x => (x - loc).Length < controlPointThresholdDistance);

                        // On a closed curve, a click on the line inserts a point at index
                        // closestSegment + 1; clicks away from the line or on a point do nothing.
                        if (_spline.ClosedSpline && closeEnough && !tooClose)
                        {
                            _spline.AddControlPoint(loc, _spline.Viewer.ViewAxisZ, closestSegment + 1);
                        }
                        else if (!_spline.ClosedSpline)
                        {
                            // On an open curve the point is appended, and in preview mode the old
                            // preview stays as a fixed point. After the very first click a second
                            // copy is appended as the preview that MovePreviewVertex drags.
                            _spline.AddControlPoint(loc, _spline.Viewer.ViewAxisZ);
                            if (_spline.ControlPointCount == 1)
                            {
                                _spline.AddControlPoint(loc, _spline.Viewer.ViewAxisZ);
                                _vertexPreview = true;
                                _vertexPreviewClosed = false;
                            }
                        }
                    }
                }
                _spline.RecomputeRenderPoints();

                // Raised after every left click on a closed outline with at least three points,
                // including insertions.
                if (IsClosed)
                {
                    if (IsClosedChanged != null) IsClosedChanged.Invoke(true);
                }
            }
            else
            {
                // abort
                _spline.RecomputeRenderPoints();
            }
            _modifiyingControlPoints = false;
        }
        public override void Clear()
        {
            // Reset so that a count taken before clearing is not compared in DrawPointUp.
            _controlPointCount = 0;
            base.Clear();
        }

        protected override void Dispose(bool disposing)
        {
            // Unhooks drawing handlers once on explicit disposal, and _disposed keeps a second
            // call from doing it again. base.Dispose runs every time.
            if (disposing && !_disposed)
            {
                if (_image != null) StopDrawing();
            }
            _disposed = true;
            base.Dispose(disposing);
        }
    }
}
