/*
 * Measures the combined extent of one or more tooth parts as seen in the current view and draws it
 * as a bracket-shaped polyline with width, height and height-to-width ratio labels. The
 * constructor builds the frame and the labels, then subscribes to the scene's view-change event
 * and to each part's mesh-change event. Both events lead into Update, which recomputes everything
 * from scratch. Dispose removes these subscriptions and disposes the frame and the labels.
 */
using System;
using System.Collections.Generic;
using DentalBaseDotNet;

using System.Linq;
using EvreNor.Core.Geometry;
using EvreNor.SmileDesign;
using DentalConfig;

namespace EvreNor.SmileDesign.Helpers
{
    /// <summary>
    /// Class to measure the dimensions of one or multiple objects.
    /// </summary>
    public class Measurement : IDisposable
    {
        /// <summary>
        /// parent object
        /// </summary>
        Scene _scene;

        /// <summary>
        /// frame object
        /// </summary>
        PolyLine _frame;

        /// <summary>
        /// all tooth parts to be measured
        /// </summary>
        List<ToothPart> _parts;

        /// <summary>
        /// current width value
        /// </summary>
        public Double Width { get; private set; }

        /// <summary> 
        /// current height value
        /// </summary>
        public Double Height { get; private set; }

        /// <summary>
        /// main measurement font size
        /// </summary>
        public Double FontSize { get; set; }

        /// <summary>
        /// ratio/fractino measurement font size
        /// </summary>
        public Double FontSizeRatio { get; set; }

        /// <summary>
        /// tooth label
        /// </summary>
        public String ToothNumberString => _parts.FirstOrDefault()?.ToothNumberString;

        /// <summary>
        /// tooth label
        /// </summary>
        public String ToothNumberStringForDisplay => _parts.FirstOrDefault()?.ToothNumberStringForDisplay;

        /// <summary>
        /// current world corner coordinates (for measurements)
        /// </summary>
        Vec3[] _corners = new Vec3[4];

        /// <summary>
        /// current view corner coordinates (for measurements)
        /// </summary>
        Vec3[] _cornersView = new Vec3[4];

        /// <summary>
        /// current screen rectangle (for measurements)
        /// </summary>
        Tuple<Vec3, Vec3> _screenRect = new Tuple<Vec3, Vec3>(Vec3.Zero, Vec3.Zero);

        /// <summary>
        /// measurement lables
        /// </summary>
        TextObject[] _measurementLabel = new TextObject[3];

        /// <summary>
        /// view matrix backup
        /// </summary>
        Matrix4 _viewMatrix, _viewMatrixI, _screenMatrix, _screenMatrixI;
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="scene"></param>
        /// <param name="parts"></param>
        public Measurement(Scene scene, List<ToothPart> parts, Double fontSize = 20, Double fontSizeFraction = 16)
        {
            _scene = scene;
            _parts = parts;
            FontSize = fontSize;
            FontSizeRatio = fontSizeFraction;
            Init();
            _scene.OnViewerDrawingViewChanged += new OnViewerDrawingViewChangedEvent(OnViewChanged);
        }

        /// <summary>
        /// Initialize object
        /// </summary>
        private void Init()
        {
            _frame = new PolyLine(_scene, EvreNor.SmileDesign.Config.ColorParams.GetColorDefinition("SmileDesign.Measurement.Line").TypeColor, 2, false);
            // Nine placeholder points are needed because Update only moves existing points,
            // through SetPoint indices 0 to 8.
            for (int i = 0; i < 9; i++)
                _frame.AddPoint(Vec3.Zero);
            _frame.Opacity = 0.5;
            _parts.ForEach(part => part.OnMeshChanged += new OnMeshChangedEvent(OnMeshChanged));

            // Label 0 shows the width, label 1 the height and label 2 the " 1:ratio" text. Update
            // fills in their text, position and font size.
            for (int i = 0; i < 3; i++)
            {
                _measurementLabel[i] = new TextObject(_scene, "", 2.5);
                _measurementLabel[i].ColorDiffuse = EvreNor.SmileDesign.Config.ColorParams.GetColorDefinition("SmileDesign.Measurement.Label").TypeColor;
                _measurementLabel[i].ColorSpecular = EvreNor.SmileDesign.Config.ColorParams.GetColorDefinition("SmileDesign.Measurement.Label").TypeColor;
                _measurementLabel[i].IsAddedToViewer = true;
                _measurementLabel[i].SerializationDisabled = true;
                _measurementLabel[i].CastShadow = true;
            }

            Update();
        }


