/*
 * Reports implant-related parts of a jaw whose selected library entry is either blacklisted or
 * unsigned but not blacklisted, in an implant-planning and a DentalCAD variant. Each method walks
 * the jaw's parts of the listed types and resolves each part's ImplantConfig from its tooth. It
 * then maps the part type to a LibraryTypes value and passes the list, the entry's display text,
 * the part's teeth and that type to the caller's updater. The updater is the only path by which
 * findings for tooth parts reach the list; the methods themselves add only the surgical-guide
 * results appended in the planning variants. No state is shared between calls.
 */
#nullable enable
namespace EvreNor;

using System.Collections.Generic;

using Jaws;
using Teeth;

using ImplantPlanning;

using SurgicalGuideLibrary;

public class ImplantLibraryHelper
{
    /// <summary>
    /// Covers planning implants, stock abutments, abutment interfaces and fixations. It returns
    /// null, not an empty list, when the jaw or the updater is null.
    /// </summary>
    public static List<BlacklistedLibraryInformationItem>? GetBlacklistedImplantLibrariesInImplantPlanningScene(Jaw? jaw, System.Action<List<BlacklistedLibraryInformationItem>, string, List<Tooth>, BlacklistedLibraryInformationItem.LibraryTypes> updater)
    {
        if (jaw == null || updater == null)
        {
            return null;
        }

        List<BlacklistedLibraryInformationItem> bliItems = new();
        foreach (ToothPart tp in jaw.AllPartsOfTypes(new ToothPartTypeCollection(
                                                        ToothPartType.ImplantForImplantPlanning,
                                                        ToothPartType.StockAbutment,
                                                        ToothPartType.AbutmentInterface,
                                                        ToothPartType.Fixation
                                                    )))
        {
            // Parts not attached to a tooth are skipped entirely.
            if (tp.Tooth != null)
            {
                ImplantConfig? ic = null;
                // The tooth's config setup is asked for the config matching this part's own type.
                if (tp.Tooth.ImplantConfigSetup != null)
                {
                    ic = tp.Tooth.ImplantConfigSetup.GetConfig(tp.PartType);
                }

                // An anchor pin that gets no config from the setup falls back to the fixation
                // config of its artificial tooth.
                if (ic == null && tp is EvreNor.ImplantPlanning.AnchorPin)
                {
                    ic = (tp as EvreNor.ImplantPlanning.AnchorPin)!.ArtificialTooth.ImplantConfigs.FixationConfig;
                }

                // The entry's software version constraint is passed with the config to the
                // blacklist check; SelectedLibraryEntry is not null-checked.
                if (ic != null && ImplantLibrary.IsImplantLibraryBlacklisted(ic, ic.SelectedLibraryEntry.SoftwareVersionConstraint))
                {
                    // None would remain only for a part type without a case, and every type
                    // requested above has one.
                    BlacklistedLibraryInformationItem.LibraryTypes ltype = BlacklistedLibraryInformationItem.LibraryTypes.None;
                    switch (tp.PartType)
                    {
                        case ToothPartType.ImplantForImplantPlanning:
                            ltype = BlacklistedLibraryInformationItem.LibraryTypes.Implant;
                            break;
                        case ToothPartType.StockAbutment:
                            ltype = BlacklistedLibraryInformationItem.LibraryTypes.StockAbutment;
                            break;
                        case ToothPartType.AbutmentInterface:
                            ltype = BlacklistedLibraryInformationItem.LibraryTypes.Prosthetics;
                            break;
                        case ToothPartType.Fixation:
                            ltype = BlacklistedLibraryInformationItem.LibraryTypes.AnchorPin;
                            break;
                    }

                    // The updater gets every tooth of the part through tp.Teeth, not just the
                    // single owning tooth.
                    updater.Invoke(bliItems, ic.SelectedLibraryEntry.DisplayInformation, tp.Teeth, ltype);
                }
            }
        }

        // Surgical-guide findings for the same jaw are appended after all tooth parts, so they
        // follow the implant items.
        bliItems.AddRange(SurgicalGuideHelper.GetBlacklistedSurgicalGuideLibrariesInScene(jaw, updater));

        return bliItems;
    }

