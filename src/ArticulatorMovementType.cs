/*
 * Movement kinds are numbered implicitly: the articulator movements take 0 to 3,
 * JawMovementPathData_LowerJaw reuses 4, and the members after it run from 5 to 8.
 */
namespace EvreNor;

public enum ArticulatorMovementType
{
    Protrusion = 0,
    Laterotrusion_Right,
    Laterotrusion_Left,
    Retrusion,
    MovementType_NonArticulator,
    JawMovementPathData_LowerJaw = MovementType_NonArticulator,
    JawMovementPathData_UpperJaw,
    Articulator_LowerJaw,
    Articulator_UpperJaw,
    MovementType_Invalid,
}
