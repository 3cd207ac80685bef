// Stand-in for the maker's DentalConfig assembly, type DentalConfig.Utils.FilteredLibrary`1.
using DentalConfig.GenericLibrary;

namespace DentalConfig.Utils;

// A one-level filtered view on a library: the entries passing all filters, and a selection of one or more of them.
public partial class FilteredLibrary<T> : FilteredLibraryCore<T> where T : class
{
    private List<T> _selectedObjects;

    public FilteredLibrary(IGenericLibrary<T> libraryToFilter) : base(libraryToFilter)
    {
    }

    // Null while nothing is selected.
    public IEnumerable<T> SelectedObjects
    {
        get => _selectedObjects;
        set
        {
            _selectedObjects = value?.Where(o => o != null).ToList();
            if (_selectedObjects != null && _selectedObjects.Count == 0)
                _selectedObjects = null;
            RaiseSelectionChanged();
        }
    }

    protected override IEnumerable<T> CurrentSelection => SelectedObjects;

    public override T SelectedObject
    {
        get => _selectedObjects?.FirstOrDefault();
        set => SelectedObjects = value == null ? null : new[] { value };
    }

    // Drops selected entries that no longer pass the filters.
    protected override void OnFiltersChanged()
    {
        RaisePropertyChanged(nameof(FilteredEntries));
        if (_selectedObjects == null)
            return;
        var filtered = new HashSet<T>(FilteredEntries);
        if (_selectedObjects.All(filtered.Contains))
            return;
        SelectedObjects = _selectedObjects.Where(filtered.Contains).ToList();
    }
}
