/*
 * How partial CAD starts: forbidden, manual only, default, wizard, or required wizard.
 */
namespace EvreNor
{
    public enum PartialFrameworkPartialCADStartMode
    {
        Forbidden = -2,
        OnlyManually = -1,
        Default = 0,
        Wizard = 1,
        WizardRequired = 2,
    }
}
