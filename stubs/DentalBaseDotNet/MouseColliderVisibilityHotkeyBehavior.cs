// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.MouseColliderVisibilityHotkeyBehavior: how a mouse collider follows the visibility hotkey of its host.
namespace DentalBaseDotNet;

public enum MouseColliderVisibilityHotkeyBehavior
{
    Default, IndependentOfHost, IndependentOfHostButSynchronizedToggle,
}
