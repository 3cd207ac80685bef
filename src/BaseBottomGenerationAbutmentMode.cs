/*
 * Five-level setting for base bottom generation on abutments, running from Forbidden (-2) to
 * Always (2).
 */
namespace EvreNor;

public enum BaseBottomGenerationAbutmentMode
{
    Forbidden = -2,
    DisabledByDefault = -1,
    Default = 0,
    EnabledByDefault = 1,
    Always = 2,
}
