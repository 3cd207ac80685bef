/*
 * Minimum gingiva thickness policy: the sign says whether it is enforced, and a magnitude of 2
 * means the user cannot change it.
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
