// Stand-in for the maker's DentalConfig assembly, type DentalConfig.GenericLibrary.IFilteredLibrary.
namespace DentalConfig.GenericLibrary;

// A view on a library that shows the entries passing the current filters and keeps a selection.
public partial interface IFilteredLibrary : System.ComponentModel.INotifyPropertyChanged
{
    object SelectedObject { get; set; }
    System.Collections.IEnumerable SelectedObjects { get; }
    System.Collections.IEnumerable FilteredObjects { get; }
    System.Collections.IEnumerable UnfilteredObjects { get; }
    event EventHandler SelectionChanged;
}
