// Shared base of the stand-ins DentalConfig.GenericLibrary.FilteredLibraryBase`1 and DentalConfig.Utils.FilteredLibrary`1: the filters, the filtered
// and unfiltered entries, and the notifications. Subclasses keep the selection.
using System.ComponentModel;

namespace DentalConfig.GenericLibrary;

public abstract class FilteredLibraryCore<T> : IFilteredLibrary where T : class
{
    private readonly List<Func<T, bool>> _filters = new List<Func<T, bool>>();

    protected FilteredLibraryCore(IGenericLibrary<T> libraryToFilter)
    {
        LibraryToFilter = libraryToFilter ?? throw new ArgumentNullException(nameof(libraryToFilter));
        LibraryToFilter.PropertyChanged += (s, e) =>
        {
            RaisePropertyChanged(nameof(UnfilteredEntries));
            OnFiltersChanged();
        };
    }

    public virtual event PropertyChangedEventHandler PropertyChanged;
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

    public abstract T SelectedObject { get; set; }

    // The selected entries (null while nothing is selected).
    protected abstract IEnumerable<T> CurrentSelection { get; }

    object IFilteredLibrary.SelectedObject
    {
        get => SelectedObject;
        set => SelectedObject = value as T;
    }

    System.Collections.IEnumerable IFilteredLibrary.SelectedObjects => CurrentSelection;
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

    // Adjusts the selection to the filters and raises the changes.
    protected abstract void OnFiltersChanged();

    protected void RaiseSelectionChanged()
    {
        RaisePropertyChanged("SelectedObjects");
        RaisePropertyChanged(nameof(SelectedObject));
        SelectionChanged?.Invoke(this, EventArgs.Empty);
    }

    public void RaisePropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}
