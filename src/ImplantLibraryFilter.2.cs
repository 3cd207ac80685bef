/*
 * Filters collections of implant library entries, keeping each entry for which
 * IsOrContainsEntryWithCondition finds a config that passes a predicate. The predicate checks one
 * of three things: that the config is allowed for given teeth, that it is compatible with another
 * config or a sleeve, or that it carries the required regulatory clearance. The
 * SelectedIsCompatible overloads reduce a pair of entries or configs to one leaf entry, wrapped in
 * a fresh ImplantConfig, and one searched entry. They flip the direction when needed and pass each
 * candidate to SelectedIsCompatibleInternal. That check matches implant connection IDs against
 * secondary structure IDs, with the direction and an optional forced rule choosing which lists are
 * compared. All members are static and share no state.
 */
#nullable enable
namespace EvreNor;

using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

using Teeth;

using SurgicalGuide;

public class ImplantLibraryFilter
{
    /// <summary>
    /// Direction is read relative to the first config given to SelectedIsCompatibleInternal. Above
    /// matches its secondary structure IDs against the other config's connection IDs, Below matches
    /// its connection IDs against the other's secondary structure IDs, and Both tries each.
    /// </summary>
    public enum LibraryCompatibilityDirection
    {
        Above = 0,
        Below = 1,
        Both = 2,
    }

    #region ProvideTeeth Filter
    /// <summary>
    /// Null teeth inside the sequence are dropped and the rest are reduced to their tooth numbers
    /// before delegating. A null teeth sequence or a null entry collection yields an empty list,
    /// not null.
    /// </summary>
    public static IEnumerable<IImplantLibraryEntry> AllowedConfigsForTeethFilter(IEnumerable<Tooth?>? teeth, IEnumerable<IImplantLibraryEntry> filterTheseEntries, bool requireOneElseAll)
    {
        if (teeth == null || filterTheseEntries == null)
        {
            return new List<IImplantLibraryEntry>();
        }

        return AllowedConfigsForTeethFilter(teeth.Where(t => t != null).Select(t => t!.ToothNumber), filterTheseEntries, requireOneElseAll);
    }

    /// <summary>
    /// Keeps an entry when it, or any nested entry, is a config whose selection
    /// IsSelectedAllowedForTeeth accepts for these numbers; requireOneElseAll is passed through
    /// unchanged. Null entries are skipped, and kept entries stay in input order.
    /// </summary>
    public static IEnumerable<IImplantLibraryEntry> AllowedConfigsForTeethFilter(IEnumerable<int>? teeth, IEnumerable<IImplantLibraryEntry> filterTheseEntries, bool requireOneElseAll)
    {
        if (teeth == null || filterTheseEntries == null)
        {
            return new List<IImplantLibraryEntry>();
        }

        List<IImplantLibraryEntry> libraryEntries = new();
        foreach (IImplantLibraryEntry library in filterTheseEntries)
        {
            if (library != null)
            {
                // The predicate casts each visited entry to ImplantConfig with the null-forgiving
                // operator, so it expects IsOrContainsEntryWithCondition to hand it ImplantConfig
                // instances.
                if (library.IsOrContainsEntryWithCondition(c => (c as ImplantConfig)!.IsSelectedAllowedForTeeth(teeth, requireOneElseAll)))
                {
                    libraryEntries.Add(library);
                }
            }
        }

        return libraryEntries;
    }

    /// <summary>
    /// A null tooth or a null entry collection returns an empty list; otherwise the call delegates
    /// by tooth number.
    /// </summary>
    public static IEnumerable<IImplantLibraryEntry> AllowedConfigsForToothFilter(Tooth? tooth, IEnumerable<IImplantLibraryEntry> filterTheseEntries)
    {
        if (tooth == null || filterTheseEntries == null)
        {
            return new List<IImplantLibraryEntry>();
        }

        return AllowedConfigsForToothFilter(tooth.ToothNumber, filterTheseEntries);
    }

