// Part C. Stand-in for the maker's DentalConfig assembly, type DentalConfig.TemporaryExternal3DMouseEventBlockedCheckerEventHandler.
namespace DentalConfig;

public delegate void TemporaryExternal3DMouseEventBlockedCheckerEventHandler();
