/*
 * Block-out setting: forbidden (-2), none (-1), default (0) or always (1).
 */
namespace EvreNor;

public enum BlockoutMode
{
    DeactivatedAndForbidden = -2,
    NoBlockout = -1,
    Default = 0,
    Always = 1,
}
