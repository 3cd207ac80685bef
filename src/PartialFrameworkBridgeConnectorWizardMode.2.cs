/*
 * When the bridge connector step may run relative to the overdenture start; values 2 and 3 add
 * virtual gingiva conditions.
 */
namespace EvreNor
{
    public enum PartialFrameworkBridgeConnectorWizardMode
    {
        Forbidden = -2,
        OnlyAfterStartOverdenture = -1,
        Default = 0,
        AllowBeforeStartOverdenture = 1,
        AllowBeforeStartOverdentureWhenVirtualGingivaIsPresent = 2,
        AllowBeforeStartOverdentureWhenVirtualGingivaIsPresentOrPlannedInWizard = 3,
    }
}
