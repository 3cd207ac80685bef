/*
 * Milling compensation on the connector bottom, from forbidden (-2) to enforced (2).
 */
namespace EvreNor;

public enum ConnectorShapeMillingCompensationOnBottomMode
{
    DeactivatedAndForbidden = -2,
    Deactivated = -1,
    Default = 0,
    Activated = 1,
    ActivatedEnforced = 2,
}
