/*
 * Filters a generic library of implant configurations by a three-level selection of library entry,
 * type and subtype, and can restore that selection from an implant ID. DisplayInformationOfLevel
 * maps one configuration to the keyword and display information for one level.
 * SetSelectionFromImplantID feeds each level of the first matching configuration into the base
 * selection, then raises change notifications for the selection and its lists.
 */
using DentalConfig.GenericLibrary;
using System.ComponentModel;

namespace EvreNor
{
    public class FilteredImplantLibrary : FilteredLibraryBase<ImplantConfig>, INotifyPropertyChanged
    {
        public FilteredImplantLibrary(IGenericLibrary<ImplantConfig> libraryToFilter) : base(libraryToFilter, 2)
        {
        }

        /// <summary>
        /// Returns null for any level other than 0, 1 or 2, and for level 1 or 2 when the
        /// configuration has no type or subtype selected.
        /// </summary>
        protected override KeywordAndDisplayInformation? DisplayInformationOfLevel(ImplantConfig s, int level)
        {
            if (level == 0)
                return new KeywordAndDisplayInformation(s.SelectedLibraryEntry.Keyword, s.SelectedLibraryEntry.DisplayInformation);
            else if (level == 1 && s.SelectedType != null)
                return new KeywordAndDisplayInformation(s.SelectedType.Keyword, s.SelectedType.DisplayInformation);
            else if (level == 2 && s.SelectedSubtype != null)
                return new KeywordAndDisplayInformation(s.SelectedSubtype.Keyword, s.SelectedSubtype.DisplayInformation);
            else
                return null;
        }
        public void SetSelectionFromImplantID(string id)
        {
            foreach (ImplantConfig c in (this.LibraryToFilter as IGenericLibrary<ImplantConfig>).Entries)
            {
                if (c.SelectedImplantID == id)
                {
                    // Levels 0 to 2 are set in order, and a null result for a missing type or
                    // subtype is passed on as that level's value.
                    for (int i = 0; i < 3; i++)
                        SetSelectedValueInternal(DisplayInformationOfLevel(c, i), i);
                    RaisePropertyChanged(nameof(SelectedLibrary));
                    RaisePropertyChanged(nameof(CurrentTypes));
                    RaisePropertyChanged(nameof(CurrentSubtypes));
                    RaisePropertyChanged(nameof(SelectedType));
                    RaisePropertyChanged(nameof(SelectedSubType));
                    RaiseSelectionChanged();
                    return;
                }
            }

            // When no configuration has the ID, the selection is cleared through the
            // SelectedLibrary setter.
            SelectedLibrary = null;
        }
    }
}
