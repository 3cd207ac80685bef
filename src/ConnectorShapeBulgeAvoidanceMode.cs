/*
 * Bulge avoidance on the connector shape: on the bottom, on the top, or on both in either order.
 */
namespace EvreNor;

public enum ConnectorShapeBulgeAvoidanceMode
{
    Default = 0,
    AvoidBulgeOnBottom = 1,
    AvoidBulgeOnTop = 2,
    AvoidBulgeOnBottomAndThenTop = 3,
    AvoidBulgeOnTopAndThenBottom = 4,
}
