// Part C. Stand-in for the maker's DentalConfig assembly, type DentalConfig.OnPrintfFromDentalBaseEvent.
namespace DentalConfig;

public delegate void OnPrintfFromDentalBaseEvent();
