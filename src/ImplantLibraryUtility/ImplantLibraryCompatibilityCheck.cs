using System;
using System.Collections.Generic;
using System.Linq;

using DentalConfig;

namespace EvreNor.ImplantLibraryUtility
{
    /// <summary>
    /// Class that holds an item (a Tooth) that contains a library that is missing, broken or has a wrong signature.
    /// </summary>
    public class BrokenLibraryInformationItem
    {
        // Must not be private, otherwise the DataTemplate can't be bound against this field.
        public string CAMDescriptorForSelected { get; set; }

        /// <summary>
        /// Constructor of this class that needs to be fed with data to work properly.
        /// </summary>
        /// <param name="affectedTooth">The Tooth that contains parts with missing, broken or wrong signature libraries.</param>
        /// <param name="camDescriptorForSelected">The descriptor of the currently selected Tooth in the DCAM thumbnail view.</param>
        /// <param name="isLibraryMissing">Boolean-ish value that describes, if the Library is missing.</param>
        /// <param name="isSignatureChanged">Boolean-ish value that describes, if the Library has a different signature than expected.</param>
        /// <param name="brokenParts">IEnumerable of ToothParts of the affected Tooth. ToothParts are iterated to find broken libraries.</param>
        /// <param name="missingCompatibleLibraryTypes">IEnumerable of Types which should be compatible with the ImplantLibraryType used in the affected Tooth, but are not present in the setup. If null, ignored.</param>
        public BrokenLibraryInformationItem(Tooth affectedTooth, string camDescriptorForSelected, bool? isLibraryMissing, bool? isSignatureChanged, IEnumerable<EvreNor.ToothPart> brokenParts, IEnumerable<Type> missingCompatibleLibraryTypes)
        {
            CAMDescriptorForSelected = camDescriptorForSelected;
            IsLibraryMissing = isLibraryMissing;
            IsSignatureChanged = isSignatureChanged;
            BrokenParts = brokenParts;
            AffectedTooth = affectedTooth;

            // A null or empty list gives no missing type text, and MissingCompatibleLibraryTypes
            // then stays null.
            this.HasMissingCompatibleLibraryTypes = missingCompatibleLibraryTypes != null && missingCompatibleLibraryTypes.Any();
            if (this.HasMissingCompatibleLibraryTypes)
            {
                List<string> missingTypesNames = new List<string>(missingCompatibleLibraryTypes.Count());
                foreach (Type t in missingCompatibleLibraryTypes)
                {
                    // Each type is shown by the translation whose key is built from the type's
                    // short name, so every such type needs a matching translation entry.
                    missingTypesNames.Add(Config.Translation[$"LibraryMissingOrBroken.MissingCompatibleType.{t.Name}"]);
                }
                // The names are joined with a space before the comma; for two names A and B the
                // text becomes "A ,B".
                string missingTypesString = String.Join(" ,", missingTypesNames);
                string translationKey = $"LibraryMissingOrBroken.MissingCompatibleType.Root";
                this.MissingCompatibleLibraryTypes = Config.Translation.StringFormat(translationKey, missingTypesString);
            }
        }

        /// <summary>
        /// Boolean value to indicate if the library is missing.
        /// </summary>
        public bool? IsLibraryMissing { get; set; }

        /// <summary>
        /// Boolean value to indicate if the library has wrong signature.
        /// </summary>
        public bool? IsSignatureChanged { get; set; }

        /// <summary>
        /// Boolean value to indicate if there are missing libraries that are compatible with the current selection.
        /// </summary>
        public bool HasMissingCompatibleLibraryTypes { get; }
        /// <summary>
        /// The display text which lists all library types that were asked for compatibility but are not installed.
        /// </summary>
        public string MissingCompatibleLibraryTypes { get; }

        /// <summary>
        /// Boolean to indicate if the IEnumerable contains entries.
        /// </summary>
        public bool IsBrokenPartsListContainingEntries => this.BrokenParts != null && this.BrokenParts.Count() > 0;

        /// <summary>
        /// Holds all ToothParts that have missing or broken libraries.
        /// </summary>
        public IEnumerable<EvreNor.ToothPart> BrokenParts { get; set; }

        /// <summary>
        /// The Tooth that has at least one ToothPart in BrokenParts.
        /// </summary>
        public EvreNor.Tooth AffectedTooth { get; set; }