    /// <summary>
    /// Covers implants and planning implants, both reported as Implant, plus stock abutments and
    /// abutment interfaces. Fixations are not scanned, there is no anchor-pin fallback and no
    /// surgical-guide items are added. A null jaw or updater gives null.
    /// </summary>
    public static List<BlacklistedLibraryInformationItem>? GetBlacklistedImplantLibrariesInDentalCADScene(Jaw? jaw, System.Action<List<BlacklistedLibraryInformationItem>, string, List<Tooth>, BlacklistedLibraryInformationItem.LibraryTypes> updater)
    {
        if (jaw == null || updater == null)
        {
            return null;
        }

        List<BlacklistedLibraryInformationItem> bliItems = new();
        foreach (ToothPart tp in jaw.AllPartsOfTypes(new ToothPartTypeCollection(ToothPartType.Implant, ToothPartType.ImplantForImplantPlanning, ToothPartType.StockAbutment, ToothPartType.AbutmentInterface)))
        {
            if (tp.Tooth != null && tp.Tooth.ImplantConfigSetup != null)
            {
                ImplantConfig? ic = tp.Tooth.ImplantConfigSetup.GetConfig(tp.PartType);
                if (ic != null && ImplantLibrary.IsImplantLibraryBlacklisted(ic, ic.SelectedLibraryEntry.SoftwareVersionConstraint))
                {
                    BlacklistedLibraryInformationItem.LibraryTypes ltype = BlacklistedLibraryInformationItem.LibraryTypes.None;
                    switch (tp.PartType)
                    {
                        case ToothPartType.Implant:
                        case ToothPartType.ImplantForImplantPlanning:
                            ltype = BlacklistedLibraryInformationItem.LibraryTypes.Implant;
                            break;
                        case ToothPartType.StockAbutment:
                            ltype = BlacklistedLibraryInformationItem.LibraryTypes.StockAbutment;
                            break;
                        case ToothPartType.AbutmentInterface:
                            ltype = BlacklistedLibraryInformationItem.LibraryTypes.Prosthetics;
                            break;
                    }

                    updater.Invoke(bliItems, ic.SelectedLibraryEntry.DisplayInformation, tp.Teeth, ltype);
                }
            }
        }

        return bliItems;
    }

