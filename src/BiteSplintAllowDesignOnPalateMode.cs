/*
 * Palate design for bite splints: Forbidden (-2), Disabled, Enabled or Enforced (2).
 */
namespace EvreNor;

public enum BiteSplintAllowDesignOnPalateMode
{
    Forbidden = -2,
    Disabled = 0,
    Enabled = 1,
    Enforced = 2,
}