        /// <summary>
        /// Function that takes all data from a List and spits it to the abstraction MultiMessageBox. The UI of the MultiMessageBox depends on the contents of the List.
        /// </summary>
        /// <param name="missingConfigs">List that contains data for the UI.</param>
        /// <param name="selections_">A list of keys of localization strings, which represent the selectable buttons.</param>
        /// <returns>The index of the default-like button that was pressed.</returns>
        public static int ShowMissingLibraryMessage(IEnumerable<BrokenLibraryInformationItem> missingConfigs, List<string> selections_)
        {

            // Template and style lookups return null when the resource is missing; the style is
            // then left at its default.
            System.Windows.DataTemplate template = System.Windows.Application.Current.TryFindResource("MissingLibrariesMessageBoxTemplate") as System.Windows.DataTemplate;
            MultiMessageBoxOptionsSettings<BrokenLibraryInformationItem> optionsSettings = new MultiMessageBoxOptionsSettings<BrokenLibraryInformationItem>(
                Config.Translation["LibraryMissingOrBroken.Settings.Title"],
                template, missingConfigs.ToList(),
                new List<int>() { },
                missingConfigs.First()
                );
            optionsSettings.PresentationOnly = true;

            System.Windows.Style onlyPresentationItemContainerStyle = System.Windows.Application.Current.TryFindResource("OnlyPresentationItemContainerStyle") as System.Windows.Style;
            if (onlyPresentationItemContainerStyle != null)
            {
                optionsSettings.ItemContainerStyle = onlyPresentationItemContainerStyle;
            }

            // Waits on the dialog's task and returns the index of the button pressed.
            return DentalConfig.MultiMessageBoxWithOptions.Show("LibraryMissingOrBroken.Description", optionsSettings, selections_).Result;
        }

        /// <summary>
        /// Shorthand for ShowMissingLibraryMessage, with selections to update the current selection set.
        /// </summary>
        public static int ShowMissingLibraryMessageWithUpdateComponentsOption(IEnumerable<BrokenLibraryInformationItem> missingConfigs)
        {
            // Index 0 is Update, index 1 is Cancel.
            List<string> selections = new List<string>() { "LibraryMissingOrBroken.Update", "LibraryMissingOrBroken.Cancel" };
            return ShowMissingLibraryMessage(missingConfigs, selections);
        }

        /// <summary>
        /// Shorthand for ShowMissingLibraryMessage, with selections to skip drill protocol calculation and save.
        /// </summary>
        public static int ShowMissingLibraryMessageWithSkipDrillProtocolOption(IEnumerable<BrokenLibraryInformationItem> missingConfigs)
        {
            // Index 0 is Continue, index 1 is Cancel.
            List<string> selections = new List<string>() { "DrillProtocolLibraryMissing.Continue", "LibraryMissingOrBroken.Cancel" };
            return ShowMissingLibraryMessage(missingConfigs, selections);
        }
    }

    /// <summary>
    /// defines the default implant setup & used to hold the configs in the XML-Turnover-Files
    /// </summary>
    [Serializable]
    public class ImplantConfigs
    {

        /// <summary>
        /// A collection of all implant config types.
        /// </summary>
        public static ToothPartTypeCollection ImplantConfigsSavedInTooth => new ToothPartTypeCollection()
        {
            ToothPartType.Implant, ToothPartType.ImplantForImplantPlanning,
            ToothPartType.AbutmentSupport,
            ToothPartType.StockAbutment, ToothPartType.AbutmentInterface,
            ToothPartType.StockAbutmentSupport,
            ToothPartType.ImplantScrew,
        };

        /// <summary>Initializes a new instance of the <see cref="ImplantConfigs"/> class.</summary>
        public ImplantConfigs(ImplantConfigSetup ics)
        {
            this.ImplantConfigSetup = ics;
        }

        /// <summary>
        /// Saved as one xml document. holds the name and the path to all configs of the setup.
        /// </summary>
        public ImplantConfigSetup ImplantConfigSetup { private set; get; }

        /// <summary>
        /// returns the ImplantForImplantPlanningConfig from the ImplantConfigSetup.
        /// </summary>
        /// <value>The implant for implant planning config.</value>
        public ImplantConfig ImplantForImplantPlanningConfig
        {
            get
            {
                if (this.ImplantConfigSetup != null)
                {
                    return this.ImplantConfigSetup.GetConfig(ToothPartType.ImplantForImplantPlanning);
                }
                return null;
            }
        }

        /// <summary>
        /// returns the AbutmentSupportConfig from the ImplantConfigSetup.
        /// </summary>
        /// <value>The abutment support config.</value>
        public ImplantConfig AbutmentSupportConfig
        {
            get
            {
                if (this.ImplantConfigSetup != null)
                {
                    return this.ImplantConfigSetup.GetConfig(ToothPartType.AbutmentSupport);
                }
                return null;
            }
        }

