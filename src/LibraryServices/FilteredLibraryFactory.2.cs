/*
 * Maps a library class type to a new filtered-library object through an ordered chain of type
 * checks where the first match wins; the generic overload only forwards its type argument.
 */
using System;
using DentalConfig.GenericLibrary;

namespace EvreNor.LibraryServices
{
    public class FilteredLibraryFactory
    {
        public IFilteredLibrary Create<TLibraryClass>() where TLibraryClass : class
        {
            Type type = typeof(TLibraryClass);
            return Create(type);
        }

        public IFilteredLibrary Create(Type libraryClassType)
        {
            if (libraryClassType == typeof(ImplantConfig))
            {
                return new FilteredImplantLibrary(new ImplantLibraryGenericWrapper(true));
            }
            if (libraryClassType == typeof(SurgicalGuide.Sleeve))
            {
                return new SurgicalGuide.FilteredSleeveLibrary(Config.SleeveLibrary);
            }
            if (libraryClassType == typeof(SurgicalGuide.Kit))
            {
                return new SurgicalGuide.FilteredKitLibrary(Config.KitLibrary);
            }
            // Any other type implementing ISurgicalKitComponent goes to the component factory; the
            // exact Sleeve and Kit checks above run first and take precedence.
            if (typeof(SurgicalGuide.ISurgicalKitComponent).IsAssignableFrom(libraryClassType))
            {
                return new SurgicalKitComponentFilteredLibraryFactory().Create(libraryClassType);
            }
            if (libraryClassType == typeof(SurgicalGuide.DrillProtocol))
            {
                return new SurgicalGuide.FilteredDrillProtocolLibrary(Config.ProtocolLibrary);
            }
            // The assertion fires only when Viewer.CustomerID is 0; otherwise an unhandled type
            // just returns null.
            if (DentalBaseDotNet.Viewer.CustomerID == 0)
            {
                System.Diagnostics.Trace.Assert(false, libraryClassType.Name + " is not handled by Create in FilteredLibraryFactory");
            }
            return null;
        }
    }
}
