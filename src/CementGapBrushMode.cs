/*
 * Cement gap brush setting that defines only Forbidden (-2) and Default (0).
 */
namespace EvreNor;

public enum CementGapBrushMode
{
    Forbidden = -2,
    Default = 0,
}
