using System;
using System.Collections.Generic;
using System.Linq;
using DentalBaseDotNet;

namespace EvreNor
{
    public class ImplantLibraryRegulatoryClearance
    {
        /// <summary>
        /// Gets the list of regulatory clearance that is required by the sofware
        /// </summary>
        /// <returns>The list as a comma separated string</returns>
        public static string DetermineMarketClearancesRequiredBySoftware(bool? forAbutmentCADOnly)
        {
            // A null argument falls back to the application mode: outside implant planning mode,
            // the abutment CAD list is used. The ternary binds after ??, so the whole coalesce
            // picks the list.
            return string.Join(",", forAbutmentCADOnly ?? !Config.ApplicationSettings.ImplantPlanningMode ? Config.ApplicationSettings.RegulatoryMarketComplianceRequiredForAbutmentCAD : Config.ApplicationSettings.RegulatoryMarketComplianceRequired);
        }

        /// <summary>
        /// The overloads only feed the config's clearance, unavailability and signature state into
        /// the string-based check.
        /// </summary>
        public static bool? LibraryHasRequiredRegulatoryMarketClearance(ImplantConfig implantConfig, string marketClearancesRequiredBySoftware)
        {
            return LibraryHasRequiredRegulatoryMarketClearance(marketClearancesRequiredBySoftware, implantConfig.SelectedRegulatoryClearance, implantConfig.SelectedRegulatoryUnavailability, implantConfig.IsSignedConfig);
        }

        public static bool? LibraryHasRequiredRegulatoryMarketClearance(ImplantConfig implantConfig, string marketClearancesRequiredBySoftware, out List<string> missingClearances, out List<string> forbiddenMarkets, out bool signatureIsMissing)
        {
            return LibraryHasRequiredRegulatoryMarketClearance(marketClearancesRequiredBySoftware, implantConfig.SelectedRegulatoryClearance, implantConfig.SelectedRegulatoryUnavailability, implantConfig.IsSignedConfig, out missingClearances, out forbiddenMarkets, out signatureIsMissing);
        }

        public static bool? LibraryHasRequiredRegulatoryMarketClearance<T>(EvreNor.SurgicalGuide.LibraryDataForDentalScene<T> implantConfig, string marketClearancesRequiredBySoftware) where T : class
        {
            return LibraryHasRequiredRegulatoryMarketClearance(marketClearancesRequiredBySoftware, implantConfig.RegulatoryClearance, implantConfig.RegulatoryUnavailability, implantConfig.IsSignedAndOfIntegrity);
        }
        public static bool? LibraryHasRequiredRegulatoryMarketClearance<T>(EvreNor.SurgicalGuide.LibraryDataForDentalScene<T> implantConfig, string marketClearancesRequiredBySoftware, out List<string> missingClearances, out List<string> forbiddenMarkets, out bool signatureIsMissing) where T : class
        {
            return LibraryHasRequiredRegulatoryMarketClearance(marketClearancesRequiredBySoftware, implantConfig.RegulatoryClearance, implantConfig.RegulatoryUnavailability, implantConfig.IsSignedAndOfIntegrity, out missingClearances, out forbiddenMarkets, out signatureIsMissing);
        }

        public static bool? LibraryHasRequiredRegulatoryMarketClearance(string marketClearancesRequiredBySoftware, string regulatoryClearancesInLibrary, string regulatoryUnavailabilityInLibrary, bool libraryIsSigned)
        {
            return LibraryHasRequiredRegulatoryMarketClearance(marketClearancesRequiredBySoftware, regulatoryClearancesInLibrary, regulatoryUnavailabilityInLibrary, libraryIsSigned, out _, out _, out _);
        }

        /// <summary>
        /// Verfies if the required regulatory clearances for the software are all there and can be used accordingly
        /// </summary>
        /// <param name="marketClearancesRequiredBySoftware">List of clearances a library/implant has to have (at least)</param>
        /// <param name="regulatoryClearancesInLibrary">the clearances that are available</param>
        /// <param name="regulatoryUnavailabilityInLibrary">Markets in which the library is unavailable. A required market listed here prevents the config to be used</param>
        /// <param name="libraryIsSigned">Whether the library is signed</param>
        /// <param name="missingClearances">List of Clearances that are required, but not available (state is in the file)</param>
        /// <param name="forbiddenMarkets">Clearances where we must switch off the product</param>
        /// <param name="signatureIsMissing">True if clearances are required but the library is not signed</param>
        /// <returns>True if every required state is fulfilled, null if no state is required by the software but a implant can be used</returns>
        public static bool? LibraryHasRequiredRegulatoryMarketClearance(string marketClearancesRequiredBySoftware, string regulatoryClearancesInLibrary, string regulatoryUnavailabilityInLibrary, bool libraryIsSigned, out List<string> missingClearances, out List<string> forbiddenMarkets, out bool signatureIsMissing)
        {
            var requiredRegulatoryMarkets = ParseRegulatoryMarketList(marketClearancesRequiredBySoftware);
            var regulatoryApprovedMarkets = ParseRegulatoryMarketList(regulatoryClearancesInLibrary);
            var regulatoryUnavailableMarkets = ParseRegulatoryMarketList(regulatoryUnavailabilityInLibrary);

            // Market names are compared ignoring case. Duplicates are already removed when the
            // lists are parsed.
            missingClearances = requiredRegulatoryMarkets.Except(regulatoryApprovedMarkets, StringComparer.InvariantCultureIgnoreCase).ToList();
            forbiddenMarkets = requiredRegulatoryMarkets.Intersect(regulatoryUnavailableMarkets, StringComparer.InvariantCultureIgnoreCase).ToList();
            // A signature is demanded only when at least one market is required.
            signatureIsMissing = requiredRegulatoryMarkets.Any() && !libraryIsSigned;

            // The out lists are filled before this early return, so they are empty whenever the
            // result is null.
            if (!requiredRegulatoryMarkets.Any())
            {
                return null;
            }

            if (forbiddenMarkets.Any() || missingClearances.Any() || signatureIsMissing)
            {
                return false;
            }

            return true;
        }

        public static IEnumerable<string> ParseRegulatoryMarketList(string list)
        {
            if (list == null)
            {
                return new List<string>();
            }
            // Both ';' and ',' separate entries. Blank entries and "*" are dropped, so "*" never
            // counts as a market. The result is lazy and is re-evaluated on each enumeration.
            var ret = list.Split(new char[] { ';', ',' }).Select(s => s.Trim()).Distinct(StringComparer.InvariantCultureIgnoreCase).Where(s => !string.IsNullOrWhiteSpace(s) && s != "*");
            return ret;
        }

        /// <summary>
        /// Markets that are listed both as cleared and as unavailable for a library
        /// </summary>
        public static IEnumerable<string> FindRegulatoryClearanceInconsistencies(string regulatoryClearance, string regulatoryUnavailability)
        {
            var foundClearances = ParseRegulatoryMarketList(regulatoryClearance);
            var foundUnavailabilities = ParseRegulatoryMarketList(regulatoryUnavailability);

            return foundClearances.Intersect(foundUnavailabilities, StringComparer.InvariantCultureIgnoreCase);
        }

    }
}
