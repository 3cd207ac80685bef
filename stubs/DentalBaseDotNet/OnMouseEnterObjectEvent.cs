// Part C. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.OnMouseEnterObjectEvent.
namespace DentalBaseDotNet;

public delegate void OnMouseEnterObjectEvent();
