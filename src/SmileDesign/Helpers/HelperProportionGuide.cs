/*
 * Draws a proportion guide as vertical scene planes placed symmetrically about the helper's
 * center, one pair per guide line, plus a center line and a horizontal baseline.
 * SetProportionGuide rebuilds the plane list in a fixed order, and SetScale then positions, labels
 * and sizes those planes by index, so the two must agree on that order. The scale comes from the
 * inherited _scale, and HideLabels, LabelFontSize and SetWidth all re-run SetScale. Its edit
 * controls are a rotate-only marker and a mirrored, scale-only marker.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using DentalBaseDotNet;
using ProportionGuideLibrary;
using ProportionGuide = EvreNor.SmileDesign.ProportionGuideLibrary.ProportionGuide;

namespace EvreNor.SmileDesign.Helpers
{
    [System.Serializable]
    public class HelperProportionGuide : Helper
    {
        /// <summary>
        /// Current guide; while it is null no planes are built and SetScale skips plane layout.
        /// </summary>
        private ProportionGuide _proportionGuide;
        private bool _hideLabels = false;
        /// <summary>
        /// Font size copied onto each labelled plane during SetScale.
        /// </summary>
        private double _labelFontSize = 2.0;
        public HelperProportionGuide(ProportionGuide proportionGuide, Scene scene, Vec3 center, Matrix4 orientation, Matrix4 viewOrientation, HelperDeleted helperDeleted = null, SyncOrientationMethod sync = null) : base(scene, center, orientation, new Vec3(30, 0, 0), Vec3.Zero, viewOrientation, helperDeleted, sync)
        {
            SetProportionGuide(proportionGuide);
        }
        /// <summary>
        /// Setting this re-runs SetScale, so labels are cleared or restored at once.
        /// </summary>
        public bool HideLabels
        {
            get { return _hideLabels; }
            set 
            { 
                _hideLabels = value;
                SetScale(_scale);
            }
        }
        /// <summary>
        /// Setting this re-runs SetScale so the labelled planes pick up the new size.
        /// </summary>
        public double LabelFontSize
        {
            get { return _labelFontSize; }
            set
            {
                _labelFontSize = value;
                SetScale(_scale);
            }
        }
        protected override ColorHSL Color => new ColorHSL(Config.ColorParams.GetColor("SmileDesign.ProportionGuide.Line"));
        public override string DisplayName
        {
            get
            {
                // Translated base name, followed by the guide's name when a guide is set.
                String displayName = DentalConfig.ConfigBase.Translation["SmileDesign.HelperProportionGuide"];
                if (_proportionGuide != null)
                    displayName += " " + _proportionGuide.Name;
                return displayName;
            }
        }
        public ProportionGuide GetProportionGuide()
        {
            return _proportionGuide;
        }
        public void SetProportionGuide(ProportionGuide proportionGuide)
        {
            // The old planes are disposed and cleared before new ones are built, so planes from a
            // previous guide do not linger.
            _proportionGuide = proportionGuide;
            if (_planes != null)
            {
                foreach (Plane plane in _planes)
                {
                    plane.Dispose();
                }
                _planes.Clear();
            }
            if (_proportionGuide == null)
                return;
            if (_proportionGuide.Lines != null)
            {
                // Plane order matters to SetScale: for guide line i, index 2i is the right-hand
                // plane (+x, labelled) and 2i+1 is the left-hand one (-x), so three lines fill
                // indices 0 to 5.
                foreach (ProportionGuide.Line line in _proportionGuide.Lines)
                {
                    _planes.Add(new Plane(Scene, _viewOrientation, _center, _orientation, new Vec3(0, 0, 0), new Vec3(0, 1, 0), 30, Color, Config.ApplicationSettings.SmileDesignDiplayProjectedLines, 2));
                    _planes.Add(new Plane(Scene, _viewOrientation, _center, _orientation, new Vec3(0, 0, 0), new Vec3(0, 1, 0), 30, Color, Config.ApplicationSettings.SmileDesignDiplayProjectedLines, 2));
                }
            }
            // Index 2n is a center line at the origin, longer (40) than the line planes and never
            // moved by SetScale.
            _planes.Add(new Plane(Scene, _viewOrientation, _center, _orientation, new Vec3(0, 0, 0), new Vec3(0, 1, 0), 40, Color, Config.ApplicationSettings.SmileDesignDiplayProjectedLines, 2));
            // Index 2n+1 is the horizontal baseline along x; SetScale sets its length to span the
            // outermost pair.
            _planes.Add(new Plane(Scene, _viewOrientation, _center, _orientation, new Vec3(0, 0, 0), new Vec3(1, 0, 0), 2, Color, false, 2));
            SetScale(_scale);
            Update();
        }
        protected override void Initialize()
        {
            base.Initialize();
            // Rebuilds the planes from the stored guide once the base has initialized.
            SetProportionGuide(_proportionGuide);
        }
        public override void SetScale(double scale)
        {
            base.SetScale(scale);
            if (_proportionGuide == null) return;
            // Walks the lines in order and places each pair at ±scale·Distance. The right plane's
            // label is the gap to the previous line, not the absolute offset. Example: scale 10
            // with distances 1 and 2.5 gives planes at ±10 and ±25, labelled 10.0 and 15.0.
            int planeIndex = 0;
            double previous = 0;
            if (_proportionGuide.Lines != null)
            {
                foreach (ProportionGuide.Line line in _proportionGuide.Lines)
                {
                    double linePosition = scale * line.Distance;
                    _planes[planeIndex].Location = new Vec3(linePosition, 0, 0);
                    _planes[planeIndex].LabelFontSize = _labelFontSize;
                    _planes[planeIndex++].Label = (_hideLabels  ? null : (linePosition - previous).ToString("F1"));
                    _planes[planeIndex++].Location = new Vec3(-linePosition, 0, 0);
                    previous = linePosition;
                }
            }
            // After the loop planeIndex is 2n, so planeIndex+1 is the baseline. It covers both
            // outermost planes plus 10 beyond each side, e.g. 25·2+20 = 70.
            _planes[planeIndex + 1].Length = previous * 2 + 20;
            Update();
        }
        public void SetWidth(double width)
        {
            if (_proportionGuide == null || _proportionGuide.Lines == null) return;
            double currentWidth = GetWidth();
            // Rescales proportionally: the new scale is the old one times requested width over
            // current width. Example: _scale 10 with a largest distance of 2.5 gives width 50, and
            // asking for 60 yields scale 12.
            double scale = _scale * width / currentWidth;
            SetScale(scale);
        }
        public double GetWidth()
        {
            // Full span between the outermost left and right planes: twice the largest distance
            // times the scale.
            return _proportionGuide == null ? 0 : _scale * 2 * _proportionGuide.Lines.Select(line => line.Distance).Max();
        }
        public override Vec3 OrientationControlLocation()
        {
            // The control direction is multiplied by _scale, so the marker moves outward as the
            // guide grows; it is then mapped out of the view orientation and offset from the
            // center.
            Vec3 loc = _orientation * _rotationControlDirection * _scale;
            return _center + GetViewOrientation().Inverse() * loc;
        }
        public override Vec3 OrientationControl2Location()
        {
            // Mirrors the first control through the center by negating its direction, instead of
            // using a separate second direction.
            Vec3 loc = _orientation * -_rotationControlDirection * _scale;
            return _center + GetViewOrientation().Inverse() * loc;
        }
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
        protected override void UpdateVisibility()
        {
            base.UpdateVisibility();
        }
        protected override bool CanScale(Marker marker = null)
        {
            // The rotation marker only rotates; every other marker may scale.
            if (marker == _rotationControl)
                return false;
            return true;
        }
        public override void InitializeEditControls(Marker.MarkerDeleted markerDelete = null)
        {
            base.InitializeEditControls();
            Marker.MarkerDeleted markerDeleted = null;
            if (_helperDeleted != null)
                markerDeleted = new Marker.MarkerDeleted(MarkerDelete);

            // Markers are created once and re-enabled on later calls. Deletion callbacks are wired
            // only when the helper has a deletion handler.
            if (_rotationControl == null)
                _rotationControl = new RotationalMarker(Scene, OrientationControlLocation(), _center, Color, RotationMoved, markerDeleted, Hover);
            else _rotationControl.ReEnableFreeforming();
            if (_rotationControl2 == null)
                _rotationControl2 = new RotationalScaleMarker(this.Scene, this.OrientationControl2Location(), _center, this.Color, Rotation2Moved, markerDeleted, Hover);
            else _rotationControl2.ReEnableFreeforming();
            // Splits the roles: the first marker rotates only, and the second, drawn with the
            // scale mesh, scales only.
            _rotationControl2ScaleOnly = true;
            _rotationControlRotationOnly = true;
            _rotationControl2.MeshFile = MeshMarker.LibraryMeshes.Scale;
        }
        public List<double> GetPlaneLocations()
        {
            // Right-hand offsets of each line at the current scale, in guide order; the list is
            // empty when no guide is set.
            List<double> locations = new List<double>();
            if (_proportionGuide == null)
                return locations;
            foreach (ProportionGuide.Line line in _proportionGuide.Lines)
            {
                locations.Add(line.Distance * _scale);
            }
            return locations;
        }
        public Vec3 FrontVector
        {
           // Negated local z axis of the orientation.
           get => -(_orientation * new Vec3(0, 0, 1));
        }
    }
}
