/*
 * Three-state bite template setting: disabled (-1), default (0), enabled (1).
 */
namespace EvreNor
{
    public enum ProstheticBiteTemplateMode
    {
        Disabled = -1,
        Default = 0,
        Enabled = 1,
    }
}
