// Part C. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.OnViewerCameraChangedByUserInputEvent.
namespace DentalBaseDotNet;

public delegate void OnViewerCameraChangedByUserInputEvent();
