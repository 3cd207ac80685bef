/*
 * Tooth alignment engine selection; zero means no engine was specified.
 */
namespace EvreNor
{
    public enum ToothAlignmentEngine
    {
        Unspecified = 0,
        GoStd = 1,
        Comprehensive = 2,
        GoPlus = 3,
    }
}
