/*
 * Minimum gingiva thickness setting: the sign picks off or on, and a magnitude of 2 keeps the user
 * from changing it.
 */
namespace EvreNor
{
    public enum MinThicknessGingivaDesignMode
    {
        DoNotEnforceMinimumThicknessAndUserCanNotActivateIt = -2,
        DoNotEnforceMinimumThicknessButUserCanActivateIt = -1,
        Default = 0,
        EnforceMinimumThicknessButUserCanDeactivateIt = 1,
        EnforceMinimumThicknessAndUserCannotDeactivateIt = 2,
    }
}
