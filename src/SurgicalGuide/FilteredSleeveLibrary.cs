/*
 * Presents a sleeve library as a filtered view whose extra filter depends on the chosen kits and
 * implant configurations. Setting either collection calls SetFilter, which swaps out the single
 * kit-and-implant filter held in the base class. FilterFunc reads both fields each time it runs.
 * Changes to the base SelectedObject are re-raised as SelectedSleeve changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DentalConfig.GenericLibrary;
using DentalConfig.Utils;

namespace EvreNor.SurgicalGuide
{
    public class FilteredSleeveLibrary : FilteredLibrary<Sleeve>
    {
	    private Func<Sleeve, bool> _currentKitAndImplantFilter;
	    private IEnumerable<Kit> _kitsToFilter;
	    private IEnumerable<ImplantConfig> _ImplantConfigsToFilter;

	    public FilteredSleeveLibrary(IGenericLibrary<Sleeve> libraryToFilter)
	        : base(libraryToFilter)
	    {
	        // Without this subscription, bindings on SelectedSleeve would not update when the base
	        // selection changes.
	        PropertyChanged += FilteredSleeveLibrary_PropertyChanged;
	    }

	    private void FilteredSleeveLibrary_PropertyChanged(object sender, PropertyChangedEventArgs e)
	    {
		    if (e.PropertyName != TypeUtils.GetPropertyName(() => SelectedObject)) return;
		    RaisePropertyChanged("SelectedSleeve");
	    }

	    public Sleeve SelectedSleeve
	    {
		    get { return SelectedObject as Sleeve; }
		    set { SelectedObject = value; }
	    }

	    public IEnumerable<Sleeve> SelectedSleeves
	    {
		    get
		    {
			    var selectedObjects = SelectedObjects;
			    return selectedObjects == null ? null : selectedObjects.Cast<Sleeve>();
		    }
	    }

	    /// <summary>
	    /// Gets all the currently not filtered out sleeves.
	    /// </summary>
	    public List<Sleeve> FilteredSleeves => FilteredEntries.ToList();

	    public List<Sleeve> UnfilteredSleeves => UnfilteredEntries.ToList();

	    public IEnumerable<Kit> KitsToFilter
	    {
		    get
		    {
			    return _kitsToFilter;
		    }
		    set
		    {
			    _kitsToFilter = value; 
			    SetFilter();
			    RaisePropertyChanged("KitsToFilter");
		    }
	    }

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

	    private void SetFilter()
	    {
		    var filterGiven = _ImplantConfigsToFilter != null || _kitsToFilter != null;

		    if (_currentKitAndImplantFilter != null)
		    {
			    // The second argument is true only when no replacement filter is added right
			    // after.
			    RemoveFilter(_currentKitAndImplantFilter, !filterGiven);
		    }

		    if (filterGiven)
		    {
			    // The stored delegate is kept so the next SetFilter call removes this same
			    // instance.
			    _currentKitAndImplantFilter = FilterFunc;
			    AddFilter(_currentKitAndImplantFilter);
		    }
	    }

	    private bool FilterFunc(Sleeve s)
	    {
		    if (s == null) return false;
		    // A sleeve that lists no compatible kits passes any kit or implant filter.
		    if (!s.CompatibleKitsSpecified) return true;

				// Keeps the sleeve's kit entries whose keyword matches a filtered kit. A null kit
				// filter keeps every entry.
				IEnumerable<CompatibleKit> compatibleKits = _kitsToFilter == null ? s.CompatibleKits : s.CompatibleKits.Where(ck => ck != null && _kitsToFilter.Any(d => ck.KitKeywordSpecified && d.KitKeyword == ck.KitKeyword));
				// Keeps only entries with no kit keyword, and only when some filtered kit is
				// generic and the sleeve has a freely positionable configuration.
				IEnumerable<CompatibleKit> compatibleKitsForGeneric = _kitsToFilter == null ? s.CompatibleKits : s.CompatibleKits.Where(ck => ck != null && _kitsToFilter.Any(d => !ck.KitKeywordSpecified || d.KitKeyword != ck.KitKeyword ? d.IsGenericKit && s.FreelyPositionableConfigurationExists && !ck.KitKeywordSpecified : false));

				// Both sequences are lazy Where queries, so they are re-run on each Count or Any
				// call.
				if (_ImplantConfigsToFilter == null) return compatibleKits.Count() > 0 || compatibleKitsForGeneric.Count() > 0;

				// Each implant configuration must be served by some entry. An empty collection
				// passes any sleeve that has kits specified, because All over nothing is true.
				return _ImplantConfigsToFilter.All(ic => {
					// An entry with no implant list, a null implant, or a matching compatibility
					// or implant ID accepts this configuration.
					if (compatibleKits.Any(ck => ck != null && (!ck.CompatibleImplantsSpecified || ck.CompatibleImplants.Any(ci => ci == null || ic.GetCompatibilityIDOrImplantID() == ci.ImplantKeyword)))) return true;
					if (compatibleKitsForGeneric.Any(ck => {
						if (ck == null) return true;

                        if (ck.CompatibleImplants != null)
                        {
                            // Every implant on the generic entry that has a keyword must match
                            // this configuration.
                            if (!ck.CompatibleImplants.All(ci => ci == null || !ci.ImplantKeywordSpecified || ic.GetCompatibilityIDOrImplantID() == ci.ImplantKeyword)) return false;
                        }

						// After the keyword check, the entry accepts only if GetPossiblePositions
						// returns null or an empty list.
						var possiblePositions = s.GetPossiblePositions(ck.KitKeyword, ic);
						return possiblePositions == null || possiblePositions.Count == 0;
					})) return true;

					return false;
				});
	    }
    }
}
