// Part C. Stand-in for the maker's DentalConfig assembly, type DentalConfig.OnObjectsUnderCursorChangedEvent.
namespace DentalConfig;

public delegate void OnObjectsUnderCursorChangedEvent();
