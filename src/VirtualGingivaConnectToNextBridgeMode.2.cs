namespace EvreNor
{
    public enum VirtualGingivaConnectToNextBridgeMode
    {
        /// <summary>
        /// Negative values exclude connections and positive values force or allow them, so a sign
        /// check tells the two groups apart. -3 excludes both neighbours, -2 only the previous one
        /// and -1 only the next one.
        /// </summary>
        DoNotConnectToNextOrPrevTooth = -3,

        DoNotConnectToPrevTooth = -2,

        DoNotConnectToNextTooth = -1,

        /// <summary>
        /// Standard configuration, which does nothing.
        /// </summary>
        Default = 0,


        /// <summary>
        /// Always connect to the next tooth. Also when the next gap is greater.
        /// </summary>
        ConnectToNextTooth = 1,

        /// <summary>
        /// Always connect to the previous tooth. Also when the previous gap is greater.
        /// </summary>
        ConnectToPrevTooth = 2,

        /// <summary>
        /// Always connect to the next or the previous tooth. Also when the respective gap is greater.
        /// </summary>
        ConnectToNextOrPrevTooth = 3,

        /// <summary>
        /// Connect to the previous tooth if both teeth have the same reconstruction type.
        /// </summary>
        ConnnectToPrevToothIfReconstructionTypeMatches = 4,

        /// <summary>
        /// Connect to the next tooth if both teeth have the same reconstruction type.
        /// </summary>
        ConnnectToNextToothIfReconstructionTypeMatches = 5,

        /// <summary>
        /// Connect to the next or the previous tooth if both teeth have the same reconstruction type.
        /// </summary>
        ConnnectToNextOrPrevToothIfReconstructionTypeMatches = 6,

        /// <summary>
        /// Values from 10 upwards form an open range rather than single options. The code that
        /// reads the setting decides how a value such as 12 is compared.
        /// </summary>
        ConnectToNextOrPrevToothIfTheValueIsEqualStart = 10,

        /// <summary>
        /// Values above this limit change the comparison so that missing tooth numbers are ignored.
        /// New numbered options must stay below 999 or they fall into that behaviour.
        /// </summary>
        ConnectToNextOrPrevToothIfTheValueIsEqualIgnoreMissingToothNumbersIfGreaterThanThis = 999
    }
}
