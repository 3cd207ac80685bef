// Part C. Stand-in for the maker's DentalConfig assembly, type DentalConfig.OnCreateContextMenuEvent.
namespace DentalConfig;

public delegate void OnCreateContextMenuEvent();
