/*
 * Where nesting production is shown: hidden, expert mode only, default, or wizard.
 */
namespace EvreNor
{
    public enum NestingProductionMode
    {
        HideNestingProductionCompletely = -2,
        OnlyInExpertMode = -1,
        Default = 0,
        InWizard = 1,
    }
}
