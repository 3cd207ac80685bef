// Part C. Stand-in for the maker's DentalConfig assembly, type DentalConfig.OnAddObjectEvent.
namespace DentalConfig;

public delegate void OnAddObjectEvent();
