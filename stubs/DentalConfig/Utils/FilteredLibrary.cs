// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.Utils.FilteredLibrary`1.
using System.ComponentModel;
using DentalConfig.GenericLibrary;

namespace DentalConfig.Utils;

// A one-level filtered view on a library: the entries passing all filters, and a selection of one or more of them.
public partial class FilteredLibrary<T> : IFilteredLibrary where T : class
{
    private readonly List<Func<T, bool>> _filters = new List<Func<T, bool>>();
    private List<T> _selectedObjects;

    public FilteredLibrary(IGenericLibrary<T> libraryToFilter)
    {
        LibraryToFilter = libraryToFilter ?? throw new ArgumentNullException(nameof(libraryToFilter));
        LibraryToFilter.PropertyChanged += (s, e) =>
        {
            RaisePropertyChanged(nameof(UnfilteredEntries));
            OnFiltersChanged();
        };
    }

    public event PropertyChangedEventHandler PropertyChanged;
    public event EventHandler SelectionChanged;

    public IGenericLibrary<T> LibraryToFilter { get; }

    public IEnumerable<T> UnfilteredEntries => (LibraryToFilter.Entries ?? Enumerable.Empty<T>()).Where(e => e != null).ToList();

    public IEnumerable<T> FilteredEntries
    {
        get
        {
            var filters = _filters.ToList();
            return UnfilteredEntries.Where(e => filters.All(f => f(e))).ToList();
        }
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

    public T SelectedObject
    {
        get => _selectedObjects?.FirstOrDefault();
        set => SelectedObjects = value == null ? null : new[] { value };
    }

    object IFilteredLibrary.SelectedObject
    {
        get => SelectedObject;
        set => SelectedObject = value as T;
    }

    System.Collections.IEnumerable IFilteredLibrary.SelectedObjects => SelectedObjects;
    System.Collections.IEnumerable IFilteredLibrary.FilteredObjects => FilteredEntries;
    System.Collections.IEnumerable IFilteredLibrary.UnfilteredObjects => UnfilteredEntries;

    public void AddFilter(Func<T, bool> filter)
    {
        if (filter == null)
            return;
        _filters.Add(filter);
        OnFiltersChanged();
    }

    public void RemoveFilter(Func<T, bool> filter, bool updateSelection = true)
    {
        if (!_filters.Remove(filter) || !updateSelection)
            return;
        OnFiltersChanged();
    }

    // Drops selected entries that no longer pass the filters.
    private void OnFiltersChanged()
    {
        RaisePropertyChanged(nameof(FilteredEntries));
        if (_selectedObjects == null)
            return;
        var filtered = new HashSet<T>(FilteredEntries);
        if (_selectedObjects.All(filtered.Contains))
            return;
        SelectedObjects = _selectedObjects.Where(filtered.Contains).ToList();
    }

    protected void RaiseSelectionChanged()
    {
        RaisePropertyChanged(nameof(SelectedObjects));
        RaisePropertyChanged(nameof(SelectedObject));
        SelectionChanged?.Invoke(this, EventArgs.Empty);
    }

    public void RaisePropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}
