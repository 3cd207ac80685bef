// Part C. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.InputDeviceEventType.
namespace DentalBaseDotNet;

public enum InputDeviceEventType
{
}
