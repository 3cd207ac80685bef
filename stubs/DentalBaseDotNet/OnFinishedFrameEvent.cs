// Part C. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.OnFinishedFrameEvent.
namespace DentalBaseDotNet;

public delegate void OnFinishedFrameEvent();
