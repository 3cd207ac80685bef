/*
 * Kinds of implant library content. Values are implicit and count up from 0, so inserting a member
 * renumbers every member after it.
 */
namespace EvreNor
{
    public enum ImplantLibraryType
    {
        CADProsthetic,
        CADProsthetic_Deprecated_DontUse,
        Implant,
        StockAbutment,
        ModelAnalogLibrary,
        PostAndCore,
        Sleeve,
        Fixation,
        SurgicalKit,
        DrillProtocol,
    }
}
