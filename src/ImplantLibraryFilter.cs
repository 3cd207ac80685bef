/*
 * Narrows lists of implant library entries by tooth number, by compatibility with another entry,
 * config or surgical sleeve, and by regulatory clearance. Every filter keeps an entry when
 * IsOrContainsEntryWithCondition reports true for it under a per-candidate condition. The
 * condition receives candidate ImplantConfig objects. The compatibility checks wrap entries in
 * fresh ImplantConfig objects through SetSelectedRecursive. They then compare selected implant
 * connection IDs with secondary structure IDs, and the direction and the optional
 * primary/secondary flag choose which ID sets are compared. Only one side of a compatibility check
 * may still have child entries. When both sides have them, the result is false.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace EvreNor;

public class ImplantLibraryFilter
{
    /// <summary>
    /// Tells where the second config of a check sits relative to the first. With Above, configB's
    /// connection IDs must match configA's secondary structure IDs. With Below, configA's
    /// connection IDs must match configB's secondary structure IDs. Both accepts either. In
    /// automatic mode an implant is rejected as the upper side: configA under Below, configB under
    /// Above.
    /// </summary>
    public enum LibraryCompatibilityDirection
    {
        Above,
        Below,
        Both
    }

    #region Public Filters

    /// <summary>
    /// Turns the teeth into their numbers, drops null teeth and delegates to the numeric overload.
    /// A null tooth collection or null entry list gives an empty list, not null.
    /// </summary>
    public static IEnumerable<IImplantLibraryEntry> AllowedConfigsForTeethFilter(IEnumerable<Tooth> teeth,
        IEnumerable<IImplantLibraryEntry> filterTheseEntries, bool requireOneElseAll)
    {
        if (teeth == null || filterTheseEntries == null)
        {
            return new List<IImplantLibraryEntry>();
        }

        return AllowedConfigsForTeethFilter(teeth.Where(t => t != null).Select(t => t.ToothNumber), filterTheseEntries,
            requireOneElseAll);
    }

    /// <summary>
    /// Keeps each non-null entry for which IsSelectedAllowedForTeeth holds on the given numbers.
    /// requireOneElseAll is passed through unchanged. The result is always a new list, which is
    /// empty when nothing matches.
    /// </summary>
    public static IEnumerable<IImplantLibraryEntry> AllowedConfigsForTeethFilter(IEnumerable<int> teeth,
        IEnumerable<IImplantLibraryEntry> filterTheseEntries,
        bool requireOneElseAll)
    {
        if (teeth == null || filterTheseEntries == null)
        {
            return new List<IImplantLibraryEntry>();
        }

        List<IImplantLibraryEntry> retList = new List<IImplantLibraryEntry>();
        foreach (IImplantLibraryEntry lib in filterTheseEntries)
        {
            if (lib != null)
            {
                if (lib.IsOrContainsEntryWithCondition(c => c.IsSelectedAllowedForTeeth(teeth, requireOneElseAll)))
                {
                    retList.Add(lib);
                }
            }
        }

        return retList;
    }

    /// <summary>
    /// A null tooth or null list gives an empty list. Otherwise the tooth number goes to the
    /// numeric overload, which also rejects invalid numbers.
    /// </summary>
    public static IEnumerable<IImplantLibraryEntry> AllowedConfigsForToothFilter(Tooth tooth,
        IEnumerable<IImplantLibraryEntry> filterTheseEntries)
    {
        if (tooth == null || filterTheseEntries == null)
        {
            return new List<IImplantLibraryEntry>();
        }

        return AllowedConfigsForToothFilter(tooth.ToothNumber, filterTheseEntries);
    }

    public static IEnumerable<IImplantLibraryEntry> AllowedConfigsForToothFilter(int toothNumber,
        IEnumerable<IImplantLibraryEntry> filterTheseEntries)
    {
        // A number that ToothSorter.INVALID_TOOTH_NUMBER rejects returns an empty list before any
        // entry is examined.
        if (ToothSorter.INVALID_TOOTH_NUMBER(toothNumber) || filterTheseEntries == null)
        {
            return new List<IImplantLibraryEntry>();
        }

        List<IImplantLibraryEntry> retList = new List<IImplantLibraryEntry>();
        foreach (IImplantLibraryEntry lib in filterTheseEntries)
        {
            if (lib != null)
            {
                if (lib.IsOrContainsEntryWithCondition(c => c.IsSelectedAllowedForTooth(toothNumber)))
                {
                    retList.Add(lib);
                }
            }
        }

        return retList;
    }

    /// <summary>
    /// Unlike the filters, this answers yes or no for a single entry. A null entry, a null tooth or
    /// an invalid tooth number all give false.
    /// </summary>
    public static bool IsOrContainsEntryAllowedForTooth(IImplantLibraryEntry ile, Tooth t)
    {
        if (ile == null || t == null || ToothSorter.INVALID_TOOTH_NUMBER(t.ToothNumber))
        {
            return false;
        }

        return ile.IsOrContainsEntryWithCondition(c => c.IsSelectedAllowedForTooth(t.ToothNumber));
    }


    /// <summary>
    /// Uses the config's SelectedSubTypeOrTypeOrLibraryEntry as the reference and forwards the
    /// direction and the primary/secondary flag to the entry-based overload.
    /// </summary>
    public static List<IImplantLibraryEntry> CompatibleFilter(ImplantConfig compatibleToThis,
        IEnumerable<IImplantLibraryEntry> filterTheseEntries,
        LibraryCompatibilityDirection compatibilityDirection = LibraryCompatibilityDirection.Both,
        bool? forceUsePrimaryElseSecondaryIdOfLowerConfig = null)
    {
        return CompatibleFilter(compatibleToThis.SelectedSubTypeOrTypeOrLibraryEntry, filterTheseEntries,
            compatibilityDirection,
            forceUsePrimaryElseSecondaryIdOfLowerConfig);
    }

    public static List<IImplantLibraryEntry> CompatibleFilter(IImplantLibraryEntry compatibleToThis,
        IEnumerable<IImplantLibraryEntry> filterTheseEntries,
        LibraryCompatibilityDirection compatibilityDirection = LibraryCompatibilityDirection.Both,
        bool? forceUsePrimaryElseSecondaryIdOfLowerConfig = null)
    {
        // The reference is always passed as configA and each candidate config as configB. So Above
        // keeps candidates whose connection IDs match the reference's secondary structure IDs,
        // that is, parts placed above the reference.
        List<IImplantLibraryEntry> retList = new List<IImplantLibraryEntry>();
        foreach (IImplantLibraryEntry lib in filterTheseEntries)
        {
            if (lib.IsOrContainsEntryWithCondition(c => SelectedIsCompatibleInternal(compatibleToThis, c,
                compatibilityDirection,
                forceUsePrimaryElseSecondaryIdOfLowerConfig)))
            {
                retList.Add(lib);
            }
        }

        return retList;
    }

    /// <summary>
    /// Keeps entries for which the sleeve's IsCompatiblToImplant accepts a candidate config under
    /// the given kit keyword. No connection ID comparison happens in this overload.
    /// </summary>
    public static List<IImplantLibraryEntry> CompatibleFilter(SurgicalGuide.Sleeve compatibleToThis, string kitKeyword,
        IEnumerable<IImplantLibraryEntry> filterTheseEntries)
    {
        List<IImplantLibraryEntry> retList = new List<IImplantLibraryEntry>();

        foreach (IImplantLibraryEntry lib in filterTheseEntries)
        {
            if (lib.IsOrContainsEntryWithCondition(c => compatibleToThis.IsCompatiblToImplant(kitKeyword, c)))
            {
                retList.Add(lib);
            }
        }

        return retList;
    }

    /// <summary>
    /// Runs the required-part check first and runs the compatibility check only on entries that
    /// pass it. The reference takes the configA role, as in the overload without parts.
    /// </summary>
    public static List<IImplantLibraryEntry> CompatibleFilter(IImplantLibraryEntry compatibleToThis,
        IEnumerable<IImplantLibraryEntry> filterTheseEntries,
        ToothPartTypeCollection requireParts,
        LibraryCompatibilityDirection compatibilityDirection = LibraryCompatibilityDirection.Both,
        bool? forceUsePrimaryElseSecondaryIdOfLowerConfig = null)
    {
        List<IImplantLibraryEntry> retList = new List<IImplantLibraryEntry>();
        foreach (IImplantLibraryEntry lib in filterTheseEntries)
        {
            if (lib.IsOrContainsEntryWithRequiredParts(requireParts))
            {
                if (lib.IsOrContainsEntryWithCondition(c => SelectedIsCompatibleInternal(compatibleToThis, c,
                    compatibilityDirection,
                    forceUsePrimaryElseSecondaryIdOfLowerConfig)))
                {
                    retList.Add(lib);
                }
            }
        }

        return retList;
    }

    public static List<IImplantLibraryEntry> CompatibleFilter(IImplantLibraryEntry compatibleToThis,
        IEnumerable<IImplantLibraryEntry> filterTheseEntries,
        ToothPartType requiredPart,
        LibraryCompatibilityDirection compatibilityDirection = LibraryCompatibilityDirection.Both,
        bool? forceUsePrimaryElseSecondaryIdOfLowerConfig = null)
    {
        // Wraps the single part in a one-element ToothPartTypeCollection and reuses the collection
        // overload.
        return CompatibleFilter(compatibleToThis, filterTheseEntries,
            new ToothPartTypeCollection { requiredPart },
            compatibilityDirection,
            forceUsePrimaryElseSecondaryIdOfLowerConfig);
    }


    #endregion

    #region SelectedIsCompatible

    /// <param name="forceUsePrimaryElseSecondaryIdOfLowerConfig">if "true": only primary. if "false": only secondary. if null, auto detecting</param>
    public static bool SelectedIsCompatible(IImplantLibraryEntry configA, IImplantLibraryEntry configB,
        LibraryCompatibilityDirection compatibilityDirection = LibraryCompatibilityDirection.Both,
        bool? forceUsePrimaryElseSecondaryIdOfLowerConfig = null)
    {
        // Compatibility is only defined when at least one side is concrete. With children on both
        // sides, this overload throws when a debugger is attached and otherwise returns false.
        if (configA.HasChilds && configB.HasChilds)
        {
            if (Debugger.IsAttached)
            {
                throw new ArgumentException(
                    "Dear Developer: either configA or configB must be concrete configs with an entry selected, that has no subentries. Otherwise compatibility is undefined");
            }

            return false;
        }

        // The childless side is copied into a fresh config so that it can be the fixed second
        // argument of every internal check.
        ImplantConfig configWithoutChilds = new ImplantConfig();
        configWithoutChilds.SetSelectedRecursive(configA.HasChilds ? configB : configA);

        // The side with children is the one searched. When both sides are childless,
        // configA.HasChilds is false, so configB is searched and configA becomes the fixed config.
        IImplantLibraryEntry lib = configA.HasChilds ? configA : configB;
        bool libIsB = !configA.HasChilds;
        // When configB is searched, its candidates land in the first argument of the internal
        // check. Above and Below are therefore swapped to keep the direction relative to the
        // caller's configA. Example: the caller asks for Above with a childless configA; the
        // internal check receives Below and tests each candidate's connection IDs against
        // configA's secondary IDs. Both needs no swap.
        if (compatibilityDirection != LibraryCompatibilityDirection.Both && libIsB)
        {
            compatibilityDirection = compatibilityDirection == LibraryCompatibilityDirection.Below
                ? LibraryCompatibilityDirection.Above
                : LibraryCompatibilityDirection.Below;
        }

        return lib.IsOrContainsEntryWithCondition(c => SelectedIsCompatibleInternal(c, configWithoutChilds,
            compatibilityDirection,
            forceUsePrimaryElseSecondaryIdOfLowerConfig));
    }

    /// <summary>
    /// Same procedure, but configB is given as a config and its SelectedSubTypeOrTypeOrLibraryEntry
    /// takes its place. Null inputs are traced and give false. A pair with children on both sides
    /// breaks into an attached debugger instead of throwing.
    /// </summary>
    public static bool SelectedIsCompatible(IImplantLibraryEntry configA, ImplantConfig configB,
        LibraryCompatibilityDirection compatibilityDirection = LibraryCompatibilityDirection.Both,
        bool? forceUsePrimaryElseSecondaryIdOfLowerConfig = null)
    {
        if (configA == null || configB == null)
        {
            Trace.WriteLine("SelectedIsCompatible Error: not compatible because at least one config was null");
            return false;
        }

        if (configB.SelectedSubTypeOrTypeOrLibraryEntry == null)
        {
            Trace.WriteLine(
                "SelectedIsCompatible Error: not compatible because SelectedSubTypeOrTypeOrLibraryEntry of config b is null");
            return false;
        }


        if (configA.HasChilds && configB.SelectedSubTypeOrTypeOrLibraryEntry.HasChilds)
        {
            if (Debugger.IsAttached)
            {
                Trace.WriteLine(
                    "Dear Developer: either configA or configB must be concrete configs with an entry selected, that has no subentries. Otherwise compatibility is undefined");
                Debugger.Break();
            }

            return false;
        }

        ImplantConfig configWithoutChilds = new ImplantConfig();
        configWithoutChilds.SetSelectedRecursive(configA.HasChilds
            ? configB.SelectedSubTypeOrTypeOrLibraryEntry
            : configA);

        IImplantLibraryEntry lib =
            configA.HasChilds ? configA : configB.SelectedSubTypeOrTypeOrLibraryEntry;
        bool libIsB = !configA.HasChilds;
        if (compatibilityDirection != LibraryCompatibilityDirection.Both && libIsB)
        {
            compatibilityDirection = compatibilityDirection == LibraryCompatibilityDirection.Below
                ? LibraryCompatibilityDirection.Above
                : LibraryCompatibilityDirection.Below;
        }

        return lib.IsOrContainsEntryWithCondition(c => SelectedIsCompatibleInternal(c, configWithoutChilds,
            compatibilityDirection,
            forceUsePrimaryElseSecondaryIdOfLowerConfig));
    }

    /// <summary>
    /// Both sides are given as configs. Each is reduced to its SelectedSubTypeOrTypeOrLibraryEntry
    /// and then handled like the entry overload, including the direction swap when configB's entry
    /// is the one searched.
    /// </summary>
    public static bool SelectedIsCompatible(ImplantConfig configA, ImplantConfig configB,
        LibraryCompatibilityDirection compatibilityDirection = LibraryCompatibilityDirection.Both,
        bool? forceUsePrimaryElseSecondaryIdOfLowerConfig = null)
    {
        if (configA == null || configB == null)
        {
            Trace.WriteLine("SelectedIsCompatible Error: not compatible because at least one config was null");
            return false;
        }

        if (configA.SelectedSubTypeOrTypeOrLibraryEntry == null || configB.SelectedSubTypeOrTypeOrLibraryEntry == null)
        {
            Trace.WriteLine(
                "SelectedIsCompatible Error: not compatible because SelectedSubTypeOrTypeOrLibraryEntry of at least one config was null");
            return false;
        }


        if (configA.SelectedSubTypeOrTypeOrLibraryEntry.HasChilds &&
            configB.SelectedSubTypeOrTypeOrLibraryEntry.HasChilds)
        {
            if (Debugger.IsAttached)
            {
                Trace.WriteLine(
                    "Dear Developer: either configA or configB must be concrete configs with an entry selected, that has no subentries. Otherwise compatibility is undefined");
                Debugger.Break();
            }

            return false;
        }

        ImplantConfig configWithoutChilds = new ImplantConfig();
        configWithoutChilds.SetSelectedRecursive(configA.SelectedSubTypeOrTypeOrLibraryEntry.HasChilds
            ? configB.SelectedSubTypeOrTypeOrLibraryEntry
            : configA.SelectedSubTypeOrTypeOrLibraryEntry);

        IImplantLibraryEntry lib =
            configA.SelectedSubTypeOrTypeOrLibraryEntry.HasChilds
                ? configA.SelectedSubTypeOrTypeOrLibraryEntry
                : configB.SelectedSubTypeOrTypeOrLibraryEntry;
        bool libIsB = !configA.SelectedSubTypeOrTypeOrLibraryEntry.HasChilds;
        if (compatibilityDirection != LibraryCompatibilityDirection.Both && libIsB)
        {
            compatibilityDirection = compatibilityDirection == LibraryCompatibilityDirection.Below
                ? LibraryCompatibilityDirection.Above
                : LibraryCompatibilityDirection.Below;
        }

        return lib.IsOrContainsEntryWithCondition(c => SelectedIsCompatibleInternal(c, configWithoutChilds,
            compatibilityDirection,
            forceUsePrimaryElseSecondaryIdOfLowerConfig));
    }

    /// <summary>
    /// Wraps the entry in a new ImplantConfig through SetSelectedRecursive, so the config-based
    /// comparison can read its selected ID lists.
    /// </summary>
    private static bool SelectedIsCompatibleInternal(IImplantLibraryEntry configA, ImplantConfig configB,
        LibraryCompatibilityDirection compatibilityDirection,
        bool? forceUsePrimaryElseSecondaryIdOfLowerConfig)
    {
        ImplantConfig configAConfigurized = new ImplantConfig();
        configAConfigurized.SetSelectedRecursive(configA);
        return SelectedIsCompatibleInternal(configAConfigurized, configB, compatibilityDirection,
            forceUsePrimaryElseSecondaryIdOfLowerConfig);
    }

    /// <param name="forceUsePrimaryElseSecondaryIdOfLowerConfig">if "true": only primary. if "false": only secondary. if null, auto detecting</param>
    private static bool SelectedIsCompatibleInternal(ImplantConfig configA, ImplantConfig configB,
        LibraryCompatibilityDirection compatibilityDirection,
        bool? forceUsePrimaryElseSecondaryIdOfLowerConfig)
    {
        // With no selection on either side there are no IDs to compare, so the result is false.
        if (configA.SelectedSubTypeOrTypeOrLibraryEntry == null ||
            configB.SelectedSubTypeOrTypeOrLibraryEntry == null)
        {
            return false;
        }

        // Both configs must be concrete here. The public overloads ensure this by searching the
        // side with children and passing its candidates one at a time.
        if (configA.SelectedSubTypeOrTypeOrLibraryEntry.HasChilds ||
            configB.SelectedSubTypeOrTypeOrLibraryEntry.HasChilds)
        {
            if (Debugger.IsAttached)
            {
                Trace.WriteLine(
                    "Dear Developer: either config must be concrete config with an entry selected, that has no subentries. Otherwise IsImplant is not defined");
                Debugger.Break();
            }

            return false;
        }

        // Forcing secondary IDs together with direction Both leaves open which side is the lower
        // one. The flag is therefore dropped, and the automatic decision further down decides
        // instead.
        if (forceUsePrimaryElseSecondaryIdOfLowerConfig.HasValue &&
            !forceUsePrimaryElseSecondaryIdOfLowerConfig.Value &&
            compatibilityDirection == LibraryCompatibilityDirection.Both)
        {
            if (Debugger.IsAttached)
            {
                Trace.WriteLine(
                    "Dear Developer: Which config should be used as lower config? Please set compatibility Direction to something else than Both");
                Debugger.Break();
            }

            forceUsePrimaryElseSecondaryIdOfLowerConfig = null;
        }

        // Forced mode. true compares the connection IDs of both sides, as in the implant case.
        // false compares one side's secondary IDs with the other side's connection IDs.
        if (forceUsePrimaryElseSecondaryIdOfLowerConfig.HasValue)
        {
            if (forceUsePrimaryElseSecondaryIdOfLowerConfig.Value)
            {
                foreach (string primaryId in configA.SelectedImplantConnectionIDs)
                {
                    if (configB.SelectedImplantConnectionIDs.Contains(primaryId))
                    {
                        return true;
                    }
                }

                return false;
            }

            {
                // Only a false flag reaches this block, and Both was already reset above, so the
                // expression reduces to direction == Above. Above compares configA's secondary IDs
                // with configB's connection IDs. Below compares configB's secondary IDs with
                // configA's connection IDs.
                bool useSecondaryIdOfa = false;
                if (forceUsePrimaryElseSecondaryIdOfLowerConfig.HasValue)
                {
                    useSecondaryIdOfa =
                        (forceUsePrimaryElseSecondaryIdOfLowerConfig.Value &&
                         compatibilityDirection == LibraryCompatibilityDirection.Below)
                        ||
                        (!forceUsePrimaryElseSecondaryIdOfLowerConfig.Value &&
                         compatibilityDirection == LibraryCompatibilityDirection.Above);
                }

                if (useSecondaryIdOfa)
                {
                    foreach (string primaryId in configA.SelectedSecondaryStructureIDs)
                    {
                        if (configB.SelectedImplantConnectionIDs.Contains(primaryId))
                        {
                            return true;
                        }
                    }
                }
                else
                {
                    foreach (string primaryId in configB.SelectedSecondaryStructureIDs)
                    {
                        if (configA.SelectedImplantConnectionIDs.Contains(primaryId))
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }

        // (else) dynamic decision by direction and implant config

        if (ConfigIsImplant(configA) && ConfigIsImplant(configB))
        {
            // Two implants never connect to each other.
            return false;
        }

        // Exactly one side is an implant here. Example: configA is an implant with connection IDs
        // {X1}, configB is an abutment with {X1, X2}, and the direction is Above. Neither
        // rejection applies and X1 matches, so the result is true. The same pair with Below is
        // rejected, because the implant would be the upper part.
        if (ConfigIsImplant(configA) || ConfigIsImplant(configB))
        {
            if (ConfigIsImplant(configA) && compatibilityDirection == LibraryCompatibilityDirection.Below)
            {
                return false;
            }

            if (ConfigIsImplant(configB) && compatibilityDirection == LibraryCompatibilityDirection.Above)
            {
                return false;
            }

            // implant <-> abutment compatibility
            // use primary id of implant
            foreach (string primaryId in configA.SelectedImplantConnectionIDs)
            {
                if (configB.SelectedImplantConnectionIDs.Contains(primaryId))
                {
                    return true;
                }
            }
        }
        else
        {
            // Neither side is an implant. Above looks for configA's secondary IDs among configB's
            // connection IDs. Below looks for configA's connection IDs among configB's secondary
            // IDs. Both tries the two checks in that order.
            if (compatibilityDirection == LibraryCompatibilityDirection.Above ||
                compatibilityDirection == LibraryCompatibilityDirection.Both)
            {
                // abutment <-> abutment compatibility part 1
                // use secondary id of (a) and primary id of (b)
                foreach (string primaryId in configA.SelectedSecondaryStructureIDs)
                {
                    if (configB.SelectedImplantConnectionIDs.Contains(primaryId))
                    {
                        return true;
                    }
                }
            }

            if (compatibilityDirection == LibraryCompatibilityDirection.Below ||
                compatibilityDirection == LibraryCompatibilityDirection.Both)
            {
                // abutment <-> abutment compatibility part 2
                // use primary id of (a) and secondary id of (b)
                foreach (string primaryId in configA.SelectedImplantConnectionIDs)
                {
                    if (configB.SelectedSecondaryStructureIDs.Contains(primaryId))
                    {
                        return true;
                    }
                }
            }
        }

        // No matching ID in the chosen comparison means incompatible, which also covers empty ID
        // lists.
        return false;
    }

    /// <summary>
    /// A selection that still has children cannot be classified and gives false, breaking into an
    /// attached debugger. A concrete config counts as an implant exactly when its
    /// SelectedImplantForImplantPlanningFilename is not blank. Inside this class it is only reached
    /// after null selections have been rejected.
    /// </summary>
    public static bool ConfigIsImplant(ImplantConfig config)
    {
        if (config.SelectedSubTypeOrTypeOrLibraryEntry.HasChilds)
        {
            if (Debugger.IsAttached)
            {
                Trace.WriteLine(
                    "Dear Developer: either config must be concrete config with an entry selected, that has no subentries. Otherwise IsImplant is not defined");
                Debugger.Break();
            }

            return false;
        }

        return !string.IsNullOrWhiteSpace(config.SelectedImplantForImplantPlanningFilename);
    }

    #endregion


    /// <summary>
    /// Keeps non-null entries for which LibraryHasRequiredRegulatoryMarketClearance accepts the
    /// candidate's clearance and unavailability for the required market clearances. A null entry
    /// list gives an empty list.
    /// </summary>
    public static IEnumerable<IImplantLibraryEntry> ConfigsWithRegulatoryClearanceFilter(
        IEnumerable<IImplantLibraryEntry> filterTheseEntries,
        string marketClearancesRequiredBySoftware, bool checkSignature)
    {
        if (filterTheseEntries == null)
        {
            return new List<IImplantLibraryEntry>();
        }

        // When checkSignature is false, every candidate is treated as signed. A null result from
        // the clearance check counts as cleared through GetValueOrDefault(true). ToList runs the
        // filter at once instead of deferring it.
        return filterTheseEntries.Where(ile => ile != null && ile.IsOrContainsEntryWithCondition(c =>
            ImplantLibraryRegulatoryClearance.LibraryHasRequiredRegulatoryMarketClearance(
                marketClearancesRequiredBySoftware,
                c.SelectedRegulatoryClearance, c.SelectedRegulatoryUnavailability,
                checkSignature
                    ? c.IsSignedConfig
                    : true
            ).GetValueOrDefault(true)
        )).ToList();
    }
}