        /// <summary>
        /// returns the StockAbutmentConfig from the ImplantConfigSetup.
        /// </summary>
        /// <value>The stock abutment config.</value>
        public ImplantConfig StockAbutmentConfig
        {
            get
            {
                if (this.ImplantConfigSetup != null)
                {
                    return this.ImplantConfigSetup.GetConfig(ToothPartType.StockAbutment);
                }
                return null;
            }
        }

        /// <summary>
        /// returns the AbutmentInterfaceConfig from the ImplantConfigSetup.
        /// </summary>
        /// <value>The abutment interface config.</value>
        public ImplantConfig AbutmentInterfaceConfig
        {
            get
            {
                if (this.ImplantConfigSetup != null)
                {
                    return this.ImplantConfigSetup.GetConfig(ToothPartType.AbutmentInterface);
                }
                return null;
            }
        }

        /// <summary>
        /// returns the StockAbutmentSupportConfig from the ImplantConfigSetup.
        /// </summary>
        /// <value>The stock abutment support config.</value>
        public ImplantConfig StockAbutmentSupportConfig
        {
            get
            {
                if (this.ImplantConfigSetup != null)
                {
                    return this.ImplantConfigSetup.GetConfig(ToothPartType.StockAbutmentSupport);
                }
                return null;
            }
        }
        public ImplantConfig ImplantScrewConfig
        {
            get
            {
                if (this.ImplantConfigSetup != null)
                {
                    return this.ImplantConfigSetup.GetConfig(ToothPartType.ImplantScrew);
                }
                return null;
            }
        }
        /// <summary>
        /// Fixation is read from the setup but is not part of ImplantConfigsSavedInTooth.
        /// </summary>
        public ImplantConfig FixationConfig
        {
            get
            {
                if (this.ImplantConfigSetup != null)
                {
                    return this.ImplantConfigSetup.GetConfig(ToothPartType.Fixation);
                }
                return null;
            }
        }
    }

    /// <summary>
    /// A set that contains an ImplantConfig and the ToothPart it was loaded from.
    /// </summary>
    [Serializable]
    public class ImplantConfigSet
    {

        public ImplantConfigSet(ImplantConfig implantConfig, ToothPart toothPartLoadedFromThisConfig)
        {
            this.ImplantConfig = implantConfig;
            this.ToothPartLoadedFromThisConfig = toothPartLoadedFromThisConfig;
        }
        public ImplantConfig ImplantConfig { get; set; }
        public ToothPart ToothPartLoadedFromThisConfig { get; set; }
    }

    /// <summary>
    /// defines the default implant setup & used to hold the configs in the XML-Turnover-Files
    /// </summary>
    [Serializable]
    public class ImplantConfigSetup
    {
        /// <summary>
        /// The list is ordered from the bottom of the stacked setup to the top; the last entry is
        /// the topmost component. At most one entry per part type is kept, since Single throws when
        /// there are duplicates.
        /// </summary>
        private List<ImplantConfigSet> _currentImplantConfigSetup = new List<ImplantConfigSet>();

        public List<ImplantConfigSet> CurrentImplantConfigSetup { get { return _currentImplantConfigSetup; } }


        /// <summary>
        /// Null when the setup is empty.
        /// </summary>
        public ImplantConfigSet TopMost
        {
            get
            {
                if (_currentImplantConfigSetup.Any())
                {
                    return _currentImplantConfigSetup.Last();
                }
                return null;
            }
        }

        public ImplantConfigSet ImplantSet
        {
            get
            {
                // GetConfig already returns null for an empty list, so this Any check only avoids
                // a second search.
                if (_currentImplantConfigSetup.Any() && GetConfig(ToothPartType.ImplantForImplantPlanning) != null)
                {
                    return _currentImplantConfigSetup.Single(c => c.ToothPartLoadedFromThisConfig.PartType == ToothPartType.ImplantForImplantPlanning);
                }
                else
                    return null;
            }
        }

        public ImplantConfigSet AnchorPinSet
        {
            get
            {
                if (_currentImplantConfigSetup.Any() && GetConfig(ToothPartType.Fixation) != null)
                {
                    return _currentImplantConfigSetup.Single(c => c.ToothPartLoadedFromThisConfig.PartType == ToothPartType.Fixation);
                }
                else
                    return null;
            }
        }