    /// <summary>
    /// A tooth number rejected by ToothSorter.INVALID_TOOTH_NUMBER returns an empty list before any
    /// entry is visited.
    /// </summary>
    public static IEnumerable<IImplantLibraryEntry> AllowedConfigsForToothFilter(int toothNumber, IEnumerable<IImplantLibraryEntry> filterTheseEntries)
    {
        if (Teeth.ToothSorter.INVALID_TOOTH_NUMBER(toothNumber) || filterTheseEntries == null)
        {
            return new List<IImplantLibraryEntry>();
        }

        List<IImplantLibraryEntry> libraryEntries = new();
        foreach (IImplantLibraryEntry library in filterTheseEntries)
        {
            if (library != null)
            {
                if (library.IsOrContainsEntryWithCondition(c => (c as ImplantConfig)!.IsSelectedAllowedForTooth(toothNumber)))
                {
                    libraryEntries.Add(library);
                }
            }
        }

        return libraryEntries;
    }

    /// <summary>
    /// Single-entry form of the tooth filter. It returns false for a null entry, a null tooth or an
    /// invalid tooth number; otherwise it returns true when the entry or a nested one is allowed
    /// for that tooth.
    /// </summary>
    public static bool IsOrContainsEntryAllowedForTooth(IImplantLibraryEntry? ile, Tooth? t)
    {
        if (ile == null || t == null || Teeth.ToothSorter.INVALID_TOOTH_NUMBER(t.ToothNumber))
        {
            return false;
        }

        return ile.IsOrContainsEntryWithCondition(c => (c as ImplantConfig)!.IsSelectedAllowedForTooth(t.ToothNumber));
    }
    #endregion

    #region Compatible Filter
    /// <summary>
    /// Uses the config's selected subtype, type or library entry as the reference and delegates to
    /// the entry overload.
    /// </summary>
    public static List<IImplantLibraryEntry> CompatibleFilter(ImplantConfig compatibleToThis, IEnumerable<IImplantLibraryEntry> filterTheseEntries, LibraryCompatibilityDirection compatibilityDirection = LibraryCompatibilityDirection.Both, bool? forceUsePrimaryElseSecondaryIdOfLowerConfig = null)
    {
        return CompatibleFilter(compatibleToThis.SelectedSubTypeOrTypeOrLibraryEntry, filterTheseEntries, compatibilityDirection, forceUsePrimaryElseSecondaryIdOfLowerConfig);
    }

    /// <summary>
    /// Keeps every entry that holds at least one config compatible with compatibleToThis, which
    /// becomes configA of the internal check. The direction therefore says where the candidate lies
    /// relative to the reference. Neither argument is null-checked.
    /// </summary>
    public static List<IImplantLibraryEntry> CompatibleFilter(IImplantLibraryEntry compatibleToThis, IEnumerable<IImplantLibraryEntry> filterTheseEntries, LibraryCompatibilityDirection compatibilityDirection = LibraryCompatibilityDirection.Both, bool? forceUsePrimaryElseSecondaryIdOfLowerConfig = null)
    {
        List<IImplantLibraryEntry> libraryEntries = new();
        foreach (IImplantLibraryEntry library in filterTheseEntries)
        {
            if (library.IsOrContainsEntryWithCondition(c => SelectedIsCompatibleInternal(compatibleToThis, (c as ImplantConfig)!, compatibilityDirection, forceUsePrimaryElseSecondaryIdOfLowerConfig)))
            {
                libraryEntries.Add(library);
            }
        }

        return libraryEntries;
    }

    /// <summary>
    /// Entries that fail IsOrContainsEntryWithRequiredParts are skipped before the compatibility
    /// test. The two conditions search the entry tree separately, so the required part and the
    /// compatible config may come from different nested entries.
    /// </summary>
    public static List<IImplantLibraryEntry> CompatibleFilter(IImplantLibraryEntry compatibleToThis, IEnumerable<IImplantLibraryEntry> filterTheseEntries, ToothPartTypeCollection requireParts, LibraryCompatibilityDirection compatibilityDirection = LibraryCompatibilityDirection.Both, bool? forceUsePrimaryElseSecondaryIdOfLowerConfig = null)
    {
        List<IImplantLibraryEntry> libraryEntries = new();
        foreach (IImplantLibraryEntry library in filterTheseEntries)
        {
            if (library.IsOrContainsEntryWithRequiredParts(requireParts))
            {
                if (library.IsOrContainsEntryWithCondition(c => SelectedIsCompatibleInternal(compatibleToThis, (c as ImplantConfig)!, compatibilityDirection, forceUsePrimaryElseSecondaryIdOfLowerConfig)))
                {
                    libraryEntries.Add(library);
                }
            }
        }

        return libraryEntries;
    }

