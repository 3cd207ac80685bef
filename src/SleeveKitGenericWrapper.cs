/*
 * Adapts the configured sleeve and kit libraries to the generic library interface as one list of
 * entries. The constructor copies the current sleeve entries, then the kit entries, into its own
 * list, so later changes to either configured library do not show up here. After construction the
 * list can only be extended through AddEntries. Loading, resetting and identifier lookup throw
 * NotSupportedException.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using DentalConfig;
using DentalConfig.GenericLibrary;
using EvreNor.SurgicalGuide;

namespace EvreNor
{
  public class SleeveKitGenericWrapper : IGenericLibrary<ILibraryGeneralData>
  {
    private List<ILibraryGeneralData> _Entries;
    public IEnumerable<ILibraryGeneralData> Entries => _Entries;


    /// <summary>
    /// Passing false gives an empty list for callers to fill through AddEntries. A null entry
    /// collection in either library is skipped.
    /// </summary>
    public SleeveKitGenericWrapper(bool initEntriesFromSleeveAndKitLibraryNow = true)
    {
      _Entries = new List<ILibraryGeneralData>();
      if (initEntriesFromSleeveAndKitLibraryNow)
      {
        if (Config.SleeveLibrary.Entries != null)
        {
          foreach (var entry in Config.SleeveLibrary.Entries)
            _Entries.Add(entry);
        }
        if (Config.KitLibrary.Entries != null)
        {
          foreach (var entry in Config.KitLibrary.Entries)
            _Entries.Add(entry);
        }
      }
    }
    public KeywordAndDisplayInformation LastLoaded { get; private set; }

    public void LoadFolder(string path)
    {
      throw new System.NotSupportedException();
    }

    public Task LoadFolderAsync(string path)
    {
      throw new System.NotSupportedException();
    }

    public bool LoadFromFile(string path)
    {
      throw new System.NotSupportedException();
    }

    public void ResetLibrary()
    {
      throw new System.NotSupportedException();
    }

    public void AddEntries(IEnumerable<ILibraryGeneralData> entriesToAdd)
    {
      _Entries.AddRange(entriesToAdd);
    }

    public object GetLibraryItemFromIdentifier(string identifier)
    {
      throw new System.NotSupportedException();
    }
    public event PropertyChangedEventHandler PropertyChanged;
    private void RaisePropertyChanged([CallerMemberName] string pname = null)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(pname));
    }
  }
}
