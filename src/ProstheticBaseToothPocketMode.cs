/*
 * How tooth pockets meet the base bottom: trimmed by an offset, below it on one or both sides, cut
 * out, stopped on it, or teeth trimmed without pockets.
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
