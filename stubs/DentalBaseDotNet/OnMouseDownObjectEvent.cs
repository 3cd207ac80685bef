// Part C. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.OnMouseDownObjectEvent.
namespace DentalBaseDotNet;

public delegate void OnMouseDownObjectEvent();
