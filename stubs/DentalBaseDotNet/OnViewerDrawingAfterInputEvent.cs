// Part C. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.OnViewerDrawingAfterInputEvent.
namespace DentalBaseDotNet;

public delegate void OnViewerDrawingAfterInputEvent();
