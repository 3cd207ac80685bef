/*
 * Draws a helper line segment in a scene, with an optional semi-transparent plane patch and an
 * optional text label. Positions come from _origin plus _location and _direction taken through
 * _orientation, then through the inverse of _viewOrientation. Update recomputes line endpoints,
 * plane matrix and label position from these fields. The Location and Length setters and
 * SetOrientation only store values, so Update must follow them; Highlight and SetOrigin call it
 * themselves. TransformWithWorld moves the created objects directly and adjusts the view
 * orientation and origin so later updates agree.
 */
using DentalBaseDotNet;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;

namespace EvreNor.SmileDesign.Helpers
{
    public class Plane : IDisposable, IAllMyHelperViewerObjects
    {
        Scene _scene;

        Vec3 _origin;
        /// <summary>
        /// Offset in the local frame of _orientation, added to _origin after the view transform.
        /// </summary>
        Vec3 _location;
        Matrix4 _orientation;
        Matrix4 _viewOrientation;

        PolyLine _line;
        TextObject _label;
        ViewerObject _plane;
        System.Drawing.Color _color;
        Vec3 _direction;
        double _length;
        /// <summary>
        /// Base line width; highlighting draws it at 1.75 times this.
        /// </summary>
        double _width;
        bool _highlight;
        /// <summary>
        /// Read only by CreateViewerObjects, so changing it after construction has no effect.
        /// </summary>
        public bool _createPlane;

        public Plane(Scene scene, Matrix4 viewOrientation, Vec3 origin, Matrix4 orientation, Vec3 location, Vec3 direction, double length, System.Drawing.Color color, bool createPlane=true, double width=2)
        {
            this._scene = scene;
            _origin = origin;
            _orientation = orientation;
            this._viewOrientation = viewOrientation;
            _location = location;
            _color = color;
            _length = length;
            _width = width;
            _direction = direction;
            _createPlane = createPlane;

            CreateViewerObjects();
        }

        /// <summary>
        /// Gathers the line's helper objects plus the label and plane when they exist.
        /// </summary>
        public virtual List<ViewerObject> AllMyHelperViewerObjects
        {
            get
            {
                List<ViewerObject> ret = new List<ViewerObject>();
                if (_line != null)
                    ret.AddRange(_line.AllMyHelperViewerObjects);
                if (_label != null)
                    ret.Add(_label);
                if (_plane != null)
                    ret.Add(_plane);
                return ret;
            }
            
        }

        public bool Visible
        {
            get
            {
              // Read from the line alone; the setter also applies to plane and label.
              return _line.Visible;
            }
            set
            {
                _line.Visible = value;
                if (_plane != null)
                    _plane.Visible = value;
                if (_label != null)
                    _label.Visible = value;
            }
        }

        public double Opacity
        {
            get
            {
                return _line.Opacity;
            }
            set
            {
                // The label's opacity is left unchanged.
                _line.Opacity = value;
                if (_plane != null)
                    _plane.Opacity = value;
            }
        }

        public ColorHSL Color
        {
            get
            {
                return (ColorHSL)_color;
            }
            set
            {
                // Only line and plane take the new color; the label keeps its configured color.
                _color = (System.Drawing.Color)value;

                if (_line != null)
                    _line.Color = (ColorHSL)_color;
                if (_plane != null)
                    _plane.ColorDiffuse = _color;
            }

        }

        public bool Highlight
        {
            get
            {
                return _highlight;
            }

            set
            {
                _highlight = value;
                Update();
            }
        }

        public Vec3 Location
        {
            get
            {
                return _location;
            }

            set
            {
                _location = value;
            }
        }

        public double Length
        {
            get
            {
                return _length;
            }

            set
            {
                _length = value;
            }
        }

        double _labelFontSize = 2;
        public string Label
        {
            set {
                // Null or whitespace removes and disposes the label.
                if (string.IsNullOrWhiteSpace(value))
                {
                    _label?.Dispose();
                    _label = null;
                    return;
                }

                if(_label == null)
                {
                    // A non-positive stored font size falls back to 2; the new label is not
                    // positioned until the next Update.
                    _label = new TextObject(_scene, value, _labelFontSize <= 0 ? 2 : _labelFontSize);
                    _label.ColorDiffuse = Config.ColorParams.GetColorDefinition("SmileDesign.HelperLine.Label")?.TypeColor ?? default;
                    _label.ColorSpecular = _label.ColorDiffuse;
                    _label.IsAddedToViewer = true;
                    _label.SerializationDisabled = true;
                    _label.Visible = true;
                    _label.VerticalAlignment = 0.5;
                    _label.HorizontalAlignment = 0.5;
                    _label.DrawInOverlay = true;
                    _label.CastShadow = true;
                }
                else
                    _label.Text = value;
            }
        }

        public double LabelFontSize
        {
            get => _labelFontSize;
            set
            {
                // Stored even with no label, so a label created later uses it.
                _labelFontSize = value;
                if (_label != null)
                    _label.FontSize = value;
            }
        }

