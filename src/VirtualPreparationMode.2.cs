using System;

namespace EvreNor
{
    /// <summary>
    /// Members are single bits, so they can be combined. For example, IgnoreRestoration |
    /// IgnorePulp equals 3.
    /// </summary>
    [Flags]
    public enum VirtualPreparationMode
    {
        /// <summary>
        /// As 0, Undefined matches every value in a HasFlag check, so test it with equality
        /// instead.
        /// </summary>
        Undefined = 0,

        IgnoreRestoration = 1,

        /// <summary>
        /// The virtual pulp is ignored and not flooded.
        /// </summary>
        IgnorePulp = 2,

        /// <summary>
        /// The preparation it is not blocked out with a cutter from the restoratoin exit border.
        /// </summary>
        DoNotBlockOut = 4,
    }
}
