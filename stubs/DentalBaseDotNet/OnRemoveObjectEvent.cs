// Part C. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.OnRemoveObjectEvent.
namespace DentalBaseDotNet;

public delegate void OnRemoveObjectEvent();
