/*
 * Draws a vertical before/after split line across the 3D view, with a draggable slider marker,
 * three flipper markers and two caption texts on either side. The constructor builds every object
 * from the scene's screen matrix, then Update maps screen-pixel positions back to world space for
 * the line, texts and markers. Scene events and marker callbacks all funnel into Update, which
 * also fires the supplied callback when the split moves or the sides swap. Dispose must be called
 * to unhook the scene events and remove the objects.
 */
using System;
using System.Linq;
using System.Drawing;

using DentalBaseDotNet;

using DentalConfig;

using EvreNor.Oral;

namespace EvreNor.SmileDesign.Helpers
{
    public class BeforeAfterSplitter : IDisposable
    {
        #region Public members for view
        /// <summary>
        /// Screen x of the slider after the last Update, in the coordinates of the scene's
        /// normalized screen matrix.
        /// </summary>
        public double XPositionInScreen { get; private set; }
        public delegate void BeforeAfterSplitterMovedEventHandler();

        /// <summary>
        /// The getter reads only the line; the setter applies the value to all seven view objects.
        /// </summary>
        public bool Visible
        {
            get { return _line.Visible; }
            set
            {
                _line.Visible = value;
                _slider.Visible = value;
                _flipperArrow.Visible = value;
                _flipperAfter.Visible = value;
                _flipperBefore.Visible = value;
                _leftText.Visible = value;
                _rightText.Visible = value;
            }
        }
        #endregion Public members for view


        #region Ivars
        readonly private Scene _scene;
        readonly private PolyLine _line;
        readonly private BeforeAfterSlider _slider;

        readonly private BeforeAfterFlipperArrow _flipperArrow;
        readonly private BeforeAfterFlipperBefore _flipperBefore;
        readonly private BeforeAfterFlipperAfter _flipperAfter;

        readonly private DentalBaseDotNet.TextObject _leftText;
        readonly private DentalBaseDotNet.TextObject _rightText;

        /// <summary>
        /// Last applied value of the configured "before is left" setting; Update compares it with
        /// the setting to detect a flip, and the flipper offsets read it.
        /// </summary>
        private bool _leftSideIsBefore_Previous;

        // These members are used to save the transformations from the viewer when the ObjectDrawingChanged event was triggered
        private Matrix4 _screeneMatrix;
        private double _prevViewWidth;
        private double _prevViewHeight;

        System.Drawing.Color _lineColor = System.Drawing.Color.White;
        System.Drawing.Color _shadowColor = System.Drawing.Color.Gray;
        double _lineWidth = 2;

        System.Drawing.Color _markerColor =  System.Drawing.Color.White;
        double _markerMinDistanceToTopAndBottomScreenEdge = 220;

        System.Drawing.Color _fontColor = System.Drawing.Color.White;
        double _fontSize = 40;
        double _textMarginBottom = 30;
        double _textMarginToSplitter = 30;

        string _beforeString;
        string _afterString;

        ToothPart _projectionToothPart;
        Vec3 _sliderProjectedLocation;
        /// <summary>
        /// Screen y the slider is put back at when Update re-places it on the projected tooth point
        /// without a slider drag.
        /// </summary>
        double _sliderScreenYPosition;

        private readonly BeforeAfterSplitterMovedEventHandler _onSplitterMoved;
        #endregion Ivars

