/*
 * Whether teeth may connect directly: forbidden, default, or allowed or preferred, each with
 * constraints disabled, enabled or always enforced (values 1 to 6).
 */
namespace EvreNor;

public enum ConnectToothToToothDirectlyMode
{
    Forbidden = -1,
    Default = 0,
    AllowedWithConstraintsDisabled = 1,
    AllowedWithConstraintsEnabled = 2,
    AllowedWithConstraintsAlwaysEnforced = 3,
    PreferedWithConstraintsDisabled = 4,
    PreferedWithConstraintsEnabled = 5,
    PreferedWithConstraintsAlwaysEnforced = 6,
}
