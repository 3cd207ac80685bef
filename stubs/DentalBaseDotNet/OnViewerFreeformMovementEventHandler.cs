// Part C. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.OnViewerFreeformMovementEventHandler.
namespace DentalBaseDotNet;

public delegate void OnViewerFreeformMovementEventHandler();
