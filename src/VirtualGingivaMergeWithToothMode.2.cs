/*
 * Merge settings in which negative values do not merge and zero is Default.
 */
namespace EvreNor
{
    public enum VirtualGingivaMergeWithToothMode
    {
        DoNotMergeToothWithGingivaUntilOverdentureModeStarted = -2,

        DoNotMergeToothWithGingiva = -1,

        Default = 0,

        MergeWithGingiva = 1
    }
}
