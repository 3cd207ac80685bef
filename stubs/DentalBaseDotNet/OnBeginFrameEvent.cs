// Part C. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.OnBeginFrameEvent.
namespace DentalBaseDotNet;

public delegate void OnBeginFrameEvent();
