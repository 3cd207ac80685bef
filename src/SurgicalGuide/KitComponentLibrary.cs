/*
 * Presents one part type from every kit of a KitLibrary as a library of its own. Entries is
 * rebuilt from the kits on each read, using the part selector given by the subclass, and loading
 * is handed to the kit library. Changes to the kit library's Entries, and loads made through this
 * class, are raised as changes of this library's Entries, so listeners can refresh.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using DentalConfig.GenericLibrary;
using DentalConfig.Utils;

namespace EvreNor.SurgicalGuide;

/// <summary>
/// The entries of one kit component type (Drill, DrillHandle, TissuePunch) of all kits in the kit library, as a library of their own.
/// </summary>
public abstract class KitComponentLibrary<T> : IGenericLibrary<T> where T : class, ILibraryDataForDentalScene
{
    private readonly Func<Kit, List<T>> _partsOfKit;

    protected KitComponentLibrary(KitLibrary kitLibrary, Func<Kit, List<T>> partsOfKit)
    {
        _partsOfKit = partsOfKit;
        KitLibrary = kitLibrary;
        // With a null kit library there is no subscription, Entries is empty and loads do nothing.
        if (kitLibrary != null)
            kitLibrary.PropertyChanged += KitLibrary_PropertyChanged;
    }

    private void KitLibrary_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Only changes of Entries are passed on; the kit library's other notifications are
        // ignored.
        if (e.PropertyName == nameof(KitLibrary.Entries))
            RaisePropertyChanged(nameof(Entries));
    }

    public KitLibrary KitLibrary { get; }

    public KeywordAndDisplayInformation LastLoaded => KitLibrary?.LastLoaded ?? default;

    /// <summary>
    /// Recomputed on every read; the generic kit has no parts.
    /// </summary>
    public IEnumerable<T> Entries => KitLibrary?.Entries?.Where(k => k != null && !k.IsGenericKit && _partsOfKit(k) != null).SelectMany(_partsOfKit).Where(e => e != null).ToList()
                                    ?? new List<T>();

    public void LoadFolder(string path)
    {
        if (KitLibrary == null)
            return;
        KitLibrary.LoadFolder(path);
        RaisePropertyChanged(nameof(Entries));
    }

    public async Task LoadFolderAsync(string path)
    {
        if (KitLibrary == null)
            return;
        await KitLibrary.LoadFolderAsync(path);
        RaisePropertyChanged(nameof(Entries));
    }

    public bool LoadFromFile(string path)
    {
        // A null kit library counts as not loaded.
        var loaded = KitLibrary?.LoadFromFile(path) ?? false;
        if (loaded)
            RaisePropertyChanged(nameof(Entries));
        return loaded;
    }

    /// <summary>
    /// Entries builds a new list, so the reset runs over a snapshot of the parts.
    /// </summary>
    public void ResetLibrary() => Entries.ToList().ForEach(e => e.ResetWarnings());

    /// <summary>
    /// Returns the first part, in any kit, with that CAM descriptor, or null. Parts with the same
    /// descriptor in different kits cannot be told apart here.
    /// </summary>
    public object GetLibraryItemFromIdentifier(string identifier) => Entries.FirstOrDefault(e => e.CAMDescriptorForSelected == identifier);

    public event PropertyChangedEventHandler PropertyChanged;

    private void RaisePropertyChanged([CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}
