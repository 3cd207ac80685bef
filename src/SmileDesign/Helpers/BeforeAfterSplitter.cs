/*
 * Draws a vertical before/after divider across the viewer, with a draggable slider, a flipper
 * arrow, before and after flipper labels, two side texts and a realistic-preview marker, all
 * placed in screen pixels. The constructor builds these objects from the current screen matrix and
 * hooks the mouse-move, drawing-view-changed and begin-frame events. Marker drags, clicks and
 * camera changes all lead into Update, which lays every part out from the slider's screen
 * position. Update raises the moved callback when a marker moved or the before-is-left setting
 * changed. Dispose unhooks the events and removes every object.
 */
using DentalBaseDotNet;
using DentalConfig;
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace EvreNor.SmileDesign.Helpers
{
    public class BeforeAfterSplitter : IDisposable
    {
        /// <summary>
        /// Reference depth for the camera view size checks and the DPI height scaling: at DPI
        /// factor 1, heightScaling = 1 × 96 / 100 = 0.96.
        /// </summary>
        private const double DistanceToCameraReference = 100;

        private readonly Scene _scene;

        private readonly PolyLine _line;
        private readonly BeforeAfterSlider _slider;
        
        private readonly BeforeAfterFlipperArrow _flipperArrow;
        private readonly BeforeAfterFlipperBefore _flipperBefore;
        private readonly BeforeAfterFlipperAfter _flipperAfter;
        private readonly SmileDesignAIMarker _aiRealisticImageMarker;
        private readonly TextObject _leftText;
        private readonly TextObject _rightText;

        /// <summary>
        /// Last seen value of SmileDesignPreviewBeforeIsLeft; Update compares it with the live
        /// setting so a change made anywhere relabels the texts and fires the moved callback.
        /// </summary>
        private bool _leftSideIsBefore_Previous;

        private Cursor _preCursor = Cursors.Default;
        private Cursor _preCursorOnFocus = Cursors.Default;
        
        private Color _lineColor = Color.White;
        private Color _shadowColor = Color.Gray;
        private double _lineWidth = 2;

        private Color _markerColor = Color.White;
        /// <summary>
        /// Update keeps the slider's screen y at least this far from the top and bottom edges while
        /// its x is on screen.
        /// </summary>
        private double _markerMinDistanceToTopAndBottomScreenEdge = 220; // in Pixel
        /// <summary>
        /// Read once, when the splitter is created.
        /// </summary>
        private double _realisticPreviewMarkerOffsetY = Config.ApplicationSettings.SmileDesignSplitterRealisticPreviewMarkerOffsetY; // in Pixel

        private Color _fontColor = Color.White;
        private double _fontSize = 40;
        private double _textMarginBottom = 30; // (Pixel)
        private double _textMarginToSplitter = 30; // (Pixel)

        private string _beforeString;
        private string _afterString;

        private readonly BeforeAfterSplitterMovedEventHandler _onSplitterMoved;
        private readonly RealisticImageMarkerClickedEventHandler _onRealisticImageMarkerClicked;

        /// <summary>
        /// Slider's x in screen pixels after the last Update.
        /// </summary>
        public double XPositionInScreen { get; private set; }

        /// <summary>
        /// The getter reports only the line; the setter switches every part except the
        /// realistic-preview marker, which has its own property.
        /// </summary>
        public bool Visible {
            get {
                return _line.Visible;
            }
            set {
                _line.Visible = value;
                _slider.Visible = value;
                _flipperArrow.Visible = value;
                _flipperAfter.Visible = value;
                _flipperBefore.Visible = value;
                _leftText.Visible = value;
                _rightText.Visible = value;
            }
        }

        public bool RealisticImageMarkerVisible {
            get {
                return _aiRealisticImageMarker.Visible;
            }
            set {
                _aiRealisticImageMarker.Visible = value;
            }
        }

        /// <summary>
        /// null makes the marker show the plain AI image, false the toggle-to-AI image and true the
        /// toggle-from-AI image.
        /// </summary>
        public bool? RealisticImageMarkerToggleToAIState {
            get {
                return _aiRealisticImageMarker?.ToggleToAIState;
            }
            set {
                if (_aiRealisticImageMarker != null) {
                    _aiRealisticImageMarker.ToggleToAIState = value;
                }
            }
        }

        /// <summary>
        /// Screen matrix and view sizes from the last Update; OnBeginFrame compares against these
        /// to detect camera changes.
        /// </summary>
        private Matrix4 _screeneMatrix;
        private double _prevViewWidth;
        private double _prevViewHeight;

        private ToothPart _projectionToothPart;
        /// <summary>
        /// Point on the tooth part that the slider was last projected to; it is set only when the
        /// slider itself is dragged.
        /// </summary>
        private Vec3 _sliderProjectedLocation;
        /// <summary>
        /// Slider's screen y from the last Update, reused so the slider keeps its height while it
        /// follows the projected point.
        /// </summary>
        private double _sliderScreenYPosition;

        /// <summary>
        /// Also true while any marker is being dragged, so the hand cursor stays on even if the
        /// pointer slips off during a drag.
        /// </summary>
        public bool IsMouseOnObject {
            get {
                var markers = new Marker[]{ _slider , _flipperArrow , _flipperBefore  , _flipperAfter , _aiRealisticImageMarker };
                bool mouseIsOnObject = markers.Any(m => m.MarkerObject.MouseIsOnObject);
                bool someMovementActive = markers.Any(m => m.MovementActive);
                return mouseIsOnObject || someMovementActive;
            }
        }

        private bool _isMouseOnObjectCurserActive = false;


        public BeforeAfterSplitter(Scene scene, Vec3 centerOfTeeth, BeforeAfterSplitterMovedEventHandler onSplitterMoved, RealisticImageMarkerClickedEventHandler onRealisticImageMarkerClicked, ToothPart projectionToothPart)
        {
            _scene = scene;
            _onSplitterMoved = onSplitterMoved;
            _onRealisticImageMarkerClicked = onRealisticImageMarkerClicked;

            bool leftSideIsBefore = Config.ApplicationSettings.SmileDesignPreviewBeforeIsLeft;
            _leftSideIsBefore_Previous = leftSideIsBefore;

            _projectionToothPart = projectionToothPart;

            Matrix4 screenMatrix = scene.ScreenMatrix;
            Matrix4 screenMatrixInv = screenMatrix.Inverse();

            double height = scene.Size.Height;
            // World units per screen pixel along x, taken as the length of the first row of the
            // inverse screen matrix.
            double widthScaling = screenMatrixInv.GetRow3(0).Length;
            double heightScaling = scene.WindowsDPIScalingFactor * 96 / DistanceToCameraReference;

            Vec3 centerOfTeethOnScreen = scene.ScreenMatrix * centerOfTeeth;
            // The teeth center is moved to the bottom screen edge; when its x is on screen,
            // Update's clamp then lifts it to 220 px above the bottom.
            centerOfTeethOnScreen.y = height;

            #region Create Marker
            _line = new PolyLine(scene, _lineColor, _lineWidth, false);
            // Two points spanning the full screen height around the origin; Location then moves
            // the line to the slider x at mid-height.
            _line.AddPoint(screenMatrixInv * (new Vec3(0, -height / 2, 0)));
            _line.AddPoint(screenMatrixInv * (new Vec3(0, height / 2, 0)));
            _line.Location = screenMatrixInv * (new Vec3(centerOfTeethOnScreen.x, height / 2, 0));

            _beforeString = "Previous";
            // Default label, passed by ref to TryTranslate, which can replace it.
            ConfigBase.Translation.TryTranslate("SmileDesign.Before", ref _beforeString);

            _afterString = "New";
            ConfigBase.Translation.TryTranslate("SmileDesign.After", ref _afterString);

            // Which label appears on the left follows the setting; Update places this text 30 px
            // left of the splitter.
            _leftText = new TextObject(scene, leftSideIsBefore ? _beforeString : _afterString, _fontSize * widthScaling * heightScaling)
            {
                HorizontalAlignment = 1,
                VerticalAlignment = 0,
                ColorDiffuse = _fontColor,
                ColorSpecular = _fontColor,
                IsAddedToViewer = true,
                SerializationDisabled = true,
                CastShadow = true,
                DrawInOverlay = true,
            };

            _rightText = new TextObject(scene, leftSideIsBefore ? _afterString : _beforeString, _fontSize * widthScaling * heightScaling)
            {
                HorizontalAlignment = 0,
                VerticalAlignment = 0,
                ColorDiffuse = _fontColor,
                ColorSpecular = _fontColor,
                IsAddedToViewer = true,
                SerializationDisabled = true,
                CastShadow = true,
                DrawInOverlay = true,
            };

            Vec3 sliderLocation = screenMatrixInv * centerOfTeethOnScreen;

            // Only the slider gets SliderMoved, which reprojects it onto the tooth part. The other
            // markers get HandleMoved. All markers start at one point, and Update spreads them
            // out.
            _slider = new BeforeAfterSlider(scene, sliderLocation, _markerColor, SliderMoved);
            _flipperArrow = new BeforeAfterFlipperArrow(scene, sliderLocation, _markerColor, HandleMoved);
            _flipperBefore = new BeforeAfterFlipperBefore(scene, sliderLocation, _markerColor, HandleMoved, HandleClicked, MarkerHover);
            _flipperAfter = new BeforeAfterFlipperAfter(scene, sliderLocation, _markerColor, HandleMoved, HandleClicked, MarkerHover);
            _aiRealisticImageMarker = new SmileDesignAIMarker(scene, sliderLocation, _markerColor, HandleMoved, HandleRealisticImageMarkerClicked, MarkerHover);

            scene.MouseMove += MouseMove;
            #endregion

            scene.OnViewerDrawingViewChanged += OnViewerDrawingViewChanged;
            scene.OnBeginFrame += OnBeginFrame;

            // The first pass (sliderMoved true) projects the slider onto the tooth part and stores
            // that point. The second pass snaps the slider to the projection's screen x at the
            // stored y. Neither pass raises the moved callback unless the side setting changed.
            Update(false, true, true);
            Update(false, true, false);
        }

        /// <summary>
        /// Acts only when the hover state changes. On entering a marker it saves the scene's
        /// cursors and shows a hand; on leaving it restores the saved cursors.
        /// </summary>
        private void MouseMove(object sender, MouseEventArgs e) {
            bool mouseIsOnObject = IsMouseOnObject;
            if(mouseIsOnObject == _isMouseOnObjectCurserActive) { 
                return; // no change
            }
            _isMouseOnObjectCurserActive = mouseIsOnObject;

            if (mouseIsOnObject) {
                _preCursor = _scene.Cursor;
                _preCursorOnFocus = _scene.CursorOnFocus;
                _scene.Cursor = Cursors.Hand;
                _scene.CursorOnFocus = Cursors.Hand;
                return;
            }
            _scene.CursorOnFocus = _preCursorOnFocus;
            _scene.Cursor = _preCursor;
        }


        /// <summary>
        /// Forwards to all five markers.
        /// </summary>
        public void SetMarkerMovement() {
            _slider.SetMarkerMovement();
            _flipperArrow.SetMarkerMovement();
            _flipperBefore.SetMarkerMovement();
            _flipperAfter.SetMarkerMovement();
            _aiRealisticImageMarker.SetMarkerMovement();
        }

        /// <summary>
        /// Central layout step. It reads the camera, optionally reprojects or follows the slider,
        /// places the line, texts and markers around the slider's screen x, and clamps the slider's
        /// height. markerMoved requests the callback, updateLinePoints rebuilds the line's end
        /// points, and sliderMoved requests a fresh projection.
        /// </summary>
        private void Update(bool markerMoved = false, bool updateLinePoints = true, bool sliderMoved = false)
        {
            bool leftSideIsBeforeChanged = false;
            if(_leftSideIsBefore_Previous != Config.ApplicationSettings.SmileDesignPreviewBeforeIsLeft) {
                // The assignment inside the call updates the cached value, and the call then swaps
                // the two texts.
                SetLeftSideIsBefore(_leftSideIsBefore_Previous = Config.ApplicationSettings.SmileDesignPreviewBeforeIsLeft);
                leftSideIsBeforeChanged = true;
            }

            #region Reference Values
            _screeneMatrix = _scene.ScreenMatrix;
            // -1 stands in when the camera returns no view width or height, so the next comparison
            // still works.
            _prevViewWidth = _scene.Camera.GetViewWidth(DistanceToCameraReference) ?? -1;
            _prevViewHeight = _scene.Camera.GetViewHeight(DistanceToCameraReference) ?? -1;
            #endregion

            #region Values
            double width = _scene.Size.Width;
            double height = _scene.Size.Height;

            // Normalized so that _33 is 1; its _32 is then used as the screen z for every object
            // placed here, so all parts share one depth.
            Matrix4 screenMatrix = _scene.ScreenMatrix / _scene.ScreenMatrix._33;
            Matrix4 screenMatrixInv = screenMatrix.Inverse();

            double widthScaling = screenMatrixInv.GetRow3(0).Length;
            double heightScaling = _scene.WindowsDPIScalingFactor * 96 / DistanceToCameraReference;

            Vec3 sliderOnScreen = screenMatrix * _slider.Location;

            double depth = screenMatrix._32;

            // Without a tooth part, the slider simply stays where it was dragged.
            if (_projectionToothPart != null) {
                Vec3 sliderProjectedLocationOnScreen = screenMatrix * _sliderProjectedLocation;

                if (sliderMoved) {
                    // projection
                    Vec3 pointToProject = screenMatrixInv * new Vec3(sliderOnScreen.x, sliderOnScreen.y, sliderProjectedLocationOnScreen.z);
                    Vec3[] cameraAxis = _scene.GetViewAxes();
                    CPlane cameraPlane = new CPlane(cameraAxis[0], pointToProject);

                    // The nearest point on the tooth part within a very large search distance is
                    // projected onto the plane built from the first view axis and pointToProject.
                    // If nothing is found, the slider's own location is stored.
                    ObjectPartInfo partInfo = _projectionToothPart.findNearestPoint(pointToProject, 1e+08);
                    if (partInfo != null) {
                        var sliderProjectedLocation = partInfo.LocationGlobal;
                        sliderProjectedLocation = cameraPlane.projectPoint(partInfo.LocationGlobal);
                        _sliderProjectedLocation = sliderProjectedLocation;
                    }
                    else {
                        _sliderProjectedLocation = _slider.Location;
                    }
                }
                else {
                    // When the slider wasn't dragged, it follows the projected point's current
                    // screen x at the last stored y, so it tracks the tooth as the camera moves.
                    _slider.Location = screenMatrixInv * new Vec3(sliderProjectedLocationOnScreen.x, _sliderScreenYPosition, depth);
                    sliderOnScreen = screenMatrix * _slider.Location;
                }
            }

            // Drags pass false, because only the line's Location needs to move.
            if (updateLinePoints) {
                _line.SetPoint(0, screenMatrixInv * new Vec3(0, -height / 2, depth));
                _line.SetPoint(1, screenMatrixInv * new Vec3(0, height / 2, depth));
            }

            // At heightScaling 0.96: the text band is 30 × 2 + 40 × 0.96 = 98.4 px above the
            // bottom, and the flippers sit 10 × 0.96 + 30 = 39.6 px either side of the arrow.
            double textBottomOffset = _textMarginBottom * 2 + _fontSize * heightScaling;
            double flipperBeforeOffset = 10 * heightScaling + _textMarginToSplitter;
            #endregion

            _line.Location = screenMatrixInv * new Vec3(sliderOnScreen.x, height / 2, depth);
            _leftText.Location = screenMatrixInv * new Vec3(sliderOnScreen.x - _textMarginToSplitter, height - _textMarginBottom, depth);
            _rightText.Location = screenMatrixInv * new Vec3(sliderOnScreen.x + _textMarginToSplitter, height - _textMarginBottom, depth);
            _flipperArrow.Location = screenMatrixInv * new Vec3(sliderOnScreen.x, height - textBottomOffset, depth);

            // With before on the left, sgn is −x, so the before flipper goes 39.6 px left of the
            // arrow and the after flipper 39.6 px right; otherwise they swap.
            Vec3 sgn = (_leftSideIsBefore_Previous) ? new Vec3(-1, 0, 0) : new Vec3(1, 0, 0);

            _flipperBefore.Location = screenMatrixInv * (new Vec3(sliderOnScreen.x, height - textBottomOffset, depth) + sgn * flipperBeforeOffset);
            _flipperAfter.Location = screenMatrixInv * (new Vec3(sliderOnScreen.x, height - textBottomOffset, depth) - sgn * flipperBeforeOffset);

            // Both boxes are read before the preview marker is moved; their x lengths decide how
            // far right of its base spot the marker is pushed.
            var boundingBox_b = _flipperAfter.MarkerObject.GetBoundingBoxO_XY(_scene.ViewAxisZ, _scene.ViewAxisRight);
            var boundingBox_a = _aiRealisticImageMarker.MarkerObject.GetBoundingBoxO_XY(_scene.ViewAxisZ, _scene.ViewAxisRight);

            // Starts one flipper offset right of the splitter and lower by the configured offset
            // scaled for DPI. It is then pushed along the view's right axis by the after flipper's
            // width plus its own.
            _aiRealisticImageMarker.Location = screenMatrixInv * new Vec3( sliderOnScreen.x + flipperBeforeOffset, height - textBottomOffset + _realisticPreviewMarkerOffsetY * heightScaling , depth );
            _aiRealisticImageMarker.Location += _scene.ViewAxisRight * ( boundingBox_b.AxisLengths[0] + boundingBox_a.AxisLengths[0] );


            // Recomputed each Update so the texts keep the same pixel size while zooming.
            _leftText.FontSize = _fontSize * widthScaling * heightScaling;
            _rightText.FontSize = _fontSize * widthScaling * heightScaling;

            // Only while the slider is on screen: with a height of 1000 px its y is kept within
            // 220 to 780.
            if ( (sliderOnScreen.x > 0 && sliderOnScreen.x < width) )
            {
                if(sliderOnScreen.y < _markerMinDistanceToTopAndBottomScreenEdge)
                    _slider.Location = screenMatrixInv * new Vec3(sliderOnScreen.x, _markerMinDistanceToTopAndBottomScreenEdge, depth);
                else if(sliderOnScreen.y > height - _markerMinDistanceToTopAndBottomScreenEdge)
                    _slider.Location = screenMatrixInv * new Vec3(sliderOnScreen.x, height - _markerMinDistanceToTopAndBottomScreenEdge, depth);
            }

            _sliderScreenYPosition = sliderOnScreen.y;

            _slider.Update();
            // Read from the final slider location, after any clamp.
            XPositionInScreen = (screenMatrix * _slider.Location).x;
            
            if (markerMoved || leftSideIsBeforeChanged) {
                _onSplitterMoved?.Invoke();
            }
        }

        /// <summary>
        /// Counts as a move, so the callback fires.
        /// </summary>
        private void OnViewerDrawingViewChanged(Viewer viewer)
        {
            Update(true, true);
        }

        /// <summary>
        /// Runs every frame but re-lays out only when the screen matrix or the camera's view size
        /// at the reference depth changed since the last Update; no callback is raised.
        /// </summary>
        private void OnBeginFrame(Viewer viewer)
        {
            double viewWidth = _scene.Camera.GetViewWidth(DistanceToCameraReference) ?? -1;
            double viewHeight = _scene.Camera.GetViewHeight(DistanceToCameraReference) ?? -1;

            if (_screeneMatrix != viewer.ScreenMatrix || _prevViewWidth != viewWidth || _prevViewHeight != viewHeight)
                Update(false, true);
        }

        /// <summary>
        /// Drags of any marker other than the slider re-lay out and fire the callback without
        /// reprojecting or rebuilding the line points.
        /// </summary>
        private void HandleMoved(Marker marker, Matrix4 movement)
        {
            Update(true, false, false);
        }

        /// <summary>
        /// Slider drags also reproject it onto the tooth part.
        /// </summary>
        private void SliderMoved(Marker marker, Matrix4 movement)
        {
            Update(true, false, true);
        }

        /// <summary>
        /// Flips the stored setting; Update then sees that it differs from the cached value, swaps
        /// the texts, moves the flippers and fires the callback.
        /// </summary>
        private void HandleClicked(Marker marker)
        {
            Config.ApplicationSettings.SmileDesignPreviewBeforeIsLeft = !Config.ApplicationSettings.SmileDesignPreviewBeforeIsLeft;
            Update();
        }

        /// <summary>
        /// Sets only the two texts; the flipper sides follow _leftSideIsBefore_Previous in Update.
        /// </summary>
        public void SetLeftSideIsBefore(bool leftSideIsBefore)
        {
            _leftText.Text = leftSideIsBefore ? _beforeString : _afterString;
            _rightText.Text = leftSideIsBefore ? _afterString : _beforeString;
        }

        public void MarkerHover(Marker marker, bool b)
        {
            // 0.6 while hovered, 0.8 otherwise.
            marker.Opacity = b ? 0.6 : 0.8;
        }

        /// <summary>
        /// Passes the marker's toggle state on only while the preview marker is visible.
        /// </summary>
        private void HandleRealisticImageMarkerClicked(Marker marker) {

            if (!(_aiRealisticImageMarker is null) && RealisticImageMarkerVisible) {
                _onRealisticImageMarkerClicked?.Invoke(_aiRealisticImageMarker.ToggleToAIState);
            }

        }

        /// <summary>
        /// Events are unhooked first, so no handler runs against disposed parts. The texts are
        /// hidden and removed from the scene rather than disposed.
        /// </summary>
        public void Dispose()
        {
            _scene.MouseMove -= MouseMove;
            _scene.OnViewerDrawingViewChanged -= OnViewerDrawingViewChanged;
            _scene.OnBeginFrame -= OnBeginFrame;

            _line.Dispose();
            _slider.Dispose();
            _flipperArrow.Dispose();
            _flipperBefore.Dispose();
            _flipperAfter.Dispose();
            _aiRealisticImageMarker.Dispose();

            _leftText.Visible = false;
            _rightText.Visible = false;
            _scene.RemoveObject(_leftText, true);
            _scene.RemoveObject(_rightText, true);
        }

        /// <summary>
        /// Moves the slider to the top edge band at x 0 when before is on the left, or the scene
        /// width otherwise, and returns its previous location. It doesn't call Update; passing the
        /// returned value to UpdateMarkerLocation restores the slider and re-lays out.
        /// </summary>
        public Vec3 ResetMarkerLocation()
        {
            Vec3 position = _slider.Location;

            Matrix4 screenMatrix = _scene.ScreenMatrix;
            Matrix4 screenMatrixInv = screenMatrix.Inverse();

            _slider.Location = screenMatrixInv * new Vec3((_leftSideIsBefore_Previous ? 0 : _scene.Width), _markerMinDistanceToTopAndBottomScreenEdge, 0);

            return position;
        }

        public void UpdateMarkerLocation(Vec3 markerLocation)
        {
            _slider.Location = markerLocation;
            Update();
        }

        /// <summary>
        /// The getter reads the after flipper; the setter writes all five markers.
        /// </summary>
        public double MouseColliderOffset {
            get {
                return _flipperAfter.MouseColliderDepthOffset;
            } set {
                _slider.MouseColliderDepthOffset = value;
                _flipperArrow.MouseColliderDepthOffset = value;
                _flipperBefore.MouseColliderDepthOffset = value;
                _flipperAfter.MouseColliderDepthOffset = value;
                _aiRealisticImageMarker.MouseColliderDepthOffset = value;
            }
        }

        /// <summary>
        /// The getter reads the line; the setter writes the line and all five markers.
        /// </summary>
        public double RenderDepthOffsetInWorldUnits {
            get {
                    return _line.RenderDepthOffsetInWorldUnits;
            }
            set {
                _line.RenderDepthOffsetInWorldUnits = value;
                _slider.RenderDepthOffsetInWorldUnits = value;
                _flipperArrow.RenderDepthOffsetInWorldUnits = value;
                _flipperBefore.RenderDepthOffsetInWorldUnits = value;
                _flipperAfter.RenderDepthOffsetInWorldUnits = value;
                _aiRealisticImageMarker.RenderDepthOffsetInWorldUnits = value;
            }
        }

        /// <summary>
        /// Shared by every splitter marker. It scales by world units per pixel, size and DPI, then
        /// turns the result by the inverse view matrix. Example: 0.5 world units per pixel, size 3
        /// and DPI factor 1 give a scale of 0.5 × 3 × 0.96 = 1.44.
        /// </summary>
        public static Matrix4 GetMarkerTransformation(Viewer viewer, double size)
        {
            Matrix4 viewMatrix = viewer.ScreenMatrix / viewer.ScreenMatrix._33;
            // A singular matrix is replaced by identity so that Inverse below has a defined
            // result.
            if ( viewMatrix.Det3 == 0 )
            {
                viewMatrix = Matrix4.Identity;
            }
            double screenScaling = viewMatrix.Inverse().GetRow3(0).Length;
            double windowsScaling = viewer.WindowsDPIScalingFactor * 96 * 0.01;
            Matrix4 scaling = Matrix4.Scaling(screenScaling * size * windowsScaling);
            Matrix4 switchCoordSys = viewer.ViewMatrix.Inverse();
            return scaling * switchCoordSys;

        }

        /// <summary>
        /// The moved callback carries no data; readers use XPositionInScreen.
        /// </summary>
        public delegate void BeforeAfterSplitterMovedEventHandler();
        /// <summary>
        /// Receives the preview marker's toggle state: null, false or true.
        /// </summary>
        public delegate void RealisticImageMarkerClickedEventHandler(bool? switchToAI);
    }
}
