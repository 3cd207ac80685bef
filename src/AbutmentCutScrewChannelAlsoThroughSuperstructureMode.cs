/*
 * Five-level setting for cutting the screw channel through the superstructure, running from
 * Forbidden (-2) to Always (2).
 */
namespace EvreNor;

public enum AbutmentCutScrewChannelAlsoThroughSuperstructureMode
{
    Forbidden = -2,
    DisabledByDefault = -1,
    Default = 0,
    EnabledByDefault = 1,
    Always = 2,
}