        #region Initialization
        /// <summary>
        /// This is the constructor 
        /// there we create the line (PolyLine from DentalBaseDotNet), 
        /// the before/after texts and the slider and flipper markers.
        /// Their positions are calculated in Update().
        /// </summary>
        public BeforeAfterSplitter(Scene scene, Vec3 centerOfTeeth, BeforeAfterSplitterMovedEventHandler onSplitterMoved, ToothPart projectionToothPart)
        {
            _scene = scene;
            _onSplitterMoved = onSplitterMoved;

            var leftIsBefore = Config.ApplicationSettings.SmileDesignPreviewBeforeIsLeft;
            _leftSideIsBefore_Previous = leftIsBefore;

            _projectionToothPart = projectionToothPart;

            Matrix4 screenMatrix = scene.ScreenMatrix;
            Matrix4 screenMatrixRevers = screenMatrix.Inverse();

            double screenHeight = scene.Size.Height;
            // Length of the first row of the inverse matrix, i.e. world units per screen pixel
            // along x.
            double zoom = screenMatrixRevers.GetRow3(0).Length; // multiply text size with this value to scale text to same size at every zoom level
            var scaling = scene.WindowsDPIScalingFactor * (96.0/100); // Windows 10: 125% = 1.25, Windows 11: 125% = 1.20

            var centerOfTeethScreenLocation = screenMatrix * centerOfTeeth;
            // Moves the start point to the bottom edge of the screen; the first Update then pulls
            // the slider up inside the allowed vertical band.
            centerOfTeethScreenLocation.y = screenHeight;

            var persp_perscale = screenMatrix._32 / screenMatrix._33;

            // line
            _line = new PolyLine(scene, _lineColor, _lineWidth);
            // The two points are offsets of half the screen height above and below the line's
            // location, so the line spans the full view height.
            _line.AddPoint(screenMatrixRevers * new Vec3(0, -screenHeight / 2, 0));
            _line.AddPoint(screenMatrixRevers * new Vec3(0, screenHeight / 2, 0));
            _line.Location = screenMatrixRevers * new Vec3(centerOfTeethScreenLocation.x, screenHeight / 2, 0);


            _beforeString = "Previous";
            if (Config.ConfigBase.Translation.TryTranslate("SmileDesign.Before", ref _beforeString))
            { }
            _afterString = "New";
            if (Config.ConfigBase.Translation.TryTranslate("SmileDesign.After", ref _afterString))
            { }

            // before/after text
            _leftText = new TextObject(scene, leftIsBefore ? _beforeString : _afterString, _fontSize * zoom * scaling)
            {
                HorizontalAlignment = 1, 
                VerticalAlignment = 0, 
                ColorDiffuse = _fontColor, 
                ColorSpecular = _fontColor, 
                IsAddedToViewer = true, 
                SerializationDisabled = true,
                CastShadow = true, DrawInOverlay = true,
            };

            _rightText = new TextObject(scene, leftIsBefore ? _afterString : _beforeString, _fontSize * zoom * scaling)
            {
                HorizontalAlignment = 0, 
                VerticalAlignment = 0, 
                ColorDiffuse = _fontColor, 
                ColorSpecular = _fontColor, 
                IsAddedToViewer = true, 
                SerializationDisabled = true,
                CastShadow = true, DrawInOverlay = true, 
            };

            // markers
            var centOfTeethInWorld = screenMatrixRevers  *centerOfTeethScreenLocation;
            // All four markers start at the same point; Update spreads them out afterwards.
            _slider = new BeforeAfterSlider(scene, centOfTeethInWorld, _markerColor, SliderMoved);
            _flipperArrow = new BeforeAfterFlipperArrow(scene, centOfTeethInWorld, _markerColor, HandleMoved);
            _flipperBefore = new BeforeAfterFlipperBefore(scene, centOfTeethInWorld, _markerColor, HandleMoved, HandleClicked, MarkerHover);
            _flipperAfter = new BeforeAfterFlipperAfter(scene, centOfTeethInWorld, _markerColor, HandleMoved, HandleClicked, MarkerHover);
            // Both handlers end up in Update, so the view objects follow camera and view-size
            // changes.
            _scene.OnViewerDrawingViewChanged += OnViewerDrawingViewChanged;
            _scene.OnBeginFrame += OnBeginFrame;

            // The first call, with sliderMoved set, computes the projected tooth location from the
            // slider; the second uses that location to place the slider.
            Update(false, true, true);
            Update(false, true, false);
        }
        #endregion Initialization