    /// <summary>
    /// Wraps the single part in a one-element collection and delegates.
    /// </summary>
    public static List<IImplantLibraryEntry> CompatibleFilter(IImplantLibraryEntry compatibleToThis, IEnumerable<IImplantLibraryEntry> filterTheseEntries, ToothPartType requiredPart, LibraryCompatibilityDirection compatibilityDirection = LibraryCompatibilityDirection.Both, bool? forceUsePrimaryElseSecondaryIdOfLowerConfig = null)
    {
        ToothPartTypeCollection requiredParts = new() { requiredPart };
        return CompatibleFilter(compatibleToThis, filterTheseEntries, requiredParts, compatibilityDirection, forceUsePrimaryElseSecondaryIdOfLowerConfig);
    }

    /// <summary>
    /// Keeps entries holding a config that the sleeve accepts through IsCompatiblToImplant for the
    /// given kit keyword. Direction and the ID rules play no part here.
    /// </summary>
    public static List<IImplantLibraryEntry> CompatibleFilter(SurgicalGuide.Sleeve compatibleToThis, string kitKeyword, IEnumerable<IImplantLibraryEntry> filterTheseEntries)
    {
        List<IImplantLibraryEntry> libraryEntries = new();
        foreach (IImplantLibraryEntry library in filterTheseEntries)
        {
            if (library.IsOrContainsEntryWithCondition(c => compatibleToThis.IsCompatiblToImplant(kitKeyword, (c as ImplantConfig)!)))
            {
                libraryEntries.Add(library);
            }
        }

        return libraryEntries;
    }

    /// <summary>
    /// At least one of the two entries must be a leaf without children. If both have children, an
    /// attached debugger gets an ArgumentException and otherwise false is returned. Example: A is a
    /// leaf entry and B is a library with nested entries. A is wrapped into a config and B's tree
    /// is searched, and the direction, given relative to A, is flipped because B's candidates take
    /// the first argument of the internal check.
    /// </summary>
    public static bool SelectedIsCompatible(IImplantLibraryEntry configA, IImplantLibraryEntry configB, LibraryCompatibilityDirection compatibilityDirection = LibraryCompatibilityDirection.Both, bool? forceUsePrimaryElseSecondaryIdOfLowerConfig = null)
    {
        if (configA.HasChilds && configB.HasChilds)
        {
            if (Debugger.IsAttached)
            {
                throw new System.ArgumentException("Dear Developer: either configA or configB must be concrete configs with an entry selected, that has no subentries. Otherwise compatibility is undefined");
            }

            return false;
        }

        ImplantConfig configWithoutChilds = new();
        // When both are leaves, A is the wrapped config and B the searched entry.
        configWithoutChilds.SetSelectedRecursive(!configA.HasChilds ? configA : configB); //assertion: at leat one must not have childs

        IImplantLibraryEntry configWithChild = !configA.HasChilds ? configB : configA; //assertion: at leat one must have childs
        // True exactly when A is the wrapped leaf, that is, when B's entries will occupy the first
        // argument of the internal check.
        bool configWithChildIsA = !configA.HasChilds;

        // Both needs no flip, because the internal check then compares the ID lists in both roles.
        if (compatibilityDirection != LibraryCompatibilityDirection.Both && configWithChildIsA)
        {
            // switch direction
            compatibilityDirection = compatibilityDirection == LibraryCompatibilityDirection.Above ? LibraryCompatibilityDirection.Below : LibraryCompatibilityDirection.Above;
        }

        return configWithChild.IsOrContainsEntryWithCondition(c => SelectedIsCompatibleInternal(c as ImplantConfig, configWithoutChilds, compatibilityDirection, forceUsePrimaryElseSecondaryIdOfLowerConfig));
    }

