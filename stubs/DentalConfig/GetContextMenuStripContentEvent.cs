// Part C. Stand-in for the maker's DentalConfig assembly, type DentalConfig.GetContextMenuStripContentEvent.
namespace DentalConfig;

public delegate void GetContextMenuStripContentEvent();
