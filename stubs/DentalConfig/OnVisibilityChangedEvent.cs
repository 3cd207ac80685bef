// Part C. Stand-in for the maker's DentalConfig assembly, type DentalConfig.OnVisibilityChangedEvent.
namespace DentalConfig;

public delegate void OnVisibilityChangedEvent();
