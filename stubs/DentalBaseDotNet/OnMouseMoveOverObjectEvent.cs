// Part C. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.OnMouseMoveOverObjectEvent.
namespace DentalBaseDotNet;

public delegate void OnMouseMoveOverObjectEvent();
