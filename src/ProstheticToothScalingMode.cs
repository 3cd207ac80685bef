namespace EvreNor
{
    public enum ProstheticToothScalingMode
    {
        Forbidden = -1,
        Default = 0,
        Always = 1, // only for big products, where scaling is not optional -> Lower Bar
        /// <summary>
        /// Optional (2) ranks above Always (1) numerically, so never treat a larger value as
        /// stronger.
        /// </summary>
        Optional = 2,
        Undefined = -2,
    }
}