        /// <summary>
        /// Forwards the call unchanged to all four markers.
        /// </summary>
        public void SetMarkerMovement()
        {
            _slider.SetMarkerMovement();
            _flipperArrow.SetMarkerMovement();
            _flipperBefore.SetMarkerMovement();
            _flipperAfter.SetMarkerMovement();
        }

        
        #region Markers: event-handling  => update() => and get new point of line
        /// <summary>
        /// update position of line and text-views
        /// </summary>
        void Update(
            bool markerMoved = false, 
            bool updateLinePoints = true, 
            bool sliderMoved = false)
        {
            // Set when the configured side differs from the cached one; the captions are swapped
            // and the callback fires even if no marker moved.
            bool beforeSideChanged = false;
            if (_leftSideIsBefore_Previous != Config.ApplicationSettings.SmileDesignPreviewBeforeIsLeft)
            {
                SetLeftSideIsBefore(_leftSideIsBefore_Previous = Config.ApplicationSettings.SmileDesignPreviewBeforeIsLeft);
                beforeSideChanged = true;
            }

            _screeneMatrix = _scene.ScreenMatrix;
            _prevViewWidth = _scene.ViewWidth;
            _prevViewHeight = _scene.ViewHeight;

            double width = _scene.Size.Width;
            double height = _scene.Size.Height;

            // Normalized by its _33 element so persp_perscale below can be used directly as the
            // screen z of every placed object.
            Matrix4 screenMatrix = _scene.ScreenMatrix/_scene.ScreenMatrix._33;
            Matrix4 screenMatrixRevers = screenMatrix.Inverse();

            double zoom = screenMatrixRevers.GetRow3(0).Length; // multiply text size with this value to scale text to same size at every zoom level
            var scaling = _scene.WindowsDPIScalingFactor * (96.0/100); // Windows 10: 125% = 1.25, Windows 11: 125% = 1.20

            Vec3 markerScreenLocation = screenMatrix * _slider.Location;

            var persp_perscale = screenMatrix._32; //  / screenMatrix._33 , divide not neccessary since screenMatrix has already ._32/33 divided out. 

            // True whenever a tooth part was given: the slider is then tied to the nearest point
            // on that part instead of moving freely.
            if (_projectionToothPart is ToothPart)
            {
                Vec3 projLoc = screenMatrix * _sliderProjectedLocation;

                if (sliderMoved)
                {
                    // Brings the dragged slider's screen x and y back to world space at the depth
                    // of the last projected point, so the tooth search starts near the old
                    // location.
                    Vec3 ptOnView = screenMatrixRevers * new Vec3(markerScreenLocation.x, markerScreenLocation.y, projLoc.z);
                    var viewAxes = _scene.GetViewAxes();
                    var cplane = new CPlane(viewAxes[0], ptOnView);
                    // The large distance limit lets almost any point on the part qualify; a null
                    // result keeps the slider's own location as the projection.
                    ObjectPartInfo nearestPoint = _projectionToothPart.findNearestPoint(ptOnView, 100000000);
                    if(nearestPoint != null)
                    {

                        Vec3 projectedPoint = nearestPoint.LocationGlobal;

                        // The nearest tooth point is flattened onto a plane built from the first
                        // view axis through the search point, so the stored location keeps that
                        // depth.
                        projectedPoint = cplane.projectPoint(nearestPoint.LocationGlobal);

                        _sliderProjectedLocation = projectedPoint;
                    }
                    else
                    {
                        _sliderProjectedLocation = _slider.Location;
                    }
                    

                }
                else
                {
                    // Without a slider drag, the slider snaps to the projected point's screen x
                    // and the saved screen y, and its screen location is recomputed for the steps
                    // below.
                    _slider.Location = screenMatrixRevers * new Vec3(projLoc.x, _sliderScreenYPosition, persp_perscale);
                    markerScreenLocation = screenMatrix * _slider.Location;
                }


            }

            // update line
            if (updateLinePoints)
            {
                _line.SetPoint(0, screenMatrixRevers * new Vec3(0, -height / 2, persp_perscale));
                _line.SetPoint(1, screenMatrixRevers * new Vec3(0, height / 2, persp_perscale));
            }

            {
                // Pixel height of the flipper row above the bottom edge: e.g. scaling 1.2 gives 30
                // * 2 + 40 * 1.2 = 108.
                double textDistToBottom = _textMarginBottom * 2 + _fontSize * scaling;

                // Horizontal pixel offset of the before/after flippers from the split: e.g. 10 *
                // 1.2 + 30 = 42.
                double minTextDist = 10 * scaling + _textMarginToSplitter;

                //update line
                _line.Location = screenMatrixRevers * new Vec3(markerScreenLocation.x, height / 2, persp_perscale);

                // update text
                _leftText.Location = screenMatrixRevers * new Vec3(markerScreenLocation.x - _textMarginToSplitter, height - _textMarginBottom, persp_perscale);
                // The left text is right-aligned and the right text left-aligned, so both sit 30
                // pixels clear of the split on their own side.
                _rightText.Location = screenMatrixRevers * new Vec3(markerScreenLocation.x + _textMarginToSplitter, height - _textMarginBottom, persp_perscale);

                //update flipper
                _flipperArrow.Location = screenMatrixRevers * new Vec3(markerScreenLocation.x, height - textDistToBottom, persp_perscale);
                // The before flipper goes to the side that currently shows "before", the after
                // flipper to the other side, both at the same height as the arrow.
                _flipperBefore.Location = screenMatrixRevers * new Vec3(markerScreenLocation.x + (_leftSideIsBefore_Previous ? -minTextDist : minTextDist), height - textDistToBottom, persp_perscale);
                _flipperAfter.Location = screenMatrixRevers * new Vec3((markerScreenLocation.x + (_leftSideIsBefore_Previous ? minTextDist : -minTextDist)), height - textDistToBottom, persp_perscale);

                //update font-size
                _leftText.FontSize = _fontSize * zoom * scaling;
                // Multiplying by zoom keeps the captions the same size on screen at every zoom
                // level.
                _rightText.FontSize = _fontSize * zoom * scaling;

            }

            // prevent wrong modification
            if (markerScreenLocation.x > 0 && markerScreenLocation.x < width)
            {
                // Clamping applies only while the slider is horizontally on screen; e.g. with
                // height 800 the slider is held between y 220 and 580.
                if (markerScreenLocation.y < _markerMinDistanceToTopAndBottomScreenEdge)
                {
                    _slider.Location = screenMatrixRevers * new Vec3(markerScreenLocation.x, _markerMinDistanceToTopAndBottomScreenEdge, persp_perscale);
                }
                else if (markerScreenLocation.y > height - _markerMinDistanceToTopAndBottomScreenEdge)
                {
                    _slider.Location = screenMatrixRevers * new Vec3(markerScreenLocation.x, height - _markerMinDistanceToTopAndBottomScreenEdge, persp_perscale);
                }
            }

            // Stores the y from before the clamp, which the next re-placement on the projected
            // point reuses.
            _sliderScreenYPosition = markerScreenLocation.y;
            _slider.Update();

            XPositionInScreen = (screenMatrix * _slider.Location).x;

            // Camera-driven updates from OnBeginFrame pass no flag, so they notify only when the
            // sides were flipped.
            if (markerMoved || beforeSideChanged)
                _onSplitterMoved?.Invoke();
        }

