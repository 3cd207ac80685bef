// Part C. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.ArticulatorActiveChangedEventHandler.
namespace DentalBaseDotNet;

public delegate void ArticulatorActiveChangedEventHandler();
