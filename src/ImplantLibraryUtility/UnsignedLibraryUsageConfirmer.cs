using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using DentalBaseDotNet;
using DentalConfig;
using EvreNor.SurgicalGuide;
using EnumerableExtensions;
using DrillProtocol = EvreNor.SurgicalGuide.DrillProtocol;

namespace EvreNor.ImplantLibraryUtility
{
    /// <summary>
    /// Check unsigned libraries. Show messages and overwrite usage of unsigned library with value in config
    /// </summary>
    public class UnsignedLibraryUsageConfirmer
    {
        /// <summary>
        /// Different types of confirmers help to use different messagebox appearances
        /// </summary>
        public enum UnsignedLibraryUsageConfirmerType
        {
            /// <summary>
            /// Type used for report generation
            /// </summary>
            Report,

            /// <summary>
            /// Type used when package starts with an unsigned configuration model.
            /// Unsigned configuration is being cloned to user folder.
            /// </summary>
            ImplantPositioningStartup,

            /// <summary>
            /// Type used when unsigned configuration model is being selected in PlanImplant.
            /// Unsigned configuration is being cloned to user folder.
            /// </summary>
            ImplantPositioningSelection
        }

        /// <summary>
        /// Button label keys, in the order the message box returns indexes for; index 0 is the
        /// proceed choice and any other index counts as cancel.
        /// </summary>
        private readonly List<string> _selections;
        /// <summary>
        /// Translation key for the message text; passed to the message box without a lookup, unlike
        /// the title.
        /// </summary>
        private readonly string _description;
        /// <summary>
        /// Translation key, resolved through ConfigBase.Translation only when the box is shown.
        /// </summary>
        private readonly string _title;

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="title">message box title</param>
        /// <param name="description">message</param>
        /// <param name="selections">ButtonText</param>
        public UnsignedLibraryUsageConfirmer(string title, string description, List<string> selections)
        {
            _title = title;
            _description = description;
            _selections = selections;
        }

