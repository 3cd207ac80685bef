/*
 * Wraps drill handle and drill libraries so that each item yields a keyword and display name for
 * each level of a nested breakdown, starting from its kit. Both wrappers pass the library they
 * filter, and the number 2, to FilteredLibraryBase.
 */
using DentalConfig;
using DentalConfig.Extensions;
using DentalConfig.GenericLibrary;

namespace EvreNor.SurgicalGuide
{
    public class FilteredDrillHandleLibrary : FilteredLibraryBase<DrillHandle>
    {
        public FilteredDrillHandleLibrary(IGenericLibrary<DrillHandle> libraryToFilter) : base(libraryToFilter, 2)
        {

        }

        /// <summary>
        /// Level 0 keys a handle by its kit and level 1 by the handle itself; any other level
        /// returns null.
        /// </summary>
        protected override KeywordAndDisplayInformation? DisplayInformationOfLevel(DrillHandle dh, int level)
        {
            if (level == 0)
            {
                return new KeywordAndDisplayInformation(dh.KitKeyword, dh.KitName);
            }
            if (level == 1)
            {
                return new KeywordAndDisplayInformation(dh.DrillHandleKeyword, dh.HandleName);
            }
            return null;
        }
    }

    public class FilteredDrillLibrary : FilteredLibraryBase<Drill>
    {
        public FilteredDrillLibrary(IGenericLibrary<Drill> libraryToFilter) : base(libraryToFilter, 2)
        {

        }
        /// <summary>
        /// Narrows a drill from kit at level 0, to diameter at level 1, to length at level 2; any
        /// other level returns null.
        /// </summary>
        protected override KeywordAndDisplayInformation? DisplayInformationOfLevel(Drill d, int level)
        {
            if (level == 0)
            {
                return new KeywordAndDisplayInformation(d.KitKeyword, d.KitName);
            }
            if (level == 1)
            {
                return new KeywordAndDisplayInformation(d.DrillDiameterKeyword, d.DrillDiameterName);
            }
            if (level == 2)
            {
                return new KeywordAndDisplayInformation(d.DrillLengthKeyword, d.DrillLengthName);
            }
            return null;
        }
    }
}
