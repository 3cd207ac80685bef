/*
 * Narrows a kit library to the kits that fit a chosen set of sleeves and, optionally, implant
 * configurations, while exposing the selection and the filtered and unfiltered lists through the
 * base library. Setting either filter property rebuilds one predicate: any previous one is
 * removed, and a new one is added only while sleeves are set. A property-change notification
 * follows. The predicate reads both fields each time it runs, so it sees their latest values.
 */
using DentalConfig.GenericLibrary;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace EvreNor.SurgicalGuide
{
    public class FilteredKitLibrary : FilteredLibraryBase<Kit>
    {
        /// <summary>
        /// Holds the predicate last passed to AddFilter, so SetFilter can remove it before adding a
        /// replacement.
        /// </summary>
        Func<Kit, bool> _currentSleeveFilter;
        /// <summary>
        /// Kits are shown at one level only: level 0 yields keyword and name, and deeper levels
        /// yield null.
        /// </summary>
        protected override KeywordAndDisplayInformation? DisplayInformationOfLevel(Kit s, int level)
        {
            if(level>0)
                return null;
            return new KeywordAndDisplayInformation(s.KitKeyword, s.KitName);
        }

        public FilteredKitLibrary(IGenericLibrary<Kit> libraryToFilter) : base(libraryToFilter)
        {

        }

        public Kit SelectedKit 
        {
            get 
            {
                return SelectedObject as Kit;
            }
            set 
            {
                SelectedObject = value;
            }
        }
        public IEnumerable<Kit> SelectedKits
        {
            get 
            {
                // Returns null rather than an empty sequence when the base has no selection.
                if (SelectedObjects == null)
                    return null;
                return SelectedObjects.Cast<Kit>();
            }
        }
        public List<Kit> FilteredKits 
        {
            get 
            {
                return FilteredEntries.ToList();
            }
        }
        public List<Kit> UnfilteredKits
        {
            get
            {
                return UnfilteredEntries.ToList();
            }
        }
        IEnumerable<Sleeve> _SleevesToFilter;
        public IEnumerable<Sleeve> SleevesToFilter
        {
            get 
            {
                return _SleevesToFilter;
            }
            set
            {
                _SleevesToFilter = value;
                SetFilter();
                RaisePropertyChanged("SleevesToFilter");
            }
        }
        IEnumerable<ImplantConfig> _ImplantConfigsToFilter;
        public IEnumerable<ImplantConfig> ImplantConfigsToFilter
        {
            get
            {
                return _ImplantConfigsToFilter;
            }
            set
            {
                _ImplantConfigsToFilter = value;
                SetFilter();
                RaisePropertyChanged("ImplantConfigsToFilter");
            }
        }
        /// <summary>
        /// Without sleeves no predicate is added, so implant configurations alone never narrow the
        /// list.
        /// </summary>
        void SetFilter()
        {
            bool filterSet = _SleevesToFilter != null;
            if (_currentSleeveFilter != null)
            {
                RemoveFilter(_currentSleeveFilter,!filterSet);
            }
            if(filterSet)
            {
                // If the kit is compatible to a generic sleeve, the sleeve must be a generic for the kit to be combatible
                // Always respect any specified variations regardless 
                _currentSleeveFilter = (k) =>
                {
                    // A generic kit is rejected if any chosen sleeve is neither fully universal
                    // nor explicitly compatible to generic. For example, the sleeves {universal,
                    // specific} reject it.
                    if(k.IsGenericKit)
                    {
                        if (_SleevesToFilter.Any(s => !s.IsFullyUniversal && !s.IsExplicitlyCompatibleToGeneric))
                            return false;
                    }

                    // Otherwise the kit passes if at least one sleeve is fully universal or lists
                    // a compatible-kit entry with the same keyword.
                    return _SleevesToFilter.Any(s => 
                    {
                        if (s.IsFullyUniversal)
                            return true;
                        return s.CompatibleKits.Any(ck =>
                        {
                            if (!ck.KitKeywordSpecified || ck.KitKeyword != k.KitKeyword)
                                return false;
                            // An entry without implant restrictions, or an absent implant filter,
                            // accepts the kit by keyword alone.
                            if (!ck.CompatibleImplantsSpecified || ImplantConfigsToFilter == null)
                                return true;
                            // Every chosen implant config's GetCompatibilityIDOrImplantID value
                            // must equal some listed implant keyword, and a null listed implant
                            // matches any config.
                            return ImplantConfigsToFilter.All(ic => ck.CompatibleImplants.Any(ci => ci == null || ic.GetCompatibilityIDOrImplantID() == ci.ImplantKeyword));
                        });
                    });
                };
                AddFilter(_currentSleeveFilter);
            }
        }
    }
}
