namespace EvreNor;


public enum VirtualGingivaMergeWithToothMode
{
    /// <summary> Compatible with ToothModelBuilder versions before 3.2.4969.53949.16418 </summary>
    DoNotMergeToothWithGingivaUntilOverdentureModeStarted = -2,

    /// <summary>
    /// An unset field holds Default, which sits between the negative members and MergeWithGingiva.
    /// </summary>
    DoNotMergeToothWithGingiva = -1,

    Default = 0,

    MergeWithGingiva = 1,
}
