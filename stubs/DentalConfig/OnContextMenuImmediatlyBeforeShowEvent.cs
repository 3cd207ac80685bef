// Part C. Stand-in for the maker's DentalConfig assembly, type DentalConfig.OnContextMenuImmediatlyBeforeShowEvent.
namespace DentalConfig;

public delegate void OnContextMenuImmediatlyBeforeShowEvent();
