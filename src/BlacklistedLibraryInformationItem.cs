/*
 * Describes one reported library for display and converts implant library kinds into its own
 * LibraryTypes values.
 */
namespace EvreNor;

/// <summary>
/// One blacklisted or unsigned library found in a scene: its display text, the teeth using it and its kind.
/// </summary>
public partial class BlacklistedLibraryInformationItem
{
    public BlacklistedLibraryInformationItem() { }

    public string LibraryDisplayInformation { get; set; }

    /// <summary>
    /// Starts as an empty list so callers can add teeth without a null check.
    /// </summary>
    public List<Tooth> Teeth { get; set; } = new List<Tooth>();

    public LibraryTypes LibraryType { get; set; }

    /// <summary>
    /// Maps by case, for example ModelAnalogLibrary gives ModelAnalog; any ImplantLibraryType value
    /// not listed falls through to Abutment.
    /// </summary>
    public static LibraryTypes Match(ImplantLibraryType libraryType)
    {
        switch (libraryType)
        {
            case ImplantLibraryType.Implant: return LibraryTypes.Implant;
            case ImplantLibraryType.StockAbutment: return LibraryTypes.StockAbutment;
            case ImplantLibraryType.ModelAnalogLibrary: return LibraryTypes.ModelAnalog;
            case ImplantLibraryType.PostAndCore: return LibraryTypes.PostAndCore;
            case ImplantLibraryType.Sleeve: return LibraryTypes.Sleeve;
            case ImplantLibraryType.Fixation: return LibraryTypes.Fixation;
            case ImplantLibraryType.SurgicalKit: return LibraryTypes.SurgicalKit;
            case ImplantLibraryType.DrillProtocol: return LibraryTypes.DrillProtocol;
            default: return LibraryTypes.Abutment;
        }
    }
}
