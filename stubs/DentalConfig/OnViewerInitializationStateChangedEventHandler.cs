// Part C. Stand-in for the maker's DentalConfig assembly, type DentalConfig.OnViewerInitializationStateChangedEventHandler.
namespace DentalConfig;

public delegate void OnViewerInitializationStateChangedEventHandler();
