// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.InputDeviceEventType: input-device (3D mouse) button and reset events.
namespace DentalBaseDotNet;

public enum InputDeviceEventType
{
    IDE_Reset = 0,
    IDE_3Down,
    IDE_3Up,
    IDE_4Down,
    IDE_4Up,
    IDE_5Down,
    IDE_5Up,
}
