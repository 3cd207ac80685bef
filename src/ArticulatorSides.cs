/*
 * Side of the articulator: Left (0), Right (1) or None (2).
 */
using System;

namespace EvreNor;

[Serializable]
public enum ArticulatorSides
{
    Left,
    Right,
    None
}