        public bool IsAbutmentSupportPartOfSetup
        {
            get
            {
                // True when any one of the four support types is present in the setup.
                return GetConfig(ToothPartType.AbutmentSupport) != null ||
                GetConfig(ToothPartType.StockAbutmentSupport) != null ||
                GetConfig(ToothPartType.SleeveSupport) != null ||
                GetConfig(ToothPartType.FixationSupport) != null;
            }
        }

        /// <summary>
        /// Adds the config and returns all incompatible setups, to remove them.
        /// </summary>
        /// <param name="configSetToBeAdded">The item.</param>
        /// <returns>The incompatible setups, which then need to be removed from both the view as well as this setup.</returns>
        public List<ImplantConfigSet> AddConfigToCorrectPositionAndReturnIncompatibleConfigs(ImplantConfigSet configSetToBeAdded)
        {
            int indexOfNewConfig = 0;

            //remove, if there is already an config with this type.
            if (_currentImplantConfigSetup.Any(
                c => c.ToothPartLoadedFromThisConfig.PartType == configSetToBeAdded.ToothPartLoadedFromThisConfig.PartType))
            {
                _currentImplantConfigSetup.Remove(
                    _currentImplantConfigSetup.Single(
                        c => c.ToothPartLoadedFromThisConfig.PartType == configSetToBeAdded.ToothPartLoadedFromThisConfig.PartType));
            }

            // Abutment Support needs to be attached to the top of the setup
            if (configSetToBeAdded.ToothPartLoadedFromThisConfig.PartType == ToothPartType.AbutmentSupport ||
                 configSetToBeAdded.ToothPartLoadedFromThisConfig.PartType == ToothPartType.StockAbutmentSupport)
            {
                // Inserting at Count is the same as appending, so a support always becomes the
                // topmost entry.
                _currentImplantConfigSetup.Insert(CurrentImplantConfigSetup.Count, configSetToBeAdded);
            }
            else
            {
                //find correct index to insert the new config.
                foreach (ImplantConfigSet c in _currentImplantConfigSetup)
                {
                    if (ImplantLibraryFilter.SelectedIsCompatible(c.ImplantConfig, configSetToBeAdded.ImplantConfig,
                        ImplantLibraryFilter.LibraryCompatibilityDirection.Above,
                        c.ToothPartLoadedFromThisConfig.PartType == ToothPartType.ImplantForImplantPlanning ? true : false))
                    {
                        indexOfNewConfig = _currentImplantConfigSetup.IndexOf(c) + 1;
                    }
                }
                _currentImplantConfigSetup.Insert(indexOfNewConfig, configSetToBeAdded);
            }

            // The incompatible configs are only returned, not removed; the caller removes them
            // from both the view and this setup.
            return this.GetIncompatibleConfigs(configSetToBeAdded);
        }

        /// <summary>
        /// Removes the config and returns all incompatible setups, to remove them.
        /// </summary>
        /// <param name="configSetToBeRemoved">The item that needs to be removed.</param>
        /// <returns>The incompatible setups, which then need to be removed from both the view as well as this setup.</returns>
        public List<ImplantConfigSet> RemoveConfigAndReturnIncompatibleConfigs(ImplantConfigSet configSetToBeRemoved)
        {
            // The index is taken before removal, so it points at the entry directly below the
            // removed one. Removing the bottom entry, or one that is not in the list, gives -1 and
            // returns an empty list.
            int indexOfItemBelowToBeRemoved = _currentImplantConfigSetup.IndexOf(configSetToBeRemoved) - 1;
            _currentImplantConfigSetup.Remove(configSetToBeRemoved);

            if (indexOfItemBelowToBeRemoved > -1)
            {
                return this.GetIncompatibleConfigs(_currentImplantConfigSetup[indexOfItemBelowToBeRemoved]);
            }
            else
            {
                return new List<ImplantConfigSet>();
            }
        }

        /// <summary>
        /// Replaces the ImplantConfigSet, which has the same ToothPartLoadedFromThisConfig with the given configSetWithNewConfig and returns all incompatible setups, to remove them.
        /// </summary>
        /// <param name="configSetWithNewConfig">The configuration.</param>
        /// <returns>The incompatible setups, which then need to be removed from both the view as well as this setup.</returns>
        public List<ImplantConfigSet> ReplaceConfigAndReturnIncompatibleConfigs(ImplantConfigSet configSetWithNewConfig)
        {
            foreach (ImplantConfigSet c in _currentImplantConfigSetup)
            {
                // Matches by reference to the tooth part, not by part type.
                if (c.ToothPartLoadedFromThisConfig == configSetWithNewConfig.ToothPartLoadedFromThisConfig)
                {
                    c.ImplantConfig = configSetWithNewConfig.ImplantConfig;
                }
            }

            return this.GetIncompatibleConfigs(configSetWithNewConfig);
        }

