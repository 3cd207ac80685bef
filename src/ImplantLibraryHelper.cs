/*
 * Finds blacklisted or unsigned libraries used in a jaw's scene and reports each one through a
 * caller-supplied updater that works on a shared result list. CollectProblematicLibraries visits
 * each tooth's primary ImplantConfig and its current config setup entries, then the anchor pins
 * among the jaw's fixation parts. It hands every config that passes a predicate to the updater,
 * along with the library's display information, the teeth and the mapped library type. The implant
 * planning variants also append surgical guide libraries from SurgicalGuideHelper; the DentalCAD
 * variants do not.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvreNor;

public class ImplantLibraryHelper
{
    /// <summary>
    /// Reports blacklisted tooth and anchor pin configs, then appends blacklisted surgical guide
    /// libraries. A null jaw or updater gives null, not an empty list.
    /// </summary>
    public static List<BlacklistedLibraryInformationItem> GetBlacklistedImplantLibrariesInImplantPlanningScene(Jaw jaw,
        Action<List<BlacklistedLibraryInformationItem>, string, List<Tooth>,
            BlacklistedLibraryInformationItem.LibraryTypes>
            updater)
    {
        if (jaw == null || updater == null)
        {
            return null;
        }

        List<BlacklistedLibraryInformationItem> affectedLibraries =
            CollectProblematicLibraries(
                jaw,
                implantConfig =>
                    ImplantLibrary.IsImplantLibraryBlacklisted(implantConfig,
                        implantConfig.SelectedLibraryEntry.SoftwareVersionConstraint),
                updater);

        affectedLibraries.AddRange(SurgicalGuideHelper.GetBlacklistedSurgicalGuideLibrariesInScene(jaw, updater));
        return affectedLibraries;
    }


    /// <summary>
    /// DentalCAD counterpart that uses the same blacklist predicate but adds no surgical guide
    /// libraries.
    /// </summary>
    public static List<BlacklistedLibraryInformationItem> GetBlacklistedImplantLibrariesInDentalCADScene(Jaw jaw,
        Action<List<BlacklistedLibraryInformationItem>, string, List<Tooth>,
            BlacklistedLibraryInformationItem.LibraryTypes>
            updater)
    {
        if (jaw == null || updater == null)
        {
            return null;
        }

        return CollectProblematicLibraries(
            jaw,
            implantConfig =>
                ImplantLibrary.IsImplantLibraryBlacklisted(implantConfig,
                    implantConfig.SelectedLibraryEntry.SoftwareVersionConstraint),
            updater);
    }


    public static List<BlacklistedLibraryInformationItem>
        GetUnsignedButNotBlacklistedImplantLibrariesInImplantPlanningScene(Jaw jaw,
            Action<List<BlacklistedLibraryInformationItem>, string, List<Tooth>,
                BlacklistedLibraryInformationItem.LibraryTypes> updater)
    {
        if (jaw == null || updater == null)
        {
            return null;
        }

        // The && chain first skips the manual screw-channel placeholder, then the signature check,
        // and it excludes blacklisted configs. A library reported by the blacklist methods is
        // therefore not reported again as unsigned.
        List<BlacklistedLibraryInformationItem> affectedLibraries =
            CollectProblematicLibraries(
                jaw,
                implantConfig => !IsFakeLibraryForScrewChannelManualWorkflow(implantConfig)
                                 &&
                                 !ImplantLibrary.IsSigned(implantConfig.SelectedLibraryEntry, false)
                                 && !ImplantLibrary.IsImplantLibraryBlacklisted(implantConfig,
                                     implantConfig.SelectedLibraryEntry.SoftwareVersionConstraint),
                updater);

        affectedLibraries.AddRange(
            SurgicalGuideHelper.GetUnsignedButNotBlacklistedSurgicalGuideLibrariesInScene(jaw, updater));

        return affectedLibraries;
    }


    /// <summary>
    /// DentalCAD counterpart of the unsigned check, without surgical guide libraries.
    /// </summary>
    public static List<BlacklistedLibraryInformationItem>
        GetUnsignedButNotBlacklistedImplantLibrariesInDentalCADScene(Jaw jaw,
            Action<List<BlacklistedLibraryInformationItem>, string, List<Tooth>,
                BlacklistedLibraryInformationItem.LibraryTypes> updater)
    {
        if (jaw == null || updater == null)
        {
            return null;
        }

        return
            CollectProblematicLibraries(
                jaw,
                implantConfig => !IsFakeLibraryForScrewChannelManualWorkflow(implantConfig)
                                 && !ImplantLibrary.IsSigned(implantConfig.SelectedLibraryEntry, false)
                                 && !ImplantLibrary.IsImplantLibraryBlacklisted(implantConfig,
                                     implantConfig.SelectedLibraryEntry.SoftwareVersionConstraint),
                updater);
    }


    /// <summary>
    /// True when the keyword equals ImplantLibrary.CAMDescriptorForImplantManual under an
    /// invariant-culture, case-sensitive comparison.
    /// </summary>
    private static bool IsFakeLibraryForScrewChannelManualWorkflow(ImplantConfig implantConfig)
    {
        return string.Compare(implantConfig.SelectedLibraryEntry.Keyword, ImplantLibrary.CAMDescriptorForImplantManual,
            StringComparison.InvariantCulture) == 0;
    }


    /// <summary>
    /// The updater receives the list itself, so it decides how reports are added or merged. This
    /// method only decides which configs are reported and for which teeth.
    /// </summary>
    private static List<BlacklistedLibraryInformationItem> CollectProblematicLibraries(Jaw jaw,
        Func<ImplantConfig, bool> isProblematic,
        Action<List<BlacklistedLibraryInformationItem>, string, List<Tooth>, BlacklistedLibraryInformationItem.LibraryTypes>
            updater)
    {
        List<BlacklistedLibraryInformationItem> affectedLibraries = new List<BlacklistedLibraryInformationItem>();

        // Passes the selected library's DisplayInformation and its LibraryType mapped through
        // BlacklistedLibraryInformationItem.Match.
        void Update(ImplantConfig implantConfig, List<Tooth> teeth)
        {
            ImplantLibraryEntry selectedLib = implantConfig.SelectedLibraryEntry;

            updater(affectedLibraries, selectedLib.DisplayInformation, teeth,
                BlacklistedLibraryInformationItem.Match(selectedLib.LibraryType));
        }

        foreach (Tooth tooth in jaw.Teeth)
        {
            List<ImplantConfig> implantConfigs = new List<ImplantConfig>();

            ImplantConfig primaryImplantConfig = tooth.ImplantConfig;
            if (primaryImplantConfig != null && isProblematic(primaryImplantConfig))
            {
                implantConfigs.Add(primaryImplantConfig);
            }

            // If a tooth has no config setup, the null-conditional chain falls back to an empty
            // collection, so only the primary config can be reported.
            IEnumerable<ImplantConfig> implantConfigsSet = tooth.ImplantConfigSetup?.CurrentImplantConfigSetup
                .Select(set => set.ImplantConfig).Where(isProblematic) ?? [];
            implantConfigs.AddRange(implantConfigsSet);

            // Configs found on a tooth are reported with a one-element tooth list. Anchor pins
            // below pass their own Teeth list instead.
            implantConfigs.ForEach(cfg => Update(cfg, [tooth]));
        }

        List<ToothPart> implantPins =
            jaw.AllPartsOfType(new ToothPartTypeCollection { ToothPartType.Fixation });
        // Only fixation parts that are AnchorPin objects are checked. Their FixationConfig goes
        // through the same predicate as the tooth configs.
        implantPins.FindAll(pin => pin is ImplantPlanning.AnchorPin)
            .ConvertAll(pin => pin as ImplantPlanning.AnchorPin).ForEach(ap =>
            {
                if (isProblematic(ap.FixationConfig))
                {
                    Update(ap.FixationConfig, ap.Teeth);
                }
            });

        return affectedLibraries;
    }
}
