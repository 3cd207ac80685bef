/*
 * Contract for aiming a scene's camera at jaw tooth parts: a top view of one part, front, tilted
 * front and back views of an upper and lower jaw, each oriented by up and right axes, and zooming
 * to a list of parts.
 */
using DentalBaseDotNet;
namespace EvreNor
{
    public interface ISetViewOnJawToothPartService
    {
        void SetTopView(Scene scene, ToothPart part, Vec3 axisUp, Vec3 axisRight);
        void SetFrontView(Scene scene, ToothPart upperJaw, ToothPart lowerJaw, Vec3 axisUp, Vec3 axisRight);
        void SetTiltedFrontView(Scene scene, ToothPart upperJaw, ToothPart lowerJaw, Vec3 axisUp, Vec3 axisRight, double angleRotateAroundRightAxisInRad);
        void SetBackView(Scene scene, ToothPart upperJaw, ToothPart lowerJaw, Vec3 axisUp, Vec3 axisRight);
        void SetViewAxes(Scene scene, Vec3[] axes);
        void ZoomToObjects(Scene scene, System.Collections.Generic.List<ToothPart> toothParts);
    }
}