        public virtual double RenderDepthOffsetInWorldUnits
        {
            get
            {
                // Plane value wins over the line's, and 0 is returned when neither exists.
                if (_plane != null)
                    return _plane.RenderDepthOffsetInWorldUnits;
                if (_line != null)
                    return _line.RenderDepthOffsetInWorldUnits;
                return 0;
            }
            set
            {
                if (_plane != null)
                    _plane.RenderDepthOffsetInWorldUnits = value;
                if (_line != null)
                    _line.RenderDepthOffsetInWorldUnits = value;
            }
        }

        public virtual double MouseColliderDepthOffset
        {
            set
            {
                if (_plane != null)
                    _plane.MouseColliderDepthOffset = value;

                if (_line != null)
                    _line.MouseColliderDepthOffset = value;
            }
        }

        public void SetOrigin(Vec3 origin)
        {
            this._origin = origin;
            Update();
        }

        public void SetOrientation(Matrix4 orientation)
        {
            _orientation = orientation;
        }

        public Matrix4 ViewOrientation { get => _viewOrientation; set => _viewOrientation = value; }

        protected Matrix4 GetViewOrientation()
        {
            return _viewOrientation;
        }

        protected Vec3 LineDirection()
        {
            // Normalized direction in the oriented frame, then rotated by the inverse view
            // orientation.
            return GetViewOrientation().Inverse() * (_orientation * _direction).GetNormalized();
        }

        protected Vec3 LineLocation()
        {
            // With identity orientations, origin (1,0,0) and location (0,2,0) give (1,2,0).
            return _origin + GetViewOrientation().Inverse() * (_orientation * _location);
        }

        protected Vec3 PlaneLocation()
        {
            // Shifts the line location backward by half the length along the view orientation's
            // third column; length 20 moves it 10 units.
            return LineLocation() + GetViewOrientation().GetColumn3(2) * Length * -0.5;
        }

        protected Vec3 LabelLocation()
        {
            // Places the label above the line in local y by half the length plus 2; length 20 adds
            // (0,12,0) to _location.
            return this._origin + GetViewOrientation().Inverse() * (_orientation * (_location + new Vec3(0,Length*0.5+2,0) ));
        }


        public void TransformWithWorld(Matrix4 mat)
        {
            // NaN or infinite, zero and identity matrices leave everything unchanged.
            if (mat.isNaN_Or_Infinity || mat.isZero || mat.isIdentity)
                return;
            // Only the direction part updates the view orientation, while the origin takes the
            // full matrix, so LineLocation follows the moved objects.
            _viewOrientation = mat.GetDirMatrix().Inverse() * _viewOrientation;

            _origin = mat * _origin;
            if (_plane != null)
                _plane.Transform(mat);
            _line.TransformWithWorld(mat);
            if (_label != null)
                _label.Transform(mat);


            
        }

        public void Update()
        {
            if (_plane != null)
            {
                Matrix4 mat = Matrix4.Identity;
                // Builds a frame from the line direction x, the world Z axis and their cross
                // product as y.
                Vec3 x = (_orientation * _direction).GetNormalized();
                Vec3 z =  Vec3.AxisZ;
                Vec3 y = x.Cross(z);
                mat.SetColumn(0, x);
                mat.SetColumn(1, y);
                mat.SetColumn(2, z);
                // Scales by half the length and turns 90 degrees about X before applying the frame
                // and the inverse view orientation.
                _plane.MatrixToWorld = Matrix4.Scaling(Length * 0.5) * Matrix4.Rotation(Vec3.AxisX, Math.PI * 0.5) * mat * this._viewOrientation.Inverse();

                _plane.Location = PlaneLocation();
            }

            // A width of 2 becomes 3.5 when highlighted.
            _line.Width = _highlight ? _width*1.75 : _width;
            _line.SetPoint(0, LineLocation() + LineDirection() * _length * 0.5);
            _line.SetPoint(1, LineLocation() + LineDirection() * _length * -0.5);

            _line.Location = LineLocation();
            if (_label != null)
            {
                _label.Location = LabelLocation();
            }
           
        }

        void CreateViewerObjects()
        {
            // Two points are added here because Update only moves points 0 and 1.
            _line = new PolyLine(_scene, _color, _width, false);
            _line.AddPoint(LineLocation() + LineDirection() * _length * 0.5);
            _line.AddPoint(LineLocation() + LineDirection() * _length * -0.5);
            if (_createPlane)
            {
                _plane = MeshFactoryDotNet.CreatePlanePatch(_scene, 10, 10, true, null);
                _plane.MatrixToWorld = GetViewOrientation().Inverse();
                _plane.Location = PlaneLocation();
                _plane.ColorDiffuse = _color;
                _plane.StippleTransparency = false;
                _plane.Opacity = 0.3;
                _plane.SerializationDisabled = true;
                // The patch is kept out of mouse picking and serialization and drawn at 0.3
                // opacity.
                _plane.IsMouseCollider = MouseColliderState.Disabled;
                _plane.NameShort = "HelperPlane";

                _plane.IsAddedToViewer = true;
                _plane.SetRenderEffect("IntersectionLineDepth");
            }

            Update();
        }

        bool _disposed = false;
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Child objects are disposed only on the first disposing call.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (!_disposed)
                {
                    if (_line != null)
                        _line.Dispose();
                    if (_plane != null)
                        _plane.Dispose();
                    if (_label != null)
                        _label.Dispose();

                }
            }
            _disposed = true;
        }
    }
}
