/*
 * Predefined bar profile cross-sections: Custom is -1, the simple geometric shapes are 1 to 7, and
 * the named designs sit in numbered blocks (100s, 200s, 500s, 600s and 1000).
 */
using System;

namespace EvreNor;

[Serializable]
public enum BarProfileStandardType
{
    Custom = -1,
    Undefined = 0,
    Simple = 1,
    Circular = 2,
    Ellipsoidal = 3,
    Square = 4,
    Rectangle = 5,
    SquareWithRoundCorners = 6,
    RectangleWithRoundCorners = 7,
    H = 100,
    HTest1 = 101,
    DU = 200,
    DY = 201,
    PrimaryBar = 501,
    Canada = 510,
    HybridDesign1 = 600,
    HybridDesign2 = 601,
    BoltDesign = 1000,
}
