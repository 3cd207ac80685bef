// Part C. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.OnViewerDrawingAfterFreformEvent.
namespace DentalBaseDotNet;

public delegate void OnViewerDrawingAfterFreformEvent();
