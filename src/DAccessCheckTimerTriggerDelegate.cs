/*
 * Parameterless callback that returns a nullable bool, so a caller can get true, false or null.
 */
namespace EvreNor
{
    public delegate bool? DAccessCheckTimerTriggerDelegate();
}
