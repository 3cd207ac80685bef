namespace EvreNor
{
    /// <summary>
    /// -1 turns the bottom closure off. Positive values choose which blockout algorithm is used.
    /// </summary>
    public enum WaxupSubstructureScanBottomBlockoutAlgorithm
    {
        /// <summary>
        /// Don't close the waxup on the buttom with a blockout mesh.
        /// </summary>
        None = -1,

        Default = 0,

        NonExactBlockout = 1,

        ExactBlockout = 2,

        VirtualWaxupBottomBlockout = 3,
    }
}
