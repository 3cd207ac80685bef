// Part C. Stand-in for the maker's DentalConfig assembly, type DentalConfig.OnCreateCutViewContextMenuEvent.
namespace DentalConfig;

public delegate void OnCreateCutViewContextMenuEvent();