    /// <summary>
    /// B's selected subtype, type or entry stands in for B. Null arguments or a null selection are
    /// traced and give false, and two entries with children break into an attached debugger instead
    /// of throwing.
    /// </summary>
    public static bool SelectedIsCompatible(IImplantLibraryEntry configA, ImplantConfig configB, LibraryCompatibilityDirection compatibilityDirection = LibraryCompatibilityDirection.Both, bool? forceUsePrimaryElseSecondaryIdOfLowerConfig = null)
    {
        if (configA == null || configB == null)
        {
            Trace.WriteLine("SelectedIsCompatible Error: not compatible because at least one config was null");
            return false;
        }

        if (configB.SelectedSubTypeOrTypeOrLibraryEntry == null)
        {
            Trace.WriteLine("SelectedIsCompatible Error: not compatible because SelectedSubTypeOrTypeOrLibraryEntry of config b is null");
            return false;
        }

        if (configA.HasChilds && configB.SelectedSubTypeOrTypeOrLibraryEntry.HasChilds)
        {
            if (Debugger.IsAttached)
            {
                Trace.WriteLine("Dear Developer: either configA or configB must be concrete configs with an entry selected, that has no subentries. Otherwise compatibility is undefined");
                Debugger.Break();
            }

            return false;
        }

        ImplantConfig configWithoutChilds = new();
        configWithoutChilds.SetSelectedRecursive(!configA.HasChilds ? configA : configB.SelectedSubTypeOrTypeOrLibraryEntry); //assertion: at leat one must not have childs

        IImplantLibraryEntry configWithChild = !configA.HasChilds ? configB.SelectedSubTypeOrTypeOrLibraryEntry : configA; //assertion: at leat one must have childs
        bool configWithChildIsA = !configA.HasChilds;

        if (compatibilityDirection != LibraryCompatibilityDirection.Both && configWithChildIsA)
        {
            // switch direction
            compatibilityDirection = compatibilityDirection == LibraryCompatibilityDirection.Above ? LibraryCompatibilityDirection.Below : LibraryCompatibilityDirection.Above;
        }

        return configWithChild.IsOrContainsEntryWithCondition(c => SelectedIsCompatibleInternal(c as ImplantConfig, configWithoutChilds, compatibilityDirection, forceUsePrimaryElseSecondaryIdOfLowerConfig));
    }

    /// <summary>
    /// Both configs are reduced to their selected entries; after that the logic matches the entry
    /// overload, including the direction flip when A's entry is the leaf.
    /// </summary>
    public static bool SelectedIsCompatible(ImplantConfig configA, ImplantConfig configB, LibraryCompatibilityDirection compatibilityDirection = LibraryCompatibilityDirection.Both, bool? forceUsePrimaryElseSecondaryIdOfLowerConfig = null)
    {
        if (configA == null || configB == null)
        {
            Trace.WriteLine("SelectedIsCompatible Error: not compatible because at least one config was null");
            return false;
        }

        if (configA.SelectedSubTypeOrTypeOrLibraryEntry == null || configB.SelectedSubTypeOrTypeOrLibraryEntry == null)
        {
            Trace.WriteLine("SelectedIsCompatible Error: not compatible because SelectedSubTypeOrTypeOrLibraryEntry of at least one config was null");
            return false;
        }

        if (configA.SelectedSubTypeOrTypeOrLibraryEntry.HasChilds && configB.SelectedSubTypeOrTypeOrLibraryEntry.HasChilds)
        {
            if (Debugger.IsAttached)
            {
                Trace.WriteLine("Dear Developer: either configA or configB must be concrete configs with an entry selected, that has no subentries. Otherwise compatibility is undefined");
                Debugger.Break();
            }

            return false;
        }

        ImplantConfig configWithoutChilds = new();
        configWithoutChilds.SetSelectedRecursive(!configA.SelectedSubTypeOrTypeOrLibraryEntry.HasChilds ? configA.SelectedSubTypeOrTypeOrLibraryEntry : configB.SelectedSubTypeOrTypeOrLibraryEntry); //assertion: at leat one must not have childs

        IImplantLibraryEntry configWithChild = !configA.SelectedSubTypeOrTypeOrLibraryEntry.HasChilds ? configB.SelectedSubTypeOrTypeOrLibraryEntry : configA.SelectedSubTypeOrTypeOrLibraryEntry; //assertion: at leat one must have childs
        bool configWithChildIsA = !configA.SelectedSubTypeOrTypeOrLibraryEntry.HasChilds;

        if (compatibilityDirection != LibraryCompatibilityDirection.Both && configWithChildIsA)
        {
            // switch direction
            compatibilityDirection = compatibilityDirection == LibraryCompatibilityDirection.Above ? LibraryCompatibilityDirection.Below : LibraryCompatibilityDirection.Above;
        }

        return configWithChild.IsOrContainsEntryWithCondition(c => SelectedIsCompatibleInternal(c as ImplantConfig, configWithoutChilds, compatibilityDirection, forceUsePrimaryElseSecondaryIdOfLowerConfig));
    }

