/*
 * Presents the implant drivers of every non-generic kit in a kit library as one flat library, and
 * adds a filtered view that groups those drivers by level. The flat library forwards loading to
 * the kit library and raises a change notice for Entries after each load, and whenever the kit
 * library reports that its own Entries changed. The filtered class gives its base the library to
 * filter and supplies a keyword and display pair for levels 0 to 2: kit, driver diameter and
 * driver length.
 */
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using DentalConfig.GenericLibrary;
using DentalConfig.Utils;

namespace EvreNor.SurgicalGuide
{
    public class ImplantDriverLibrary : IGenericLibrary<ImplantDriver>
    {
        public ImplantDriverLibrary(KitLibrary kitLibrary)
        {
            KitLibrary = kitLibrary;
            kitLibrary.PropertyChanged += kitLibrary_PropertyChanged;
        }

        void kitLibrary_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the kit library's Entries change is relayed, because this library's drivers are
            // computed from it.
            if (e.PropertyName != TypeUtils.GetPropertyName(() => KitLibrary.Entries))
                return;
            RaisePropertyChanged("Entries");
        }
    
        public KitLibrary KitLibrary { get; set; }

        public KeywordAndDisplayInformation LastLoaded => KitLibrary?.LastLoaded ?? default;


        /// <summary>
        /// This is rebuilt on every enumeration. A null kit library, null entries, null kits and
        /// generic kits add nothing, so the result is never null.
        /// </summary>
        public IEnumerable<ImplantDriver> Entries => KitLibrary?.Entries?.SelectMany((k) => k != null && !k.IsGenericKit? 
                                                        k.ImplantDrivers : 
                                                        new List<ImplantDriver>() ) ?? new List<ImplantDriver>();

        public void LoadFolder(string path)
        {
            if(KitLibrary != null)
            {
                KitLibrary.LoadFolder(path);
                RaisePropertyChanged("Entries");
            }
        }
        public async Task LoadFolderAsync(string path)
        {
            if (KitLibrary != null)
            {
                await KitLibrary.LoadFolderAsync(path);
                RaisePropertyChanged("Entries");
            }
        }
        public bool LoadFromFile(string path)
        {
            // A missing kit library counts as a failed load, and listeners are notified only when
            // the load succeeds.
            var retVal = KitLibrary?.LoadFromFile(path) ?? false;
            if (retVal)
                RaisePropertyChanged("Entries");
            return retVal;
        }
        public void ResetLibrary()
        {
            this.Entries.ToList().ForEach(e => e.ResetWarnings());
        }

        public object? GetLibraryItemFromIdentifier(string? identifier)
        {
            // String == compares values, so a null identifier matches a driver whose descriptor is
            // null. The result is null when nothing matches.
            return this.Entries.FirstOrDefault(e => e.CAMDescriptorForSelected == identifier);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged([CallerMemberName]string pname = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(pname));
        }

    }

    public class FilteredImplantDriverLibrary : FilteredLibraryBase<ImplantDriver>
    {
        public FilteredImplantDriverLibrary(IGenericLibrary<ImplantDriver> libraryToFilter)
            : base(libraryToFilter, 2)
        {
        }

        protected override KeywordAndDisplayInformation? DisplayInformationOfLevel(ImplantDriver tp, int level)
        {
			if (level == 0)
			{
				return new KeywordAndDisplayInformation(tp.KitKeyword, tp.KitName);
			}
			else if (level == 1)
			{
				return new KeywordAndDisplayInformation(tp.ImplantDriverDiameterKeyword, tp.ImplantDriverDiameterName);
			}
			else if (level == 2)
			{
				return new KeywordAndDisplayInformation(tp.ImplantDriverLengthKeyword, tp.ImplantDriverLengthName);
			}
            // Any level outside 0 to 2 yields no display information.
            return null;
        }
    }
}
