// Part C. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.OnViewerAnimateFinishedEvent.
namespace DentalBaseDotNet;

public delegate void OnViewerAnimateFinishedEvent();
