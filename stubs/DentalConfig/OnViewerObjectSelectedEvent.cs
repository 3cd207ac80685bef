// Part C. Stand-in for the maker's DentalConfig assembly, type DentalConfig.OnViewerObjectSelectedEvent.
namespace DentalConfig;

public delegate void OnViewerObjectSelectedEvent();