        /// <summary>
        /// Calls Update with the moved flag, so any redraw of the view also notifies the owner.
        /// </summary>
        private void OnViewerDrawingViewChanged(Viewer viewer)
        {
            Update(true);
        }

        /// <summary>
        /// Runs every frame but updates only when the screen matrix or view size differs from what
        /// the last Update cached.
        /// </summary>
        private void OnBeginFrame(Viewer viewer)
        {
            if (_screeneMatrix != viewer.ScreenMatrix ||
                _prevViewWidth != viewer.ViewWidth ||
                _prevViewHeight != viewer.ViewHeight)
                Update();
        }

        /// <summary>
        /// Flipper drags do not move the split: the slider stays the reference and the flippers are
        /// placed back relative to it.
        /// </summary>
        void HandleMoved(Marker marker, Matrix4 movement)
        {
            Update(true, false);
        }

        /// <summary>
        /// Only this path searches the tooth part again for a new projected slider location.
        /// </summary>
        void SliderMoved(Marker marker, Matrix4 movement)
        {
            Update(true, false, true);
        }
        #endregion Markers: event-handling  => update() => and return new location

        #region flip-before-after
        void HandleClicked(Marker marker)
        {
            // Only the setting is toggled; the next Update sees it differ from the cached value
            // and swaps the captions.
            Config.ApplicationSettings.SmileDesignPreviewBeforeIsLeft = !Config.ApplicationSettings.SmileDesignPreviewBeforeIsLeft;
            Update();
        }

