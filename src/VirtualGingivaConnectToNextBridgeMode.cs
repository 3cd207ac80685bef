/*
 * Lists how a virtual gingiva design connects to neighbouring teeth. Negative values are the
 * do-not-connect modes, Default is 0, and 1 to 6 connect to the next tooth, the previous one or
 * either, some only when reconstruction types match. No member holds 7 to 9.
 */
namespace EvreNor;

public enum VirtualGingivaConnectToNextBridgeMode
{
    DoNotConnectToNextOrPrevTooth = -3,

    /// <summary> Compatible with ToothModelBuilder versions before 3.3.1269.24205 </summary>
    DoNotConnectToPrevTooth = -2,

    /// <summary> Compatible with ToothModelBuilder versions before 3.3.1269.24205 </summary>
    DoNotConnectToNextTooth = -1,

    Default = 0,

    ConnectToNextTooth = 1,
    ConnectToPrevTooth = 2,
    ConnectToNextOrPrevTooth = 3,
    ConnnectToPrevToothIfReconstructionTypeMatches = 4,
    ConnnectToNextToothIfReconstructionTypeMatches = 5,
    ConnnectToNextOrPrevToothIfReconstructionTypeMatches = 6,

    ConnectToNextOrPrevToothIfTheValueIsEqualStart = 10,

    ConnectToNextOrPrevToothIfTheValueIsEqualIgnoreMissingToothNumbersIfGreaterThanThis = 999,
}
