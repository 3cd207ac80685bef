/*
 * Maps a library class type to a matching filtered library: it wraps the implant library or the
 * sleeve, kit and protocol libraries from Config, and hands surgical kit component types to their
 * own factory.
 */
using System;
using DentalBaseDotNet;
using DentalConfig.GenericLibrary;
using EvreNor.SurgicalGuide;

namespace EvreNor.LibraryServices;

public class FilteredLibraryFactory
{
    public IFilteredLibrary Create<TLibraryClass>() where TLibraryClass : class
    {
        var type = typeof(TLibraryClass);
        return Create(type);
    }

    public IFilteredLibrary Create(Type libraryClassType)
    {
        if (libraryClassType == typeof(ImplantConfig)) return new FilteredImplantLibrary(new ImplantLibraryGenericWrapper(true));
        if (libraryClassType == typeof(Sleeve)) return new FilteredSleeveLibrary(Config.SleeveLibrary);
        if (libraryClassType == typeof(Kit)) return new FilteredKitLibrary(Config.KitLibrary);
        // Tested by assignability rather than equality, so any type implementing
        // ISurgicalKitComponent goes to the component factory.
        if (typeof(ISurgicalKitComponent).IsAssignableFrom(libraryClassType)) return new SurgicalKitComponentFilteredLibraryFactory().Create(libraryClassType);
        if (libraryClassType == typeof(DrillProtocol)) return new FilteredDrillProtocolLibrary(Config.ProtocolLibrary);

        // Unhandled types return null; the assertion fires only when Viewer.CustomerID is 0.
        if (Viewer.CustomerID == 0) System.Diagnostics.Trace.Assert(false, $"{libraryClassType.Name} is not handled by {nameof(Create)} in {nameof(FilteredLibraryFactory)}");
        return null;
    }
}