    /// <summary>
    /// Wraps the entry in a fresh ImplantConfig through SetSelectedRecursive so that the
    /// ImplantConfig overload can read its selected ID lists.
    /// </summary>
    private static bool SelectedIsCompatibleInternal(IImplantLibraryEntry configA, ImplantConfig configB, LibraryCompatibilityDirection compatibilityDirection, bool? forceUsePrimaryElseSecondaryIdOfLowerConfig)
    {
        ImplantConfig convertToAssureTypeAsToStartWithShortestLists = new();
        convertToAssureTypeAsToStartWithShortestLists.SetSelectedRecursive(configA);
        return SelectedIsCompatibleInternal(convertToAssureTypeAsToStartWithShortestLists, configB, compatibilityDirection, forceUsePrimaryElseSecondaryIdOfLowerConfig);
    }

    /// <summary>
    /// Returns true on the first ID string shared by the compared lists. It returns false when a
    /// selection is missing, when either selection still has children, or when nothing matches.
    /// </summary>
    private static bool SelectedIsCompatibleInternal(ImplantConfig configA, ImplantConfig configB, LibraryCompatibilityDirection compatibilityDirection, bool? forceUsePrimaryElseSecondaryIdOfLowerConfig)
    {
        if (configA.SelectedSubTypeOrTypeOrLibraryEntry == null || configB.SelectedSubTypeOrTypeOrLibraryEntry == null)
        {
            return false;
        }

        if (configA.SelectedSubTypeOrTypeOrLibraryEntry.HasChilds || configB.SelectedSubTypeOrTypeOrLibraryEntry.HasChilds)
        {
            if (Debugger.IsAttached)
            {
                Trace.WriteLine("Dear Developer: either config must be concrete config with an entry selected, that has no subentries. Otherwise IsImplant is not defined");
                Debugger.Break();
            }

            return false;
        }

        // A forced secondary-ID rule needs a definite direction. With Both, the force is dropped
        // and the default rules below decide instead.
        if (forceUsePrimaryElseSecondaryIdOfLowerConfig != null && !forceUsePrimaryElseSecondaryIdOfLowerConfig.Value && compatibilityDirection == LibraryCompatibilityDirection.Both)
        {
            if (Debugger.IsAttached)
            {
                Trace.WriteLine("Dear Developer: Which config should be used as lower config? Please set compatibility Direction to something else than Both");
                Debugger.Break();
            }

            forceUsePrimaryElseSecondaryIdOfLowerConfig = null;
        }

        // A force value of true compares only connection IDs, whatever the direction and whether
        // or not either config is an implant.
        if (forceUsePrimaryElseSecondaryIdOfLowerConfig != null)
        {
            if (forceUsePrimaryElseSecondaryIdOfLowerConfig.Value)
            {
                foreach (string id in configA!.SelectedImplantConnectionIDs)
                {
                    if (configB!.SelectedImplantConnectionIDs.Contains(id))
                    {
                        return true;
                    }
                }

                return false;
            }
            else
            {
                // Force is false and the direction is Above or Below here, so this flag reduces to
                // direction == Above. Example: with Above, A.SelectedSecondaryStructureIDs {"X"}
                // and B.SelectedImplantConnectionIDs {"X"} give true. Below instead looks for B's
                // secondary IDs among A's connection IDs.
                bool useSecondaryIdOfUpperConfig = false;
                if (forceUsePrimaryElseSecondaryIdOfLowerConfig != null)
                {
                    useSecondaryIdOfUpperConfig = forceUsePrimaryElseSecondaryIdOfLowerConfig.Value && compatibilityDirection == LibraryCompatibilityDirection.Below ||
                                                        !forceUsePrimaryElseSecondaryIdOfLowerConfig.Value && compatibilityDirection == LibraryCompatibilityDirection.Above;
                }
                if (useSecondaryIdOfUpperConfig)
                {
                    foreach (string id in configA!.SelectedSecondaryStructureIDs)
                    {
                        if (configB!.SelectedImplantConnectionIDs.Contains(id))
                        {
                            return true;
                        }
                    }
                }
                else
                {
                    foreach (string id in configB!.SelectedSecondaryStructureIDs)
                    {
                        if (configA!.SelectedImplantConnectionIDs.Contains(id))
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }

        // Default rules, chosen by ConfigIsImplant on each side.
        if (ConfigIsImplant(configA) && ConfigIsImplant(configB))
        {
            return false; // two implants are never compatible with each other
        }
        else if (ConfigIsImplant(configA) || ConfigIsImplant(configB))
        {
            // compare only by implant connection
            if (ConfigIsImplant(configA) && compatibilityDirection == LibraryCompatibilityDirection.Below)
            {
                return false;
            }
            else if (ConfigIsImplant(configB) && compatibilityDirection == LibraryCompatibilityDirection.Above)
            {
                return false;
            }

            // Exactly one side is an implant here. Below was rejected when A is the implant and
            // Above when B is; otherwise the configs match if they share any implant connection
            // ID.
            foreach (string id in configA!.SelectedImplantConnectionIDs)
            {
                if (configB!.SelectedImplantConnectionIDs.Contains(id))
                {
                    return true;
                }
            }
        }
        else
        {
            // compare by secondary structure

            if (compatibilityDirection == LibraryCompatibilityDirection.Above || compatibilityDirection == LibraryCompatibilityDirection.Both)
            {
                // For Above or Both, A's secondary structure IDs are matched against B's
                // connection IDs.
                foreach (string id in configA!.SelectedSecondaryStructureIDs)
                {
                    if (configB!.SelectedImplantConnectionIDs.Contains(id))
                    {
                        return true;
                    }
                }
            }

            if (compatibilityDirection == LibraryCompatibilityDirection.Below || compatibilityDirection == LibraryCompatibilityDirection.Both)
            {
                // For Below or Both, A's connection IDs are matched against B's secondary
                // structure IDs. With Both, a match in either test returns true.
                foreach (string id in configA!.SelectedImplantConnectionIDs)
                {
                    if (configB!.SelectedSecondaryStructureIDs.Contains(id))
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// A config counts as an implant when its selection has an implant-planning file name that is
    /// not null, empty or whitespace. A selection with children is never an implant and breaks into
    /// an attached debugger. The selection itself is not null-checked.
    /// </summary>
    public static bool ConfigIsImplant(ImplantConfig config)
    {
        if (config.SelectedSubTypeOrTypeOrLibraryEntry.HasChilds)
        {
            if (Debugger.IsAttached)
            {
                Trace.WriteLine("Dear Developer: either config must be concrete config with an entry selected, that has no subentries. Otherwise IsImplant is not defined");
                Debugger.Break();
            }

            return false;
        }

        return !string.IsNullOrWhiteSpace(config.SelectedImplantForImplantPlanningFilename);
    }
    #endregion

    #region RegulatoryClearance Filter
    /// <summary>
    /// Keeps entries whose tree holds a config that passes
    /// LibraryHasRequiredRegulatoryMarketClearance for the clearances the software requires. With
    /// checkSignature false, the signed argument is always true. A null result counts as passing. A
    /// null collection gives an empty list, null entries are skipped, and the result is
    /// materialized with ToList.
    /// </summary>
    public static IEnumerable<IImplantLibraryEntry> ConfigsWithRegulatoryClearanceFilter(IEnumerable<IImplantLibraryEntry>? filterTheseEntries, string? marketClearancesRequiredBySoftware, bool checkSignature)
    {
        if (filterTheseEntries == null)
        {
            return new List<IImplantLibraryEntry>();
        }

        return filterTheseEntries.Where(ile => ile != null && ile.IsOrContainsEntryWithCondition(c => ImplantLibraryRegulatoryClearance.LibraryHasRequiredRegulatoryMarketClearance(marketClearancesRequiredBySoftware, (c as ImplantConfig)!.SelectedRegulatoryClearance, (c as ImplantConfig)!.SelectedRegulatoryUnavailability, checkSignature ? (c as ImplantConfig)!.IsSignedConfig : true).GetValueOrDefault(true))).ToList();
    }
    #endregion
}
