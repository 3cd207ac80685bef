// Part C. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.OnMouseLeaveObjectEvent.
namespace DentalBaseDotNet;

public delegate void OnMouseLeaveObjectEvent();