        /// <summary>
        /// Gets the config of the given configs ToothPartType from the collection.
        /// </summary>
        /// <param name="type">The type of the config which implantConfig is needed.</param>
        /// <returns>The ImplantConfig contained in the ImplantConfigSet</returns>
        public ImplantConfig GetConfig(ToothPartType type)
        {
            if (_currentImplantConfigSetup.Any(c => c.ToothPartLoadedFromThisConfig.PartType == type))
            {
                var implantConfigSet = _currentImplantConfigSetup.Single(c => c.ToothPartLoadedFromThisConfig.PartType == type);
                return implantConfigSet.ImplantConfig;
            }
            return null;
        }

        /// <summary>
        /// Gets all incompatible configs.
        /// </summary>
        /// <param name="setToCompareTo">The set to compare to.</param>
        public List<ImplantConfigSet> GetIncompatibleConfigs(ImplantConfigSet setToCompareTo)
        {

            List<ImplantConfigSet> directlyIncompatibleConfigs = new List<ImplantConfigSet>();
            foreach (ImplantConfigSet c in _currentImplantConfigSetup)
            {
                // Entries whose config equals the compared one are skipped, including the compared
                // entry itself.
                if (!c.ImplantConfig.Equals(setToCompareTo.ImplantConfig))
                {
                    // Other part types are checked for fitting above; a stock abutment is checked
                    // in both directions; the implant is checked for what fits below it.
                    if (setToCompareTo.ToothPartLoadedFromThisConfig.PartType != ToothPartType.ImplantForImplantPlanning &&
                        setToCompareTo.ToothPartLoadedFromThisConfig.PartType != ToothPartType.StockAbutment)
                    {
                        if (!ImplantLibraryFilter.SelectedIsCompatible(c.ImplantConfig, setToCompareTo.ImplantConfig,
                        ImplantLibraryFilter.LibraryCompatibilityDirection.Above,
                        c.ToothPartLoadedFromThisConfig.PartType == ToothPartType.ImplantForImplantPlanning ? true : false))
                        {
                            directlyIncompatibleConfigs.Add(c);
                        }
                    }
                    else if (setToCompareTo.ToothPartLoadedFromThisConfig.PartType == ToothPartType.StockAbutment)
                    {
                        if (!ImplantLibraryFilter.SelectedIsCompatible(c.ImplantConfig, setToCompareTo.ImplantConfig,
                        ImplantLibraryFilter.LibraryCompatibilityDirection.Both))
                        {
                            directlyIncompatibleConfigs.Add(c);
                        }
                    }
                    else if (setToCompareTo.ToothPartLoadedFromThisConfig.PartType == ToothPartType.ImplantForImplantPlanning)
                    {
                        if (!ImplantLibraryFilter.SelectedIsCompatible(c.ImplantConfig, setToCompareTo.ImplantConfig,
                            ImplantLibraryFilter.LibraryCompatibilityDirection.Below, true))
                        {
                            directlyIncompatibleConfigs.Add(c);
                        }
                    }

                }
            }

            // The list is walked in reverse on a copy, so entries can be removed from the original
            // list during the loop.
            foreach (ImplantConfigSet directlyIncompatibleConfig in directlyIncompatibleConfigs.Reverse<ImplantConfigSet>())
            {
                // An incompatible entry is kept out of the result when some entry in the setup
                // accepts both it and the compared config above itself.
                if (this._currentImplantConfigSetup.Any(c=>ImplantLibraryFilter.SelectedIsCompatible(c.ImplantConfig,directlyIncompatibleConfig.ImplantConfig, ImplantLibraryFilter.LibraryCompatibilityDirection.Above) &&
                ImplantLibraryFilter.SelectedIsCompatible(c.ImplantConfig,setToCompareTo.ImplantConfig, ImplantLibraryFilter.LibraryCompatibilityDirection.Above)))
                {
                    directlyIncompatibleConfigs.Remove(directlyIncompatibleConfig);
                }
            }

            return directlyIncompatibleConfigs;
        }
    }

    /// <summary>
    /// Class that holds a signature that is not an exact match of the expectected signature.
    /// </summary>
    public class UnsignedLibraryInformation
    {
        public string CAMDescriptorForSelected { get; set; }

        public UnsignedLibraryInformation(string camDescriptorForSelected)
        {
            this.CAMDescriptorForSelected = camDescriptorForSelected;
        }
    }
}
