namespace EvreNor
{
    /// <summary>
    /// Each value covers matching variants of milling, printing and the social process.
    /// </summary>
    public enum ProstheticProductionProcess
    {
        Invalid = -1,

        Default = 0,
        Standard = 1,//Milling-Standard, Printing-Standard, or Social-Standard
        Oversize = 2,//Milling-Oversize, Printing-OversizeAndFinePressing, or Social-Oversize
        WithProductionBlank = 3,//Milling-StandardWithProductionBlank or Social-StandardWithProductionBlank
    }
}
