// Stand-in for the maker's DentalConfig assembly, type DentalConfig.GenericLibrary.IGenericLibrary`1.
namespace DentalConfig.GenericLibrary;

// A library of entries of type T, loaded from library files and folders.
public partial interface IGenericLibrary<T> : IGenericLibraryBase, System.ComponentModel.INotifyPropertyChanged
{
    IEnumerable<T> Entries { get; }
    KeywordAndDisplayInformation LastLoaded { get; }
    void LoadFolder(string path);
    Task LoadFolderAsync(string path);
    bool LoadFromFile(string path);
    void ResetLibrary();
}