        /// <summary>
        /// Swaps only the caption texts; the cached side, and with it the flipper placement, is
        /// left unchanged.
        /// </summary>
        public void SetLeftSideIsBefore(bool leftSideIsBefore)
        {
            _leftText.Text = leftSideIsBefore? _beforeString:_afterString;
            _rightText.Text = leftSideIsBefore ? _afterString : _beforeString;
        }

        #endregion


        #region Helper functions

        /// <summary>
        /// Hovered markers drop to 0.6 opacity and return to 0.8 when the pointer leaves.
        /// </summary>
        public void MarkerHover(Marker marker, bool b)
        {
            if (b)
                marker.Opacity = 0.6;
            else
                marker.Opacity = 0.8;
        }

        public void Dispose()
        {
            // Unhooked first so no frame or view event calls Update on objects that are being
            // disposed.
            _scene.OnViewerDrawingViewChanged -= OnViewerDrawingViewChanged;
            _scene.OnBeginFrame -= OnBeginFrame;

            // dispose our ViewerObjects
            _line.Dispose();
            _slider.Dispose();
            _flipperArrow.Dispose();
            _flipperBefore.Dispose();
            _flipperAfter.Dispose();

            // The texts are hidden and removed from the scene rather than disposed.
            _leftText.Visible = false;
            _rightText.Visible = false;
            _scene.RemoveObject(_leftText);
            _scene.RemoveObject(_rightText);
        }

        /// <summary>
        /// Moves the slider to the left or right screen edge, on the side that shows "before", at
        /// the top of the allowed band, and returns the previous location; it does not call Update.
        /// </summary>
        public Vec3 ResetMarkerLocation()
        {
            var oldLocation = _slider.Location;
            var screenMatrix = _scene.ScreenMatrix;
            var screenMatrixRevers = screenMatrix.Inverse();

            _slider.Location = screenMatrixRevers * new Vec3(_leftSideIsBefore_Previous ? 0 : _scene.Width, _markerMinDistanceToTopAndBottomScreenEdge, 0);
            return oldLocation;
        }

        /// <summary>
        /// Pairs with ResetMarkerLocation: passing back its returned value restores the slider and
        /// refreshes the whole splitter.
        /// </summary>
        public void UpdateMarkerLocation(Vec3 markerLocation)
        {
            _slider.Location = markerLocation;
            Update();
        }

        public double MouseColliderOffset 
        {
            // The getter reads only the after flipper, so it reflects the four markers only after
            // the setter has been used.
            get { return _flipperAfter.MouseColliderDepthOffset; }
            set 
            {
                _slider.MouseColliderDepthOffset = value;
                _flipperArrow.MouseColliderDepthOffset = value;
                _flipperBefore.MouseColliderDepthOffset = value;
                _flipperAfter.MouseColliderDepthOffset = value;
            }
        }

