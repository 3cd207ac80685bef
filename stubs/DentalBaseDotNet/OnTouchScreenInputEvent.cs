// Part C. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.OnTouchScreenInputEvent.
namespace DentalBaseDotNet;

public delegate void OnTouchScreenInputEvent();
