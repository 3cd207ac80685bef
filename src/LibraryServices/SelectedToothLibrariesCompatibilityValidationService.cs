/*
 * Checks the drill protocol, sleeve, kit and implant selected for a tooth against each other and
 * turns each mismatch into a translated warning text. CheckTooth builds the warnings for one
 * tooth. The two CheckConfiguration methods call it, show an error message box when there are
 * warnings and return whether the configuration passed. One shared instance is reached through
 * DefaultInstance.
 */
using DentalConfig;
using EvreNor.SurgicalGuide;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace EvreNor.LibraryServices
{
    public class SelectedToothLibrariesCompatibilityValidationService
    {
        private static SelectedToothLibrariesCompatibilityValidationService _defaultInstance;

        private SelectedToothLibrariesCompatibilityValidationService() { }

        /// <summary>
        /// The instance is created on first access and reused afterwards. The constructor is
        /// private, so this property is the only way to get one.
        /// </summary>
        public static SelectedToothLibrariesCompatibilityValidationService DefaultInstance => _defaultInstance = _defaultInstance ?? new SelectedToothLibrariesCompatibilityValidationService();
        
        /// <summary>
        /// Returns an empty list when nothing conflicts or when the tooth has no sleeve. The drill
        /// protocol block needs HasDrillProtocol to be true, while the last check needs it false or
        /// null, so the two blocks never both run for one tooth.
        /// </summary>
        public List<string> CheckTooth(Tooth t)
        {
            var implant = t[ToothPartType.ImplantForImplantPlanning];
            Sleeve sleeve = t.SurgicalGuideConfiguration?.Sleeve;
            Kit kit = t.SurgicalGuideConfiguration?.SurgicalKitData;
            DrillProtocol protocol = t.SurgicalGuideConfiguration?.DrillProtocol;
            List<string> warningList = new List<string>();

            // The kit check is skipped when the protocol names no kit. Otherwise a tooth without
            // kit data warns unless the protocol's kit keyword is itself null. Unset offsets count
            // as 0 and differences up to 0.1 pass, so protocol offset 1.0 against an unset sleeve
            // offset differs by 1.0 and warns.
            if (protocol != null && sleeve != null && (sleeve?.HasDrillProtocol ?? false))
            {
                // check if sleeve is suited for drill protocol
                if(!protocol.CompatibleSleeves.Contains(sleeve.CAMDescriptorForSelected)) warningList.Add(ConfigBase.Translation["SelectedToothLibrariesCompatibilityValidationService.Warning.DrillProtocolSleeve"]);

                // check, if kit is suited for drill protocol
                if (protocol.Kit != null) 
                        if (protocol.Kit.KitKeyword != kit?.KitKeyword)
                            warningList.Add(ConfigBase.Translation["SelectedToothLibrariesCompatibilityValidationService.Warning.DrillProtocolKit"]);
                        
                // check, if implant is suited for drill protocol 
                if (!protocol.CompatibleImplants.Contains(t.ImplantConfigs.ImplantForImplantPlanningConfig.GetCompatibilityIDOrImplantID())) 
                    warningList.Add(ConfigBase.Translation["SelectedToothLibrariesCompatibilityValidationService.Warning.DrillProtocolImplant"]);
                
                // check, if sleeve Offset is suited for drill protocol
                if (Math.Abs((protocol.SleeveOffset ?? 0 )  - (sleeve.PositionOffset ?? 0)) > 0.1)  warningList.Add(ConfigBase.Translation["SelectedToothLibrariesCompatibilityValidationService.Warning.DrillProtocolSleeveOffset"]);
            }

            // Applies only to sleeves that are neither universal nor tied to a drill protocol,
            // with a null flag read as false.
            if (sleeve != null && !(sleeve.IsUniversal ?? false) && !(sleeve.HasDrillProtocol ?? false)) 
                    if (!sleeve.IsCompatiblToImplant(kit?.KitKeyword, t.ImplantConfigs.ImplantForImplantPlanningConfig))
                        warningList.Add(ConfigBase.Translation["SelectedToothLibrariesCompatibilityValidationService.Warning.SleeveImplant"]);

            return warningList;
        }
        
        /// <summary>
        /// Returns true only when CheckTooth found nothing. Otherwise it shows the call-to-action
        /// text followed by one warning per line in an error box, and returns false.
        /// </summary>
        public bool CheckConfigurationForTooth(Tooth t)
        {
            var warningList = CheckTooth(t);
            if (warningList.Any())
            {
                var message = $"{ConfigBase.Translation["SelectedToothLibrariesCompatibilityValidationService.Warning.CallToActionText"]}" +
                    $"\n{string.Join("\n", warningList)}";
                var title = $"{ConfigBase.Translation["SelectedToothLibrariesCompatibilityValidationService.Warning.CallToActionTitle"]}";
                SolverenMessageBox.Show(message, title, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
            return warningList.Count == 0;
        }
        
        /// <summary>
        /// Shows the warnings of all teeth in one error box, each tooth under a heading with its
        /// ToothNumberForDisplay. Returns true only when no tooth produced a warning, so an empty
        /// list returns true and shows nothing. A tooth listed twice keeps a single entry.
        /// </summary>
        public bool CheckConfigurationForTeeth(List<Tooth> teeth)
        {
            Dictionary<Tooth, List<string>> toothWarnings = new Dictionary<Tooth, List<string>>();
            foreach (var tooth in teeth)
            {
                var warningList = CheckTooth(tooth);
                if (warningList.Any())
                {
                    toothWarnings[tooth] = warningList;
                }
            }

            if (toothWarnings.Any())
            {
                var sb = new StringBuilder();
                sb.AppendLine($"{ConfigBase.Translation["SelectedToothLibrariesCompatibilityValidationService.Warning.CallToActionText"]}");
                foreach (var toothWarning in toothWarnings)
                {
                    sb.AppendLine();
                    sb.AppendLine($"{ConfigBase.Translation["SelectedToothLibrariesCompatibilityValidationService.Warning.Tooth"]}{toothWarning.Key.ToothNumberForDisplay}");
                    sb.AppendLine($"{string.Join("\n", toothWarning.Value)}");
                }
                var title = $"{ConfigBase.Translation["SelectedToothLibrariesCompatibilityValidationService.Warning.CallToActionTitle"]}";
                SolverenMessageBox.Show(sb.ToString(), title, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }

            return toothWarnings.Count == 0;
        }

    }
}