        public double RenderDepthOffsetInWorldUnits 
        {
            // The setter covers the line and the four markers; the texts keep their own offset.
            get { return _line.RenderDepthOffsetInWorldUnits; }
            set
            {
                _line.RenderDepthOffsetInWorldUnits = value;
                _slider.RenderDepthOffsetInWorldUnits = value;
                _flipperArrow.RenderDepthOffsetInWorldUnits = value;
                _flipperBefore.RenderDepthOffsetInWorldUnits = value;
                _flipperAfter.RenderDepthOffsetInWorldUnits = value;
            }
        }

        /// <summary>
        /// Scales markers so they keep a fixed on-screen size: e.g. zoom 0.05, size 3 and a DPI
        /// factor of 1.25 give 0.05 * 3 * 1.2 = 0.18, combined with the inverse view matrix.
        /// </summary>
        public static Matrix4 GetMarkerTransformation(Viewer viewer, double size)
        {
            var screenMatrix = viewer.ScreenMatrix / viewer.ScreenMatrix._33;

            // A singular 3x3 part could not be inverted, so the identity is used instead.
            if (screenMatrix.Det3 == 0)
                screenMatrix = Matrix4.Identity;

            var screenMatrixRevers = screenMatrix.Inverse();
            var zoom = screenMatrixRevers.GetRow3(0).Length;
            var scaling = viewer.WindowsDPIScalingFactor * 96.0 * 0.01;// Windows 10: 125% = 1.25, Windows 11: 125% = 1.20

            Matrix4 scaling_FIXED_SIZE_for_all_windows_resolutions = Matrix4.Scaling(zoom * size * scaling);

            return scaling_FIXED_SIZE_for_all_windows_resolutions * viewer.ViewMatrix.Inverse();

        }

        #endregion
    }


    /// <summary>
    /// The slider image marker, sized 3 on screen by the splitter's shared marker transformation.
    /// </summary>
    public class BeforeAfterSlider: ImageMarker
    {
        readonly double _size = 3.0;

        public BeforeAfterSlider(
            Viewer viewer,
            Vec3 location,
            Color color,
            MarkerMoved onMarkerMoved)
            : base(viewer, location, @"\controls\beforeAfterSplitterHandle.png", color, onMarkerMoved, null, null, null)
        {
        }

        protected override Matrix4 MarkerTransformation()
        {
            return BeforeAfterSplitter.GetMarkerTransformation(_viewer, _size);
        }

        /// <summary>
        /// Hides the base Update with a public forward so the splitter can refresh the slider after
        /// moving it.
        /// </summary>
        public new void Update()
        {
            base.Update();
        }
    }

    /// <summary>
    /// Arrow image marker, sized 2 by the shared marker transformation.
    /// </summary>
    public class BeforeAfterFlipperArrow : ImageMarker
    {
        readonly double _size = 2.0;

        public BeforeAfterFlipperArrow(
            Viewer viewer,
            Vec3 location,
            Color color,
            MarkerMoved onMarkerMoved)
            : base(viewer, location, @"\controls\beforeAfterSplitterFlipperArrow.png", color, onMarkerMoved, null, null, null)
        {
        }

        protected override Matrix4 MarkerTransformation()
        {
            return BeforeAfterSplitter.GetMarkerTransformation(_viewer, _size);
        }

        public new void Update()
        {
            base.Update();
        }
    }

    /// <summary>
    /// Before flipper, sized 1.6; clicks and hover are wired to the splitter's handlers.
    /// </summary>
    public class BeforeAfterFlipperBefore : ImageMarker
    {
        double _size = 1.6;

        protected override Matrix4 MarkerTransformation()
        {
            return BeforeAfterSplitter.GetMarkerTransformation(_viewer, _size);
        }

        public new void Update()
        {
            base.Update();
        }
    }

    /// <summary>
    /// After flipper, sized 1.6 like the before flipper.
    /// </summary>
    public class BeforeAfterFlipperAfter : ImageMarker
    {
        double _size = 1.6;

        protected override Matrix4 MarkerTransformation()
        {
            return BeforeAfterSplitter.GetMarkerTransformation(_viewer, _size);
        }

        public new void Update()
        {
            base.Update();
        }
    }
}