        /// <summary>
        /// Any mesh change of any measured part triggers a full recompute. The change flags are
        /// ignored and sendLaterAgainPlease is left unchanged.
        /// </summary>
        protected void OnMeshChanged(ViewerObject objThatChanged, bool MeshCoordinateSystemTransformationChanged, bool VertexPositionDataChanged, bool TriangleIndexDataChanged, int MeshChangeIdentifier, ref bool sendLaterAgainPlease)
        {
            Update();
        }


        /// <summary>
        /// get the visible bounding box
        /// </summary>
        /// <param name="part"></param>
        /// <returns></returns>
        public OBox3 GetVisibleProjectedBB(ViewerObject part)
        {
            // Both branches return a box in the plane spanned by the view Z and right axes. Parts
            // with Outline set also pass the feature-label arguments None and Outline | Overlay.
            if (part.Outline)
                return part.GetBoundingBoxO_XY(
                    _scene.ViewAxisZ,
                       _scene.ViewAxisRight,
                       FeatureLabel.None,
                       FeatureLabel.Outline | FeatureLabel.Overlay
                       );
            else
                return part.GetBoundingBoxO_XY(
                    _scene.ViewAxisZ,
                       _scene.ViewAxisRight
                       );
        }

        /// <summary>
        /// update logic
        /// </summary>
        public void Update()
        {
            // Update runs from the constructor and from event handlers. It exits quietly when the
            // scene is gone or the view or screen matrix cannot be used, which leaves the previous
            // values in place.
            if (_scene == null || _scene.Disposing || _scene.IsDisposed)
                return;

            _viewMatrix = _scene.ViewMatrix;
            _viewMatrixI = _viewMatrix.Inverse();
            if (_viewMatrixI.isNaN_Or_Infinity || _viewMatrixI.isZero)
                return;

            _screenMatrix = _scene.ScreenMatrix;
            _screenMatrixI = _screenMatrix.Inverse();

            // Length of the first row of the inverse screen matrix. Every fixed offset below (tick
            // length 10, label gap 7, font sizes) is multiplied by it, so those sizes follow the
            // screen mapping.
            Double scale = _screenMatrixI.GetRow3(0).Length;

            if (Double.IsNaN(scale) || scale == 0)
                return;

            // _parts[0] is read without a check, so the list must hold at least one part. The
            // boxes of the remaining parts are merged into the first one.
            OBox3 bbox = GetVisibleProjectedBB(_parts[0]);
            Vec3 center = new Vec3();
            for (int i = 1; i < _parts.Count; i++)
                bbox.ExtendBy(GetVisibleProjectedBB(_parts[i]));

            Double minX, maxX, minY, maxY;
            // The extremes start at the box center in view coordinates and then widen over every
            // corner. For corners with view X from -4 to 4.5, Width becomes 8.5.
            center = _scene.ViewMatrix * bbox.Center;
            minX = maxX = center.x;
            minY = maxY = center.y;
            // Subtracting two transformed points cancels the translation, leaving the world-space
            // image of 1000 units along view Z. It is added to every frame point and label
            // position to shift them along that axis.
            var sr = _viewMatrixI * new Vec3(0, 0, 1000) - _viewMatrixI * Vec3.Zero;
            for (int i = 0; i < bbox.Corners.Count; i++)
            {
                Vec3 v = _viewMatrix * bbox.Corners[i];
                minX = Math.Min(minX, v.x);
                minY = Math.Min(minY, v.y);
                maxX = Math.Max(maxX, v.x);
                maxY = Math.Max(maxY, v.y);
            }

            Width = maxX - minX;
            Height = maxY - minY;

            for (int i = 0; i < 4; i++)
            {
                // Bit 0 of i picks maxX and bit 1 picks maxY. The corners are therefore 0
                // (minX,minY), 1 (maxX,minY), 2 (minX,maxY) and 3 (maxX,maxY), all at view depth
                // 190.
                _cornersView[i] = new Vec3((i & 1) > 0 ? maxX : minX, (i & 2) > 0 ? maxY : minY, 190);
                _corners[i] = _viewMatrixI * _cornersView[i];
            }

            _screenRect = Utility.SortBB(new Tuple<Vec3, Vec3>(_scene.ScreenMatrix * _corners[0], _scene.ScreenMatrix * _corners[3]));
            // Points 0 to 2 draw a tick of plus and minus 10 across corner 2. Points 3 to 5 run
            // along the maxY edge to 10 past corner 3 and up 10 from it. Points 6 to 8 go down the
            // maxX edge to corner 1 and draw a horizontal tick there.
            _frame.SetPoint(0, _viewMatrixI * (_cornersView[2] + new Vec3(0 * scale, -10 * scale, 0)) + sr);
            _frame.SetPoint(1, _viewMatrixI * (_cornersView[2] + new Vec3(0 * scale, 10 * scale, 0)) + sr);
            _frame.SetPoint(2, _viewMatrixI * (_cornersView[2] + new Vec3(0 * scale, 0 * scale, 0)) + sr);
            _frame.SetPoint(3, _viewMatrixI * (_cornersView[3] + new Vec3(10 * scale, 0 * scale, 0)) + sr);
            _frame.SetPoint(4, _viewMatrixI * (_cornersView[3] + new Vec3(0 * scale, 0 * scale, 0)) + sr);
            _frame.SetPoint(5, _viewMatrixI * (_cornersView[3] + new Vec3(0 * scale, 10 * scale, 0)) + sr);
            _frame.SetPoint(6, _viewMatrixI * (_cornersView[1] + new Vec3(0 * scale, 0 * scale, 0)) + sr);
            _frame.SetPoint(7, _viewMatrixI * (_cornersView[1] + new Vec3(-10 * scale, 0 * scale, 0)) + sr);
            _frame.SetPoint(8, _viewMatrixI * (_cornersView[1] + new Vec3(10 * scale, 0 * scale, 0)) + sr);

            // The width label sits 7 below the middle of the maxY edge, the height label 7 left of
            // the middle of the maxX edge, and the ratio label 7 below corner 3. Below and left
            // mean negative view Y and X.
            _measurementLabel[0].Location = _viewMatrixI * ((_cornersView[2] + _cornersView[3]) * 0.5 + new Vec3(0, -7 * scale, 0)) + sr;
            _measurementLabel[1].Location = _viewMatrixI * ((_cornersView[1] + _cornersView[3]) * 0.5 + new Vec3(-7 * scale, 0, 0)) + sr;
            _measurementLabel[2].Location = _viewMatrixI * (_cornersView[3] + new Vec3(0, -7 * scale, 0)) + sr;

            _measurementLabel[0].Text = Width.ToString("F2");
            _measurementLabel[1].Text = Height.ToString("F2");
            _measurementLabel[0].VerticalAlignment = 1;
            _measurementLabel[0].HorizontalAlignment = 0.5;
            _measurementLabel[1].VerticalAlignment = 1;
            _measurementLabel[1].HorizontalAlignment = 1;
            _measurementLabel[2].VerticalAlignment = 1;
            _measurementLabel[2].HorizontalAlignment = 0;

            // Multiplies the viewer's DPI scaling factor by 0.96, so a factor of 1.25 gives 1.2.
            // NaN or zero falls back to 1.
            double dpiFactor = _scene.WindowsDPIScalingFactor * 96d / 100d;
            if (Double.IsNaN(dpiFactor) || dpiFactor == 0)
                dpiFactor = 1;

            for (int i = 0; i < 2; i++)
            {
                _measurementLabel[i].FontSize = FontSize * scale * dpiFactor;
                _measurementLabel[i].Visible = true;
            }
            // The ratio is only computed and shown when Width is positive, which avoids a division
            // by zero. With Height 10.2 and Width 8.5 the text is " 1:1.20".
            if (Width > 0)
            {
                _measurementLabel[2].Text = " 1:" + (Height / Width).ToString("F2");
                _measurementLabel[2].FontSize = FontSizeRatio * scale * dpiFactor;
            }
            _measurementLabel[2].Visible = Width > 0;
        }
        /// <summary>
        /// callback if the view was changed
        /// </summary>
        /// <param name="viewer"></param>
        private void OnViewChanged(Viewer viewer)
        {
            Update();
        }

        private bool _disposed;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing && _disposed == false)
            {
                _scene.OnViewerDrawingViewChanged -= new DentalBaseDotNet.OnViewerDrawingViewChangedEvent(OnViewChanged);
                // Removing a newly created delegate works because delegates compare equal by
                // target and method, so it matches the ones added in the constructor and Init.
                _parts.ForEach(part => part.OnMeshChanged -= new DentalBaseDotNet.OnMeshChangedEvent(OnMeshChanged));
                for (int i = 0; i < 3; i++)
                {
                    _measurementLabel[i].Dispose();
                }
                _frame.Dispose();
            }

            // The flag is set even when disposing is false, so a later Dispose(true) skips the
            // cleanup.
            _disposed = true;
        }
    }
}