    /// <summary>
    /// Follows the same walk as the blacklisted planning-scene report. It reports entries that
    /// IsSigned rejects, called with false, and that the blacklist check does not flag, which keeps
    /// these findings apart from the blacklisted report.
    /// </summary>
    public static List<BlacklistedLibraryInformationItem>? GetUnsignedButNotBlacklistedImplantLibrariesInImplantPlanningScene(Jaw? jaw, System.Action<List<BlacklistedLibraryInformationItem>, string, List<Tooth>, BlacklistedLibraryInformationItem.LibraryTypes> updater)
    {
        if (jaw == null || updater == null)
        {
            return null;
        }

        List<BlacklistedLibraryInformationItem> bliItems = new();
        foreach (ToothPart tp in jaw.AllPartsOfTypes(new ToothPartTypeCollection(
                                                        ToothPartType.ImplantForImplantPlanning,
                                                        ToothPartType.StockAbutment,
                                                        ToothPartType.AbutmentInterface,
                                                        ToothPartType.Fixation
                                                    )))
        {
            if (tp.Tooth != null)
            {
                ImplantConfig? ic = null;
                if (tp.Tooth.ImplantConfigSetup != null)
                {
                    ic = tp.Tooth.ImplantConfigSetup.GetConfig(tp.PartType);
                }

                if (ic == null && tp is EvreNor.ImplantPlanning.AnchorPin)
                {
                    ic = (tp as EvreNor.ImplantPlanning.AnchorPin)!.ArtificialTooth.ImplantConfigs.FixationConfig;
                }

                // The unsigned test runs first; the blacklist check runs only for unsigned
                // entries.
                if (ic != null && !ImplantLibrary.IsSigned(ic.SelectedLibraryEntry, false) && !ImplantLibrary.IsImplantLibraryBlacklisted(ic, ic.SelectedLibraryEntry.SoftwareVersionConstraint))
                {
                    BlacklistedLibraryInformationItem.LibraryTypes ltype = BlacklistedLibraryInformationItem.LibraryTypes.None;
                    switch (tp.PartType)
                    {
                        case ToothPartType.ImplantForImplantPlanning:
                            ltype = BlacklistedLibraryInformationItem.LibraryTypes.Implant;
                            break;
                        case ToothPartType.StockAbutment:
                            ltype = BlacklistedLibraryInformationItem.LibraryTypes.StockAbutment;
                            break;
                        case ToothPartType.AbutmentInterface:
                            ltype = BlacklistedLibraryInformationItem.LibraryTypes.Prosthetics;
                            break;
                        case ToothPartType.Fixation:
                            ltype = BlacklistedLibraryInformationItem.LibraryTypes.AnchorPin;
                            break;
                    }

                    updater.Invoke(bliItems, ic.SelectedLibraryEntry.DisplayInformation, tp.Teeth, ltype);
                }
            }
        }

        // Unsigned but not blacklisted surgical-guide findings are appended last.
        bliItems.AddRange(SurgicalGuideHelper.GetUnsignedButNotBlacklistedSurgicalGuideLibrariesInScene(jaw, updater));

        return bliItems;
    }

    /// <summary>
    /// DentalCAD counterpart of the unsigned report, using the same part types and mapping as the
    /// blacklisted DentalCAD method and no surgical-guide step.
    /// </summary>
    public static List<BlacklistedLibraryInformationItem>? GetUnsignedButNotBlacklistedImplantLibrariesInDentalCADScene(Jaw? jaw, System.Action<List<BlacklistedLibraryInformationItem>, string, List<Tooth>, BlacklistedLibraryInformationItem.LibraryTypes> updater)
    {
        if (jaw == null || updater == null)
        {
            return null;
        }

        List<BlacklistedLibraryInformationItem> bliItems = new();
        foreach (ToothPart tp in jaw.AllPartsOfTypes(new ToothPartTypeCollection(ToothPartType.Implant, ToothPartType.ImplantForImplantPlanning, ToothPartType.StockAbutment, ToothPartType.AbutmentInterface)))
        {
            if (tp.Tooth != null && tp.Tooth.ImplantConfigSetup != null)
            {
                ImplantConfig? ic = tp.Tooth.ImplantConfigSetup.GetConfig(tp.PartType);
                // Configs come only from the tooth's setup here; a part whose tooth has no setup
                // is skipped.
                if (ic != null && !ImplantLibrary.IsSigned(ic.SelectedLibraryEntry, false) && !ImplantLibrary.IsImplantLibraryBlacklisted(ic, ic.SelectedLibraryEntry.SoftwareVersionConstraint))
                {
                    BlacklistedLibraryInformationItem.LibraryTypes ltype = BlacklistedLibraryInformationItem.LibraryTypes.None;
                    switch (tp.PartType)
                    {
                        case ToothPartType.Implant:
                        case ToothPartType.ImplantForImplantPlanning:
                            ltype = BlacklistedLibraryInformationItem.LibraryTypes.Implant;
                            break;
                        case ToothPartType.StockAbutment:
                            ltype = BlacklistedLibraryInformationItem.LibraryTypes.StockAbutment;
                            break;
                        case ToothPartType.AbutmentInterface:
                            ltype = BlacklistedLibraryInformationItem.LibraryTypes.Prosthetics;
                            break;
                    }

                    updater.Invoke(bliItems, ic.SelectedLibraryEntry.DisplayInformation, tp.Teeth, ltype);
                }
            }
        }

        return bliItems;
    }
}
