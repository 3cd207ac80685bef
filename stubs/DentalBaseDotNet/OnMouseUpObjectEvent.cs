// Part C. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.OnMouseUpObjectEvent.
namespace DentalBaseDotNet;

public delegate void OnMouseUpObjectEvent();
