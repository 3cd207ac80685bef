using System.Drawing;
using DentalBaseDotNet;

namespace EvreNor.SmileDesign;

/// <summary>
/// Creates the spline curves that the smile design helpers (HelperCurve, HelperLipCurve) draw; used there, declared nowhere in src.
/// </summary>
public static class SplineManager
{
    /// <summary>
    /// An editable curve takes clicks (projected onto the image when one is given); a fixed one only draws.
    /// Null without a scene. The helpers keep the control points themselves, so the curve is not serialized with the scene.
    /// </summary>
    public static SplineCurveDrawingInterface InitializeSplineCurve(Scene scene, Image2DPart image, bool editable, Color? color)
    {
        if (scene == null) return null;
        var spline = new SplineCurveDrawingInterface(scene, true, false, 4)
        {
            LineThickness = 3,
            ControlPointRadius = Config.ApplicationSettings.Image2DSplineControlPointRadius,
            ControlPointRadiusNearMouse = Config.ApplicationSettings.Image2DSplineControlPointRadiusNearMouse,
            CurrentClickTargetObjectSingle = image,
            IsActive = editable,
            DisallowAddingOfAnyPointsByClicking = !editable,
            SerializationDisabled = true,
        };
        if (color.HasValue)
            spline.ColorOfLine = color.Value;
        return spline;
    }
}
