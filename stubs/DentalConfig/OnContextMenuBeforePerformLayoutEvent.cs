// Part C. Stand-in for the maker's DentalConfig assembly, type DentalConfig.OnContextMenuBeforePerformLayoutEvent.
namespace DentalConfig;

public delegate void OnContextMenuBeforePerformLayoutEvent();
