// Part B. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.Viewer+AnimateDisabledLock.
namespace DentalBaseDotNet;

public partial class Viewer
{
    public partial class AnimateDisabledLock
    {
    }
}
