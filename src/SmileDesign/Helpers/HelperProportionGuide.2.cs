/*
 * Draws a proportion guide as a set of planes around a center. Each guide line gets a pair of
 * planes, mirrored at plus and minus its scaled distance, and two more planes follow: a long one
 * along Y and a short cross plane along X. SetProportionGuide rebuilds that plane list, and
 * SetScale then positions the planes, writes the spacing labels and stretches the cross plane, so
 * the list layout made by the first must match the indexing done by the second. Changing label
 * visibility or font size re-runs SetScale so the labels are rewritten. Two edit markers sit on
 * opposite sides of the center: one only rotates and the other only scales.
 */
using DentalConfig;
using System.Collections.Generic;
using DentalBaseDotNet;
using ProportionGuideLibrary;
using System.Windows.Forms;

using DialogResult = System.Windows.Forms.DialogResult;
using MessageBox = System.Windows.Forms.MessageBox;

namespace EvreNor.SmileDesign.Helpers
{
    [System.Serializable()]
    public class HelperProportionGuide : Helper
    {
        private ProportionGuide _proportionGuide;
        private bool _hideLabels;
        private double _labelFontSize = 2;
        /// <summary>
        /// The base receives (30, 0, 0) as the rotation control direction and a zero vector for the
        /// second control, whose location here is computed from the negated first direction
        /// instead.
        /// </summary>
        public HelperProportionGuide(ProportionGuide proportionGuide, Scene scene, Vec3 center, Matrix4 orientation, Matrix4 viewOrientation, HelperDeleted helperDeleted = null, SyncOrientationMethod sync = null) :
        base(scene, center, orientation, new Vec3(30, 0, 0), Vec3.Zero, viewOrientation, helperDeleted, sync)
        {
            SetProportionGuide(proportionGuide);
        }
        public bool HideLabels
        {           
            get => _hideLabels;
            set 
            {
                _hideLabels = value;
                // Labels are only written inside SetScale, so the current scale is reapplied to
                // show or hide them.
                SetScale(_scale);
            }
        }
        public double LabelFontSize 
        {
            get => _labelFontSize;
            set
            {
                _labelFontSize = value;
                // The font size reaches the planes only inside SetScale, and only the labelled
                // positive-side planes get it.
                SetScale(_scale);
            }
        }
        protected override DentalBaseDotNet.ColorHSL Color
        {
            get
            {
                // Read from configuration on every access, so planes built later pick up the
                // current line color.
                return new ColorHSL(DentalConfig.Config.ColorParams.GetColor("SmileDesign.ProportionGuide.Line"));
            }           
        }
        /// <summary>
        /// Without a guide only the translated title is shown; otherwise a space and the guide name
        /// follow it.
        /// </summary>
        public override string DisplayName => ConfigBase.Translation["SmileDesign.HelperProportionGuide"] + (_proportionGuide == null? "":" " + _proportionGuide.Name); 
        public ProportionGuide GetProportionGuide()
        {
            return _proportionGuide;
        }
        public void SetProportionGuide(ProportionGuide proportionGuide)
        {
            _proportionGuide = proportionGuide;
            // Old planes are disposed and removed from the list, so new planes start at index zero.
            if (_planes != null)
            {
                foreach (var item in _planes)
                    item.Dispose();
                _planes.Clear();
            }
            if (_proportionGuide == null)
                return;
            // Each line gets two consecutive planes: SetScale places and labels the first on the
            // positive side and mirrors the second to the negative side.
            if (_proportionGuide.Lines != null)
                foreach (var line in _proportionGuide.Lines)
                {
                    _planes.Add(new Plane(Scene, _viewOrientation, _center, _orientation, new Vec3(0, 0, 0), new Vec3(0, 1, 0), 30, Color, Config.ApplicationSettings.SmileDesignDiplayProjectedLines));
                    _planes.Add(new Plane(Scene, _viewOrientation, _center, _orientation, new Vec3(0, 0, 0), new Vec3(0, 1, 0), 30, Color, Config.ApplicationSettings.SmileDesignDiplayProjectedLines));
                }
            // The two trailing planes come after all line pairs: a vertical plane of length 40,
            // then a plane along X of length 2 without projected display, whose length SetScale
            // replaces.
            _planes.Add(new Plane(Scene, _viewOrientation, _center, _orientation, new Vec3(0, 0, 0), new Vec3(0, 1, 0), 40, Color, Config.ApplicationSettings.SmileDesignDiplayProjectedLines));
            _planes.Add(new Plane(Scene, _viewOrientation, _center, _orientation, new Vec3(0, 0, 0), new Vec3(1, 0, 0), 2, Color, false));
            SetScale(_scale);
            Update();
        }
        protected override void Initialize()
        {
            base.Initialize();
            // Rebuilds the planes for the current guide on top of the freshly initialized base
            // state.
            SetProportionGuide(_proportionGuide);
        }
        public override void SetScale(double scale)
        {
            base.SetScale(scale);
            if (_proportionGuide == null)
                return;            
            // index walks the plane list two planes per line, matching the pairs added in
            // SetProportionGuide.
            int index = 0;
            double prevDistance = 0;
            if (_proportionGuide.Lines != null)
                foreach (var line in _proportionGuide.Lines)
                {
                    double d = scale * line.Distance;
                    _planes[index].Location = new Vec3(d, 0, 0);                    
                    _planes[index].LabelFontSize = _labelFontSize;
                    // The label is the gap to the previous line, not the absolute distance:
                    // distances 4 and 7 at scale 2 give planes at 8 and 14 labelled 8.0 and 6.0.
                    _planes[index++].Label = _hideLabels ? null : (d - prevDistance).ToString("F1") ;
                    _planes[index++].Location = new Vec3(-d, 0, 0);
                    prevDistance = d;
                }
            // After the loop index points at the vertical plane, so index + 1 is the cross plane;
            // it spans both outermost lines plus 10 on each side, 48 for an outermost distance of
            // 14, or 20 when there are no lines.
            _planes[index + 1].Length = prevDistance*2 + 20;
        }
        public override DentalBaseDotNet.Vec3 OrientationControlLocation()
        {
            // The control offset is scaled with the guide and turned by the helper orientation,
            // then mapped out of view space by the inverse view orientation and placed relative to
            // the center.
            Vec3 vec = _orientation * _rotationControlDirection * _scale;
            return _center + GetViewOrientation().Inverse() * vec;
        }
        public override DentalBaseDotNet.Vec3 OrientationControl2Location()
        {
            // Same as the first control, but on the opposite side of the center.
            Vec3 vec = _orientation * -_rotationControlDirection * _scale;
            return _center + GetViewOrientation().Inverse() * vec;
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
            // The rotation control never scales the guide; every other marker may.
            if (marker == _rotationControl)
                return false;
            return true;
        }
        public override void InitializeEditControls(Marker.MarkerDeleted markerDelete = null)
        {
            base.InitializeEditControls(null);
            Marker.MarkerDeleted markerDeleted = null;
            // Markers get a delete callback only when the helper itself has one.
            if (_helperDeleted != null)
                markerDeleted = MarkerDelete;
            if (_rotationControl == null)
                _rotationControl = new RotationalMarker(Scene, OrientationControlLocation(), _center,
                    Color, RotationMoved, markerDeleted, Hover);
            else
                _rotationControl.ReEnableFreeforming();
            if (_rotationControl2 == null)            
                _rotationControl2 = new RotationalScaleMarker(Scene, OrientationControl2Location(), _center,
                    Color, Rotation2Moved, markerDeleted, Hover);
            else
                _rotationControl2.ReEnableFreeforming();
            // The second control, shown with the scale mesh, only scales; the first only rotates.
            _rotationControl2ScaleOnly = true;
            _rotationControlRotationOnly = true;
            _rotationControl2.MeshFile = MeshMarker.LibraryMeshes.Scale;
        }
        public List<double> GetPlaneLocations()
        {
            List<double> locations = new();
            // An empty list is returned when there is no guide or it has no lines.
            if (_proportionGuide == null || _proportionGuide.Lines == null)
                return locations;
            foreach (var item in _proportionGuide.Lines)
            {
                // Only the positive-side distances are returned, one per line, scaled by the
                // current scale.
                locations.Add(item.Distance*_scale);
            }
            return locations;
        }
        /// <summary>
        /// The helper orientation's Z axis, negated.
        /// </summary>
        public DentalBaseDotNet.Vec3 FrontVector =>  -(_orientation * new Vec3(0, 0, 1));
    }
}
