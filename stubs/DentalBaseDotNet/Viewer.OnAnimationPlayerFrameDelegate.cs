// Part C. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.Viewer+OnAnimationPlayerFrameDelegate.
namespace DentalBaseDotNet;

public partial class Viewer
{
    public delegate void OnAnimationPlayerFrameDelegate();
}
