/*
 * Walks each tooth of a jaw through the library entries of its surgical guide configuration and
 * tests each entry with a check from the blacklist service. Each hit goes to the caller's updater,
 * which fills the list that is returned. Both public methods share this scan and differ only in
 * the check they pass. The service comes from the dependency locator, or from a new local instance
 * when none is registered.
 */
using DentalConfig.GenericLibrary;
using DentalConfig.Ioc;
using EvreNor.LibraryServices;
using EvreNor.SurgicalGuide;

namespace EvreNor;

/// <summary>
/// Finds the surgical guide libraries (sleeves, kit parts, drill protocols) used in a scene that are blacklisted, or
/// unsigned without being blacklisted, and reports each through the caller's updater.
/// </summary>
public static partial class SurgicalGuideHelper
{
    /// <summary>
    /// The property is evaluated on each access, so each public call looks the service up again.
    /// </summary>
    private static IBlacklistedLibraryCheckService CheckService =>
        DependencyLocator.GetDependency<IBlacklistedLibraryCheckService>() ?? new BlacklistedLibraryCheckService();

    public static List<BlacklistedLibraryInformationItem> GetBlacklistedSurgicalGuideLibrariesInScene(Jaw jaw,
        Action<List<BlacklistedLibraryInformationItem>, string, List<Tooth>, BlacklistedLibraryInformationItem.LibraryTypes> updater)
        => Collect(jaw, updater, CheckService.IsBlacklisted);

    public static List<BlacklistedLibraryInformationItem> GetUnsignedButNotBlacklistedSurgicalGuideLibrariesInScene(Jaw jaw,
        Action<List<BlacklistedLibraryInformationItem>, string, List<Tooth>, BlacklistedLibraryInformationItem.LibraryTypes> updater)
        => Collect(jaw, updater, CheckService.IsUnsignedButNotBlacklisted);

    /// <summary>
    /// The library entries of a tooth's surgical guide configuration with the kind they are reported as.
    /// </summary>
    private static IEnumerable<(ILibraryDataForDentalScene Entry, BlacklistedLibraryInformationItem.LibraryTypes Type)> LibrariesOf(SurgicalGuideConfiguration configuration)
    {
        if (configuration == null)
            yield break;
        if (configuration.Sleeve != null)
            yield return (configuration.Sleeve, BlacklistedLibraryInformationItem.LibraryTypes.Sleeve);
        // All four kit parts are reported under the same SurgicalKit type, and any part that is
        // null is skipped.
        foreach (var part in new ILibraryDataForDentalScene[] { configuration.TissuePunch, configuration.Drill, configuration.DrillHandle, configuration.ImplantDriver })
            if (part != null)
                yield return (part, BlacklistedLibraryInformationItem.LibraryTypes.SurgicalKit);
        if (configuration.DrillProtocol != null)
            yield return (configuration.DrillProtocol, BlacklistedLibraryInformationItem.LibraryTypes.DrillProtocol);
    }

    private static List<BlacklistedLibraryInformationItem> Collect(Jaw jaw,
        Action<List<BlacklistedLibraryInformationItem>, string, List<Tooth>, BlacklistedLibraryInformationItem.LibraryTypes> updater,
        Func<ILibraryEntryWithSignature, bool> isProblematic)
    {
        var affected = new List<BlacklistedLibraryInformationItem>();
        // A null jaw or updater yields an empty list instead of an exception.
        if (jaw == null || updater == null)
            return affected;
        foreach (Tooth tooth in jaw.Teeth)
        {
            foreach (var (entry, type) in LibrariesOf(tooth.SurgicalGuideConfiguration))
            {
                // The updater gets a one-tooth list for each hit, so a library used on two teeth
                // causes two calls. Any merging is left to the updater. The name falls back to the
                // CAM descriptor when the display descriptor is null.
                if (isProblematic(entry))
                    updater(affected, entry.DisplayInformationDescriptorForSelected ?? entry.CAMDescriptorForSelected, new List<Tooth> { tooth }, type);
            }
        }
        return affected;
    }
}
