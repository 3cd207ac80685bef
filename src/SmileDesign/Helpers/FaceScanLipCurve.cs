/*
 * Wraps an interactive spline as a scene object that draws a lip curve over a target object,
 * holding the points it adds to the top height of the target's bounding box. The constructor
 * styles the spline and subscribes to its events. The add-point handler sets each proposed point's
 * y to that height, adds it itself and cancels the default placement. SetEditable switches mouse
 * picking and control-point display together.
 */
using DentalBaseDotNet;
using System;
using System.Drawing;

namespace EvreNor.SmileDesign.Helpers
{
    [Serializable]
    public class FaceScanLipCurve: ViewerObject
    {
        /// <summary>
        /// Excluded from serialization; only the constructor creates it.
        /// </summary>
        [NonSerialized]
        protected SplineCurveDrawingInterface _spline;
        /// <summary>
        /// Y of the target's bounding-box maximum, read once in the constructor, so later changes
        /// to the target do not update it.
        /// </summary>
        double yPosition;

        public FaceScanLipCurve(Scene scene, ViewerObject targetObject) : base(scene)
        {
            yPosition = targetObject.BoundingBox.Max.y;
            _spline = new SplineCurveDrawingInterface(scene, true, false, 4);
            _spline.LineThickness = 3;
            _spline.ControlPointRadius = Config.ApplicationSettings.Image2DSplineControlPointRadius;
            _spline.ControlPointRadiusNearMouse = Config.ApplicationSettings.Image2DSplineControlPointRadiusNearMouse;
            _spline.CurrentClickTargetObjectSingle = targetObject;

            _spline.ColorOfErrors = Config.ColorParams.GetColorDefinition("SmileDesign.LipCurve.Line").TypeColor;
            _spline.ColorOfControlPoints = Color.Red;
            _spline.ColorOfLine = Config.ColorParams.GetColorDefinition("SmileDesign.LipCurve.Line").TypeColor;
            _spline.Viewer.PolygonSelectionMode = PolygonSelectionMode.PositionQuad;

            _spline.IsActive = true;
            _spline.Visible = true;

            _spline.OnSplineCurveDrawingInterfaceChangedControlPoint += Spline_OnSplineCurveDrawingInterfaceChangedControlPoint;
            _spline.OnSplineCurveDrawingInterfaceAddControlPoint += Spline_OnSplineCurveDrawingInterfaceAddControlPoint;
        }

        private void Spline_OnSplineCurveDrawingInterfaceAddControlPoint(SplineCurveDrawingInterface drawInterface, int controlPointID, Vec3 position, bool beforePointWasSet, ref bool doNotSetThisPoint)
        {
            // Gives every added point the same height, e.g. a point proposed at y = 2.5 with
            // yPosition 10 is added at y = 10.
            position.y = yPosition;
            drawInterface.AddControlPoint(position, _spline.Viewer.ViewAxisZ);
            // Set after adding, so the interface does not also place the unadjusted point.
            doNotSetThisPoint = true;
        }

        private void Spline_OnSplineCurveDrawingInterfaceChangedControlPoint(SplineCurveDrawingInterface drawInterface, int controlPointID, ControlPointEventType eventType)
        {
        }

        public void AddPoint(Vec3 location, Vec3 viewAxisZ)
        {
            _spline.AddControlPoint(location, viewAxisZ);
        }

        public void SetEditable(bool editable)
        {
            // When not editable, the mouse no longer hits the curve and its control points are
            // hidden.
            _spline.IsMouseCollider = editable ? MouseColliderState.CheckTriangle : MouseColliderState.None;
            _spline.HideControlPoints = !editable;
        }
    }
}
