// Stand-in for the maker's DentalConfig assembly, type DentalConfig.Utils.CloseHoleType.
namespace DentalConfig.Utils;

// Which holes of a mesh a close-holes operation fills, and how.
[Flags]
public enum CloseHoleType
{
    DO_NOT_CLOSE_OPEN_HOLES = 0,
    FillAndColor_Big = 1,
    FillAndColor_ExtraHuge = 2,
    UseAreaOfTriangleAsMinCircleArea_FixTrisItersectingWithBogdingBoxSidePlane = 4,
    MaxHoleSize = 8,
    ALL = 16,
}
