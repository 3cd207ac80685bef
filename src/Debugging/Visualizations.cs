/*
 * A debugging extension that draws a tooth part's occlusal and mesial axes, plus a labial axis
 * derived from both, as arrows from the part's centre. Arrow colours depend on the jaw, and the
 * arrows ignore the depth buffer and start hidden. The labial arrow is drawn only when both source
 * axes are valid.
 */
using System.Drawing;
using DentalBaseDotNet;

namespace EvreNor.Debugging;

public static class Visualizations
{
    public static void VisualizeAxes(this ToothPart toothPart, IScene scene, double lengthFactor = 15.0)
    {
        bool isUpper = toothPart.IsUpper ?? false;
        Color upperArrowColorOcclusal = Color.LightBlue;
        Color upperArrowColorMesial = Color.PaleGreen;
        Color upperArrowColorLabial = Color.PaleVioletRed;
        Color lowerArrowColorOcclusal = Color.DarkSlateBlue;
        Color lowerArrowColorMesial = Color.DarkOliveGreen;
        Color lowerArrowColorLabial = Color.DarkRed;
        void VisualizeAxis(Vec3 axis, Color color, string arrowName)
        {
            if (!IsValidAxis(axis))
            {
                return;
            }

            // The axis is already unit length, so the arrow tip lies lengthFactor units (15 by
            // default) from the centre. The scene must be a Viewer or this cast throws.
            ArrowObject arrow = new ArrowObject((Viewer)scene, new LineSegment(toothPart.GetCenter(), toothPart.GetCenter() + axis * lengthFactor))
            {
                DepthBufferEnabled = false
            };
            arrow.SetColorDiffuseAndSpecular(color);

            arrow.VisibilityGroupName = DentalConfig.ConfigBase.Translation["OrthoToothAxesVisualization.GroupSelector.VisibilityGroupName"];
            arrow.NameShort = arrowName;
            // The handler below returns early while the arrow is hidden, so a visibility change on
            // the tooth part alone never reveals it. It only mirrors visibility and opacity onto
            // an arrow that is already shown.
            arrow.Visible = false;

            // toggelable visibility since we are able to regenerate this from the toothpart
            toothPart.OnVisibilityChanged += viewerObject =>
            {
                if (!arrow.Visible) return;

                arrow.Visible = viewerObject.Visible;
                arrow.Opacity = viewerObject.Opacity;
            };
        }

        bool IsValidAxis(Vec3 axis) => !axis.isNaN_Or_Infinity && !axis.isZeroVector;

        Vec3 axisOcclusal = toothPart.AxisOcclusal;
        Vec3 axisMesial = toothPart.AxisMesial;
        // Not sure if that is convenit here. If we want to visualize the axis differently then we need to change
        // extraction or adjust after extraction the orientation of the axis.
        axisOcclusal.Normalize();
        axisMesial.Normalize();

        VisualizeAxis(axisOcclusal, isUpper ? upperArrowColorOcclusal : lowerArrowColorOcclusal, DentalConfig.ConfigBase.Translation.StringFormat("OrthoToothAxesVisualization.GroupSelector.Occlusal.Name", $"({toothPart.ToothNumberStringForDisplay})"));
        VisualizeAxis(axisMesial, isUpper ? upperArrowColorMesial : lowerArrowColorMesial, DentalConfig.ConfigBase.Translation.StringFormat("OrthoToothAxesVisualization.GroupSelector.Mesial.Name", $"({toothPart.ToothNumberStringForDisplay})"));
        if (IsValidAxis(axisOcclusal) && IsValidAxis(axisMesial))
        {
            Vec3 axisLabial = axisMesial.Cross(axisOcclusal);
            // labial axis is flipped for one side of each jaw
            if (((toothPart.IsUpper ?? false) && toothPart.Tooth.ToothNumber < 20)
              || ((toothPart.IsLower ?? false) && toothPart.Tooth.ToothNumber < 40))
            {
                // The labial direction is negated for upper teeth numbered below 20 and lower
                // teeth below 40. For example, tooth 14 flips and tooth 24 does not, while 36
                // flips and 46 does not.
                axisLabial *= -1;
            }
            // Renormalized because the cross product of two unit vectors has the sine of their
            // angle as its length, e.g. 0.5 at 30 degrees.
            axisLabial.Normalize();
            VisualizeAxis(axisLabial, isUpper ? upperArrowColorLabial : lowerArrowColorLabial, DentalConfig.ConfigBase.Translation.StringFormat("OrthoToothAxesVisualization.GroupSelector.Labial.Name", $"({toothPart.ToothNumberStringForDisplay})"));
        }
    }
}
