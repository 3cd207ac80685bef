/*
 * Special tooth library entries: default, unknown library, or copied segmented teeth, with an
 * ortho variant.
 */
namespace EvreNor
{
    public enum ToothLibrarySpecialEntryType
    {
        Default = 0,
        UnknownLibrary = 1,
        CopySegmentedTeeth = 2,
        CopySegmentedTeethOrtho = 3,
    }
}
