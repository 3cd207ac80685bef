/*
 * Maps each implant driver to a keyword and display name for one of three filter levels, from kit
 * to driver diameter to driver length, so the base library can filter on them; the 2 passed to the
 * base matches the highest level handled here.
 */
using System.ComponentModel;
using DentalConfig.GenericLibrary;

namespace EvreNor.SurgicalGuide
{
    /// <summary>
    /// Filtered Generic Library of Drivers, previously known as Kit (tools)
    /// </summary>
    public class FilteredImplantDriverLibrary : FilteredLibraryBase<ImplantDriver>, INotifyPropertyChanged
    {
        public FilteredImplantDriverLibrary(IGenericLibrary<ImplantDriver> libraryToFilter) : base(libraryToFilter, 2)
        {
        }

        /// <summary>
        /// Any level other than 0, 1 or 2, including negative ones, returns null.
        /// </summary>
        protected override KeywordAndDisplayInformation? DisplayInformationOfLevel(ImplantDriver tp, int level)
        {
            if (level == 0)
            {
                return (new KeywordAndDisplayInformation(tp.KitKeyword, tp.KitName));
            }
            else if (level == 1)
            {
                return (new KeywordAndDisplayInformation(tp.ImplantDriverDiameterKeyword, tp.ImplantDriverDiameterName));
            }
            else if (level == 2)
            {
                return (new KeywordAndDisplayInformation(tp.ImplantDriverLengthKeyword, tp.ImplantDriverLengthName));
            }

            return default;
        }
    }
}
