/*
 * How tooth pockets in a prosthetic base relate to its bottom: trimmed, crossing it, cut out,
 * stopping at it, or trimming teeth without pockets.
 */
namespace EvreNor
{
    public enum ProstheticBaseToothPocketMode
    {
        Default = 0,
        BottomOffsetTrimsToothPockets = 1,
        ToothPocketsCanGoBelowBottom = 2,
        ToothPocketsCutOutBottom = 3,
        ToothPocketsCanGoBelowBottomBothSides = 4,
        ToothPocketsStopOnBottom = 5,
        ToothPocketsTrimTeethOnBottomButDontCreatePockets = 6,
    }
}
