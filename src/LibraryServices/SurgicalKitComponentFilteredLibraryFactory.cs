using DentalConfig.GenericLibrary;
using System;

namespace EvreNor.LibraryServices
{
    /// <summary>
    /// Abstracts the creation of <see cref="DentalConfig.GenericLibrary.IFilteredLibrary">IFilteredLibrary</see> objects whose filter behavior is
    /// given by the <see cref="SurgicalKitComponentFilterLogic">SurgicalKitComponentFilterLogic</see> specific to different
    /// <see cref="SurgicalGuide.TissuePunch">TissuePunch</see>'s, <see cref="SurgicalGuide.Drill">SurgicalGuide.Drill</see>'s,
    /// <see cref="SurgicalGuide.ImplantDriver">SurgicalGuide.ImplantDriver</see>'s,
    /// and <see cref="SurgicalGuide.DrillHandle">SurgicalGuide.DrillHandle</see>'s
    /// </summary>
    public class SurgicalKitComponentFilteredLibraryFactory
    {
        /// <summary>
        /// Instantiates an <see cref="DentalConfig.GenericLibrary.IFilteredLibrary">IFilteredLibrary</see> for the
        /// <see cref="SurgicalGuide.TissuePunch">TissuePunch</see>,
        /// <see cref="SurgicalGuide.Drill">SurgicalGuide.Drill</see>,
        /// <see cref="SurgicalGuide.ImplantDriver">SurgicalGuide.ImplantDriver</see>,
        /// or <see cref="SurgicalGuide.DrillHandle">SurgicalGuide.DrillHandle</see> library
        /// </summary>
        /// <returns>A <see cref="SurgicalGuide.FilteredTissuePunchLibrary">FilteredTissuePunchLibrary</see>,
        /// <see cref="SurgicalGuide.FilteredDrillLibrary">FilteredDrillLibrary</see>,
        /// <see cref="SurgicalGuide.FilteredImplantDriverLibrary">FilteredImplantDriverLibrary</see>, or
        /// <see cref="SurgicalGuide.FilteredDrillHandleLibrary">FilteredDrillHandleLibrary</see> depending on
        /// the type of <see cref="SurgicalGuide.ISurgicalKitComponent">ISurgicalKitComponent</see>, or a null
        /// if the corresponding algorithms haven't been implemented yet.
        /// </returns>
        public IFilteredLibrary Create(Type surgicalKitComponentType)
        {
            // A null or non-component type yields null rather than an exception, so callers must
            // handle a null library.
            if (!typeof(SurgicalGuide.ISurgicalKitComponent).IsAssignableFrom(surgicalKitComponentType))
            {
                // The assertion only fires when Viewer.CustomerID is 0. Otherwise the rejection is
                // silent apart from the null result.
                if (DentalBaseDotNet.Viewer.CustomerID == 0)
                    System.Diagnostics.Trace.Assert(false, $"{surgicalKitComponentType.Name} doesn't implement {nameof(SurgicalGuide.ISurgicalKitComponent)} " +
                                                           $"and can therefore not be handled by {nameof(Create)} " +
                                                           $"in {nameof(SurgicalKitComponentFilteredLibraryFactory)}");
                return null;
            }
            // Each call builds fresh wrapper objects over the kit library read from
            // EvreNor.Config at that moment.
            SurgicalGuide.KitLibrary surgicalKitLibrary = EvreNor.Config.KitLibrary;
            // Types are matched by exact equality. A subclass of one of these component types
            // matches no branch and falls through to null.
            if (surgicalKitComponentType == typeof(SurgicalGuide.TissuePunch))
            {
                return new SurgicalGuide.FilteredTissuePunchLibrary(new SurgicalGuide.TissuePunchLibrary(surgicalKitLibrary));
            }
            if (surgicalKitComponentType == typeof(SurgicalGuide.Drill))
            {
                return new SurgicalGuide.FilteredDrillLibrary(new SurgicalGuide.DrillLibrary(surgicalKitLibrary));
            }
            if (surgicalKitComponentType == typeof(SurgicalGuide.ImplantDriver))
            {
                return new SurgicalGuide.FilteredImplantDriverLibrary(new SurgicalGuide.ImplantDriverLibrary(surgicalKitLibrary));
            }
            if (surgicalKitComponentType == typeof(SurgicalGuide.DrillHandle))
            {
                return new SurgicalGuide.FilteredDrillHandleLibrary(new SurgicalGuide.DrillHandleLibrary(surgicalKitLibrary));
            }
            // A type that implements ISurgicalKitComponent but has no branch above ends here.
            // Supporting a new component kind needs a new branch.
            if (DentalBaseDotNet.Viewer.CustomerID == 0)
                System.Diagnostics.Trace.Assert(false, $"{surgicalKitComponentType.Name} is not handled by {nameof(Create)} in {nameof(SurgicalKitComponentFilteredLibraryFactory)}");
            return null;
        }

        /// <typeparam name="TSurgicalKitComponent"><see cref="SurgicalGuide.TissuePunch">TissuePunch</see>,
        /// <see cref="SurgicalGuide.Drill">SurgicalGuide.Drill</see>,
        /// <see cref="SurgicalGuide.ImplantDriver">SurgicalGuide.ImplantDriver</see>, or
        /// <see cref="SurgicalGuide.DrillHandle">SurgicalGuide.DrillHandle</see></typeparam>
        public IFilteredLibrary Create<TSurgicalKitComponent>() where TSurgicalKitComponent : SurgicalGuide.ISurgicalKitComponent
        {
            // The constraint rejects non-components at compile time, but a component type without
            // a branch still returns null.
            return Create(typeof(TSurgicalKitComponent));
        }
    }
}
