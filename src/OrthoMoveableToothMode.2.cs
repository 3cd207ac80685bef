/*
 * Levels of ortho tooth movability, from never movable to must be moved; two of the values add a
 * molar 6+ condition.
 */
namespace EvreNor
{
    public enum OrthoMoveableToothMode
    {
        NotMovableAtAllIfMolar6Plus = -26,
        NotMovableByDefaultIfMolar6Plus = -16,
        NotMoveableAtAll = -2,
        NotMovableByDefault = -1,
        Default = 0,
        MovableByDefault = 1,
        MustBeMoved = 2,
    }
}
