/*
 * Builds a filtered library for a surgical kit component type by wrapping a typed library created
 * over Config.KitLibrary. Types that don't implement ISurgicalKitComponent, or aren't among the
 * four handled types, return null. In that case an assertion also fires when Viewer.CustomerID is
 * 0.
 */
using System;
using System.Diagnostics;
using DentalBaseDotNet;
using DentalConfig.GenericLibrary;
using EvreNor.SurgicalGuide;

namespace EvreNor.LibraryServices
{
    public class SurgicalKitComponentFilteredLibraryFactory
    {
        public IFilteredLibrary? Create(Type surgicalKitComponentType)
        {
            if (!typeof(ISurgicalKitComponent).IsAssignableFrom(surgicalKitComponentType))
            {
                if (Viewer.CustomerID == 0)
                   Trace.Assert(false, surgicalKitComponentType.Name + " doesn't implement ISurgicalKitComponent and can therefore not be handled by Create in SurgicalKitComponentFilteredLibraryFactory");
                
                return null;
            }

            // Each call creates new library wrappers. The checks below use exact type equality, so
            // a subclass of Drill, for example, falls through to null.
            var kitLibrary = Config.KitLibrary;
            if (surgicalKitComponentType == typeof(TissuePunch))
                return new FilteredTissuePunchLibrary(new TissuePunchLibrary(kitLibrary));

            if (surgicalKitComponentType == typeof(Drill))
                return new FilteredDrillLibrary(new DrillLibrary(kitLibrary));

            if (surgicalKitComponentType == typeof(ImplantDriver))
                return new FilteredImplantDriverLibrary((new ImplantDriverLibrary(kitLibrary)));
            
            if (surgicalKitComponentType == typeof(DrillHandle))
                return new FilteredDrillHandleLibrary((new DrillHandleLibrary(kitLibrary)));

            if (Viewer.CustomerID == 0)
               Trace.Assert(false, surgicalKitComponentType.Name + " is not handled by Create in SurgicalKitComponentFilteredLibraryFactory");
            
            return null;
        }

        /// <summary>
        /// The generic constraint means the interface check in Create always passes, but an
        /// unhandled component type still yields null.
        /// </summary>
        public IFilteredLibrary? Create<TSurgicalKitComponent>() where TSurgicalKitComponent : ISurgicalKitComponent
        {
            return Create(typeof(TSurgicalKitComponent));
        }
    }
}
