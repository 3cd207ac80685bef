/*
 * Narrows an implant library through three selection levels of each ImplantConfig: its library
 * entry, then its type, then its subtype. It can also restore all of those levels from a single
 * implant ID.
 */
using System.ComponentModel;
using DentalConfig.GenericLibrary;

namespace EvreNor
{
  public class FilteredImplantLibrary : FilteredLibraryBase<ImplantConfig>, INotifyPropertyChanged
  {

    public FilteredImplantLibrary(IGenericLibrary<ImplantConfig> libraryToFilter) : base(libraryToFilter, 2)
    {
    }

    /// <summary>
    /// Level 0 always yields a value, while levels 1 and 2 yield null when the config has no type
    /// or subtype. For example, a config without a subtype gives values only for levels 0 and 1.
    /// </summary>
    protected override KeywordAndDisplayInformation? DisplayInformationOfLevel(ImplantConfig s, int level)
    {
      if (level == 0)
        return new KeywordAndDisplayInformation(s.SelectedLibraryEntry.Keyword,
          s.SelectedLibraryEntry.DisplayInformation);
      else if (level == 1 && s.SelectedType != null)
        return new KeywordAndDisplayInformation(s.SelectedType.Keyword, s.SelectedType.DisplayInformation);
      else if (level == 2 && s.SelectedSubtype != null)
        return new KeywordAndDisplayInformation(s.SelectedSubtype.Keyword, s.SelectedSubtype.DisplayInformation);
      else
        return null;
    }

    public void SetSelectionFromImplantID(string id)
    {
      // Only the first entry whose SelectedImplantID equals id is applied, and later entries with
      // the same ID are ignored.
      foreach (var implant in (LibraryToFilter as IGenericLibrary<ImplantConfig>).Entries)
      {
        if (implant.SelectedImplantID == id)
        {
          for (int lvl = 0; lvl < NumberOfLevels; lvl++)
          {
            // Stops at the first level where the matched implant has no value.
            var info = DisplayInformationOfLevel(implant, lvl);
            if (info == null)
              break;
            SetSelectedValueInternal(info.Value, lvl);
          }

          // These notifications are raised once, after every level has been set.
          RaisePropertyChanged(nameof(SelectedLibrary));
          RaisePropertyChanged(nameof(CurrentTypes));
          RaisePropertyChanged(nameof(CurrentSubtypes));
          RaisePropertyChanged(nameof(SelectedType));
          RaisePropertyChanged(nameof(SelectedSubType));

          RaiseSelectionChanged();
          return;
        }
      }

      // Reached only when no entry matched, so the selection is cleared.
      SelectedLibrary = null;
    }
  }

}
