// Part C. Stand-in for the maker's DentalConfig assembly, type DentalConfig.PolygonSelectionModeDoneEventHandler.
namespace DentalConfig;

public delegate void PolygonSelectionModeDoneEventHandler();
