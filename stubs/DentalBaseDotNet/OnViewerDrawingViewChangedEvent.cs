// Part C. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.OnViewerDrawingViewChangedEvent.
namespace DentalBaseDotNet;

public delegate void OnViewerDrawingViewChangedEvent();
