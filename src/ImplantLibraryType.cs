/*
 * Kinds of implant-related library, numbered 0 to 9.
 */
namespace EvreNor
{
    public enum ImplantLibraryType
    {
        CADProsthetic = 0,
        CADProsthetic_Deprecated_DontUse = 1,
        Implant = 2,
        StockAbutment = 3,
        ModelAnalogLibrary = 4,
        PostAndCore = 5,
        Sleeve = 6,
        Fixation = 7,
        SurgicalKit = 8,
        DrillProtocol = 9,
        /// <summary>
        /// Both aliases equal CADProsthetic (0), so a stored 0 cannot show which name was used.
        /// </summary>
        ImplantAbutments = CADProsthetic,
        AbutmentInterface = CADProsthetic,
    }
}
