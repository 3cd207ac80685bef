// Part C. Stand-in for the maker's DentalConfig assembly, type DentalConfig.OnViewerFreeformMovementBeginEventHandler.
namespace DentalConfig;

public delegate void OnViewerFreeformMovementBeginEventHandler();
