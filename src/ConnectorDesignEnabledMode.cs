/*
 * Where connector design is offered: forbidden, expert mode only, default, wizard, or wizard
 * enforced.
 */
namespace EvreNor;

public enum ConnectorDesignEnabledMode
{
    Forbidden = -2,
    ExpertModeOnly = -1,
    Default = 0,
    Wizard = 1,
    WizardEnforced = 2,
}