        /// <summary>
        /// Predefined constructor calls for each scenario
        /// </summary>
        /// <param name="type">scenario to handle</param>
        /// <returns>setup configured confirmer instance</returns>
        public static UnsignedLibraryUsageConfirmer CreateUnsignedLibraryUsageConfirmer(UnsignedLibraryUsageConfirmerType type)
        {
            // All three scenarios share the title key, and the first button is always a continue
            // key, because CheckForUnsignedComponents reads selection 0 as proceed.
            switch (type)
            {
                case UnsignedLibraryUsageConfirmerType.Report:
                    return new UnsignedLibraryUsageConfirmer("UnsignedLibraryInformation.Settings.Title",
                                                             "UnsignedLibraryInformation.Description",
                                                             new List<string> {
                                                                                  "UnsignedLibraryInformation.Report.Continue",
                                                                                  "UnsignedLibraryInformation.Report.Cancel"
                                                                              }
                        );

                case UnsignedLibraryUsageConfirmerType.ImplantPositioningStartup:
                    return new UnsignedLibraryUsageConfirmer("UnsignedLibraryInformation.Settings.Title",
                                                             "UnsignedLibraryInformation.Description",
                                                             new List<string> {
                                                                                  "UnsignedLibraryInformation.ImplantPositioning.Continue",
                                                                                  "UnsignedLibraryInformation.ImplantPositioningStartup.Cancel"
                                                                              }
                        );

                case UnsignedLibraryUsageConfirmerType.ImplantPositioningSelection:
                    return new UnsignedLibraryUsageConfirmer("UnsignedLibraryInformation.Settings.Title",
                                                             "UnsignedLibraryInformation.ImplantPositioningSelection.Description",
                                                             new List<string> {
                                                                                  "UnsignedLibraryInformation.ImplantPositioning.Continue",
                                                                                  "UnsignedLibraryInformation.ImplantPositioningSelection.Cancel"
                                                                              }
                        );

                default:
                    // Any enum value without a case here fails at once rather than yielding a
                    // confirmer with no buttons.
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        /// <summary>
        /// Shows a messagebox to user with the available options.
        /// </summary>
        /// <param name="unsignedLibrariesInformation">unsigned component to show</param>
        /// <returns>user selection</returns>
        private int ShowUnsignedLibrariesMessageBox(List<UnsignedLibraryInformation> unsignedLibrariesInformation)
        {
            // TryFindResource returns null when the template is missing, and the as-cast also
            // gives null for a resource of another type; null is passed on as is.
            var unsignedLibrariesTemplate = Application.Current.TryFindResource("UnsignedLibrariesMessageBoxTemplate") as DataTemplate;

            var multiMessageBoxSettings = new MultiMessageBoxOptionsSettings<UnsignedLibraryInformation>(
                                                                             ConfigBase.Translation[_title],
                                                                             unsignedLibrariesTemplate,
                                                                             unsignedLibrariesInformation,
                                                                             new List<int>(),
                                                                             unsignedLibrariesInformation.First()
                                                                            );

            // The entries are only listed for information; the user answers through the buttons,
            // not by picking an entry.
            multiMessageBoxSettings.PresentationOnly = true;
            multiMessageBoxSettings.ItemContainerStyle = Application.Current.TryFindResource("OnlyPresentationItemContainerStyle") as Style;

            var result = MultiMessageBoxWithOptions.Show(
                                                         _description,
                                                         multiMessageBoxSettings,
                                                         _selections
                                                        );

            // Index of the clicked button within _selections.
            return result.Result;
        }

        /// <summary>
        /// Check a single sleeve and a single kit for unsigned usage and show a messagebox if necessary. Since
        /// this overload has no implant configuration, a messagebox with only sleeve and kit is displayed.
        /// 
        /// <seealso cref="UnsignedLibraryUsageConfirmer.CheckForUnsignedComponents(List{Tooth},List{EvreNor.ImplantPlanning.AnchorPin})"/> 
        /// </summary>
        /// <param name="sleeveConfig">sleeve to check</param>
        /// <param name="kitConfig">kit</param>
        /// <param name="drillProtocolConfig"></param>
        /// <returns>false when user has nselected the cancel option</returns>
        public bool CheckForUnsignedComponents(Sleeve sleeveConfig, Kit kitConfig, DrillProtocol drillProtocolConfig)
        {
            // Null arguments are simply left out, so any of the three may be null; with all null
            // the lists stay empty and the call returns true without showing anything.
            var sleeveConfigs = new List<Sleeve>();
            var kitConfigs = new List<Kit>();
            var drillProtocolConfigs = new List<DrillProtocol>();

            if (sleeveConfig != null)
            {
                sleeveConfigs.Add(sleeveConfig);
            }

            if (kitConfig != null)
            {
                kitConfigs.Add(kitConfig);
            }

            if (drillProtocolConfig != null)
            {
                drillProtocolConfigs.Add(drillProtocolConfig);
            }

            // No implant configuration exists in this overload, so the box can list only sleeve,
            // kit and drill protocol entries.
            return CheckForUnsignedComponents(
                                              new List<ImplantConfig>(),
                                              sleeveConfigs,
                                              kitConfigs,
                                              drillProtocolConfigs
                                             );
        }

        /// <summary>
        /// Check the parameters for unsigned usage and show a messagebox if necessary.
        /// </summary>
        /// <param name="implantConfigs">implant models to check</param>
        /// <param name="sleeveConfigs">sleeve to check</param>
        /// <param name="kitConfigs"></param>
        /// <param name="drillProtocolConfigs"></param>
        /// <returns>false when user has nselected the cancel option</returns>
        protected bool CheckForUnsignedComponents(
                                                  List<ImplantConfig> implantConfigs,
                                                  List<Sleeve> sleeveConfigs,
                                                  List<Kit> kitConfigs,
                                                  List<DrillProtocol> drillProtocolConfigs)
        {
            var unsignedLibrariesList = new List<UnsignedLibraryInformation>();

            // create lists of unsigned sleeve and kit configurations
            // that were not yet confirmed for usage
            var uniqueImplantConfigSet = new List<ImplantConfig>();
            var uniqueSleeveSet = new List<Sleeve>();
            var uniqueKitSet = new List<Kit>();
            var uniqueDrillProtocol = new List<DrillProtocol>();

            // Entries already confirmed through UseAnyWay are skipped, so a confirmed library is
            // not asked about again. The lists are not de-duplicated: the same object added twice
            // appears twice in the box.
            implantConfigs
               .Where(ic => !ic.IsSignedConfig && !ic.UseAnyWay)
               .ForEach(uniqueImplantConfigSet.Add);

            sleeveConfigs
               .Where(s => !s.IsSigned && !s.UseAnyWay)
               .ForEach(uniqueSleeveSet.Add);

            kitConfigs
               .Where(k => !k.IsSigned && !k.UseAnyWay)
               .ForEach(uniqueKitSet.Add);

            drillProtocolConfigs
                .Where(d => !d.IsSigned && !d.UseAnyWay)
                .ForEach(uniqueDrillProtocol.Add);

            // Implants, sleeves, kits and drill protocols are listed in this order in the box.
            // Kits are shown by KitKeyword and the other kinds by CAMDescriptorForSelected.
            unsignedLibrariesList.AddRange(
                                           uniqueImplantConfigSet
                                              .Select(e => new UnsignedLibraryInformation(e.CAMDescriptorForSelected))
                                          );
            unsignedLibrariesList.AddRange(
                                           uniqueSleeveSet.Select(e => new UnsignedLibraryInformation(e.CAMDescriptorForSelected))
                                          );
            unsignedLibrariesList.AddRange(
                                           uniqueKitSet.Select(e => new UnsignedLibraryInformation(e.KitKeyword))
                                          );
            unsignedLibrariesList.AddRange(
                                           uniqueDrillProtocol.Select(e => new UnsignedLibraryInformation(e.CAMDescriptorForSelected))
                                          );

            // Stays 0 when nothing is unsigned, so an empty check counts as proceed.
            int userSelection = 0;

            if (unsignedLibrariesList.Any())
            {
                // Show messagebox an ask if we can proceed with
                // the unsigned configurations or if user wants to abort and select another config
                userSelection = ShowUnsignedLibrariesMessageBox(unsignedLibrariesList);

                // Only the proceed choice marks entries; on cancel nothing is marked and the same
                // entries are asked about again next time.
                if (userSelection == 0)
                {
                    // Mark each entry as proceed was selected -> we don't want to be asked again
                    // in any scenario

                    uniqueImplantConfigSet.ForEach(ic => ic.MarkAsUseAnyWay());
                    // MarkAsUseAnyWay changes the shared config objects, so the choice also holds
                    // for later checks in other scenarios.
                    uniqueSleeveSet.ForEach(s => s.MarkAsUseAnyWay());
                    uniqueDrillProtocol.ForEach(dp => dp.MarkAsUseAnyWay());
                    uniqueKitSet.ForEach(k => k.MarkAsUseAnyWay());
                }
            }

            // 0 -> proceed was selected, 1 -> cancel was selected
            return userSelection == 0;
        }

        /// <summary>
        /// Check the configurations of the teeth and the pins for unsigned usage and show 
        /// a messagebox if necessary.
        /// </summary>
        /// <param name="teeth">teeth to be checked</param>
        /// <param name="pins">pins to be checked</param>
        /// <returns>false when user has nselected the cancel option</returns>
        public bool CheckForUnsignedComponents(
                                               List<Tooth> teeth,
                                               List<EvreNor.ImplantPlanning.AnchorPin> pins)
        {
            var uniqueImplantConfigSet = new List<ImplantConfig>();
            var uniqueSleeveSet = new List<Sleeve>();
            var uniqueKitSet = new List<Kit>();
            var uniqueDrillProtocol = new List<DrillProtocol>();

            // Takes the whole implant config history of each tooth, not only the current entry.
            foreach (var tooth in teeth)
            {
                CheckToothForUnsigned(
                                      tooth, 
                                      uniqueImplantConfigSet, 
                                      uniqueSleeveSet, 
                                      uniqueKitSet, 
                                      uniqueDrillProtocol
                                     );
            }

            // extend with pins
            pins.ForEach(p => uniqueImplantConfigSet.Add(p.FixationConfig));

            // Pin configs are added without a null check, and the filter in the shared check reads
            // IsSignedConfig on every entry, so a pin with a null FixationConfig would throw
            // there.
            return CheckForUnsignedComponents(
                                              uniqueImplantConfigSet,
                                              uniqueSleeveSet,
                                              uniqueKitSet, 
                                              uniqueDrillProtocol
                                             );
        }

        /// <summary>
        /// Check the configurations of the teeth and the pins for unsigned usage and show 
        /// a messagebox if necessary.
        /// The difference is the cache check before.
        /// </summary>
        /// <param name="teeth">teeth to be checked</param>
        /// <param name="pins">pins to be checked</param>
        /// <returns>false when user has nselected the cancel option</returns>
        public bool CheckForUnsignedComponentsAfterCacheCheck(
                                                              List<Tooth> teeth,
                                                              List<EvreNor.ImplantPlanning.AnchorPin> pins)
        {
            var uniqueImplantConfigSet = new List<ImplantConfig>();
            var uniqueSleeveSet        = new List<Sleeve>();
            var uniqueKitSet           = new List<Kit>();
            var uniqueDrillProtocol    = new List<DrillProtocol>();

            foreach (var tooth in teeth)
            {
                var planConfig = tooth.ImplantConfigSetup;
                var configSetHistory = planConfig?.CurrentImplantConfigSetup;

                // Only history entries found by ImplantLibrary.FindAvailableImplantConfig are
                // checked; configs it returns null for are dropped instead of being reported.
                if (configSetHistory is not null)
                {
                    // extend with planConfig history
                    configSetHistory
                       .Select(cs => cs.ImplantConfig)
                       .Where(ic => ImplantLibrary.FindAvailableImplantConfig(ic, false) != null)
                       .ForEach(uniqueImplantConfigSet.Add);
                }

                // extend with sleeve and kit
                // check only sleeve, kit that are installed, since
                // the sleeve and kit config cannot be changed after planning
                // in the plan implant window
                
                CheckSurgicalConfigurationForUnsignedInstalled(
                                                               tooth,
                                                               uniqueSleeveSet,
                                                               uniqueKitSet,
                                                               uniqueDrillProtocol);
            }

            // extend with pin
            foreach (var pinConfig in pins)
            {
                // check pin cache
                var config = ImplantLibrary.FindAvailableImplantConfig(pinConfig.FixationConfig, false);

                // Adds the config returned by the library lookup, not the pin's own object, so
                // UseAnyWay is marked on that returned instance.
                if (config is not null)
                {
                    uniqueImplantConfigSet.Add(config);
                }
            }

            // Sleeve, kit and drill protocol lists hold only installed instances, as collected by
            // CheckSurgicalConfigurationForUnsignedInstalled.
            return CheckForUnsignedComponents(
                                              uniqueImplantConfigSet,
                                              uniqueSleeveSet,
                                              uniqueKitSet,
                                              uniqueDrillProtocol
                                             );
        }

        /// <summary>
        /// Check the configurations of the teeth and the pins for unsigned usage and show 
        /// a messagebox if necessary.
        /// This method additionally checks for the surgical report entries.
        /// </summary>
        /// <param name="teethWithoutDrillProtocol"></param>
        /// <param name="teethWithDrillProtocol"></param>
        /// <param name="pins">pins to be checked</param>
        /// <returns>false when user has nselected the cancel option</returns>
        public bool CheckForUnsignedComponentsSurgicalReport(
                                                             List<Tooth> teethWithoutDrillProtocol,
                                                             List<Tooth> teethWithDrillProtocol,
                                                             List<EvreNor.ImplantPlanning.AnchorPin> pins)
        {
            var uniqueImplantConfigSet = new List<ImplantConfig>();
            var uniqueSleeveSet        = new List<Sleeve>();
            var uniqueKitSet           = new List<Kit>();
            var uniqueDrillProtocol    = new List<DrillProtocol>();

            // Teeth without a drill protocol take their configs as stored on the tooth, with no
            // installed lookup.
            foreach (var tooth in teethWithoutDrillProtocol)
            {
                CheckToothForUnsigned(
                                      tooth, 
                                      uniqueImplantConfigSet, 
                                      uniqueSleeveSet, 
                                      uniqueKitSet, 
                                      uniqueDrillProtocol
                                     );
            }

            // Unlike the cache-check variant, the implant history here is not filtered by
            // availability; only the surgical parts use installed instances.
            foreach (var tooth in teethWithDrillProtocol)
            {
                var planConfig = tooth.ImplantConfigSetup;
                var configSetHistory = planConfig?.CurrentImplantConfigSetup;

                if (configSetHistory is not null)
                {
                    // extend with planConfig history
                    configSetHistory
                       .Select(cs => cs.ImplantConfig)
                       .ForEach(uniqueImplantConfigSet.Add);
                }

                // extend with sleeve and kit
                // check only sleeve, kit that are installed, since
                // the sleeve and kit config cannot be changed after planning
                // in the plan implant window
                
                CheckSurgicalConfigurationForUnsignedInstalled(
                                                               tooth,
                                                               uniqueSleeveSet,
                                                               uniqueKitSet,
                                                               uniqueDrillProtocol
                                                              );
            }

            // extend with pin
            pins.ForEach(p => uniqueImplantConfigSet.Add(p.FixationConfig));

            return CheckForUnsignedComponents(
                                              uniqueImplantConfigSet,
                                              uniqueSleeveSet,
                                              uniqueKitSet,
                                              uniqueDrillProtocol
                                             );
        }

        /// <summary>
        /// Check the given tooth for configurations
        /// and add the configurations to the given collections
        /// </summary>
        /// <param name="tooth">tooth to check configs for</param>
        /// <param name="implantConfigs">uniquie implant configuration lit</param>
        /// <param name="sleeveConfigs">uniquie sleeve configuration list</param>
        /// <param name="kitConfigs">unique kit configuretion list</param>
        /// <param name="drillProtocolConfigs">unique drill protocol configuration list</param>
        private static void CheckToothForUnsigned(
                                                  Tooth tooth,
                                                  List<ImplantConfig> implantConfigs,
                                                  List<Sleeve> sleeveConfigs,
                                                  List<Kit> kitConfigs,
                                                  List<DrillProtocol> drillProtocolConfigs)
        {
            // ImplantConfigSetup
            var planConfig = tooth.ImplantConfigSetup;
            // A tooth without ImplantConfigSetup adds no implant configs.
            // SurgicalGuideConfiguration below is dereferenced without a null check, so it must be
            // set.
            var configSetHistory = planConfig?.CurrentImplantConfigSetup;

            if (configSetHistory is not null)
            {
                // extend with planConfig history
                configSetHistory
                   .Select(cs => cs.ImplantConfig)
                   .ForEach(implantConfigs.Add);
            }

            // selected sleeve
            var s = tooth.SurgicalGuideConfiguration.Sleeve;

            // Each tooth adds its own sleeve, kit and drill protocol, so one shared object is
            // listed once per tooth using it.
            if (s is not null)
            {
                sleeveConfigs.Add(s);
            }

            // selected kit
            var k = tooth.SurgicalGuideConfiguration.SurgicalKitData;
            if (k is not null)
            {
                kitConfigs.Add(k);
            }
            
            // selected drillProtocol
            var dp = tooth.SurgicalGuideConfiguration.DrillProtocol;
            if (dp is not null)
            {
                drillProtocolConfigs.Add(dp);
            }
        }

        /// <summary>
        /// Check the configured surgical setup for unsigned configurations without installation of configuration.
        /// </summary>
        /// <param name="tooth">Tooth with configuration</param>
        /// <param name="sleeveConfigs">Library of sleeves</param>
        /// <param name="kitConfigs">Library of kits</param>
        private static void CheckSurgicalConfigurationForUnsignedInstalled(Tooth tooth, List<EvreNor.SurgicalGuide.Sleeve> sleeveConfigs,
                                                                           List<Kit> kitConfigs, List<DrillProtocol> drillProtocolConfigs)
        {
            // there can not be any change after the planning since
            // it is not possible to change the sleeve or kit in the plan implant dialog
            var sleeve = tooth.SurgicalGuideConfiguration.Sleeve?.FindInstalled(false, out _) as Sleeve;

            // FindInstalled may return null, or an object of another type that the as-cast turns
            // into null; either way that part is left out of the check.
            if (sleeve is not null)
            {
                sleeveConfigs.Add(sleeve);
            }

            var kit = tooth.SurgicalGuideConfiguration.SurgicalKitData?.FindInstalled(false, out _) as Kit;

            if (kit is not null)
            {
                kitConfigs.Add(kit);
            }
            
            var drillProtocol = tooth.SurgicalGuideConfiguration.DrillProtocol?.FindInstalled(false, out _) as DrillProtocol;

            if (drillProtocol is not null)
            {
                drillProtocolConfigs.Add(drillProtocol);
            }
        }
    }
}
