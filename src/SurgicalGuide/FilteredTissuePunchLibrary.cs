/*
 * Splits tissue punches into three selection levels, each with a keyword and a display name: kit,
 * then diameter, then length.
 */
using DentalConfig.GenericLibrary;

namespace EvreNor.SurgicalGuide;

/// <summary>
/// Tissue punches offered level by level: kit, diameter, length.
/// </summary>
public partial class FilteredTissuePunchLibrary : FilteredLibraryBase<TissuePunch>
{
    public FilteredTissuePunchLibrary(IGenericLibrary<TissuePunch> libraryToFilter) : base(libraryToFilter, 2)
    {
    }

    protected override KeywordAndDisplayInformation? DisplayInformationOfLevel(TissuePunch tp, int level)
    {
        switch (level)
        {
            case 0: return new KeywordAndDisplayInformation(tp.KitKeyword, tp.KitName);
            case 1: return new KeywordAndDisplayInformation(tp.TissuePunchDiameterKeyword, tp.TissuePunchDiameterName);
            case 2: return new KeywordAndDisplayInformation(tp.TissuePunchLengthKeyword, tp.TissuePunchLengthName);
            // Levels outside 0 to 2 give no display information.
            default: return null;
        }
    }
}
