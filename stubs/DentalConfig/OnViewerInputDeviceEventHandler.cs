// Part C. Stand-in for the maker's DentalConfig assembly, type DentalConfig.OnViewerInputDeviceEventHandler.
namespace DentalConfig;

public delegate void OnViewerInputDeviceEventHandler();
