/*
 * Minimum distance from the connector bottom to the scan data, from forbidden (-2) to enforced
 * (2).
 */
namespace EvreNor;

public enum ConnectorMinimumDistanceToScanDataOnBottomMode
{
    DeactivatedAndForbidden = -2,
    Deactivated = -1,
    Default = 0,
    Activated = 1,
    ActivatedEnforced = 2,
}
