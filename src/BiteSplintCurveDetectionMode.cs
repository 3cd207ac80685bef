/*
 * How bite splint curves are detected: disabled, default, side points only, or side points with
 * gingiva intersections, optionally buccal only.
 */
namespace EvreNor;

public enum BiteSplintCurveDetectionMode
{
    Disabled = -1,
    Default = 0,
    SidepointsOnly = 1,
    SidepointsAndGingivaIntersectionPoints = 2,
    SidepointsAndGingivaIntersectionPointsBuccalOnly = 3,
}
