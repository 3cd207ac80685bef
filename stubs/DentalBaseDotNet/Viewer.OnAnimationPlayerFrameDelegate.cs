// Stand-in for the maker's DentalBaseDotNet assembly, delegate DentalBaseDotNet.Viewer+OnAnimationPlayerFrameDelegate.
namespace DentalBaseDotNet;

public partial class Viewer
{
    public delegate void OnAnimationPlayerFrameDelegate(Viewer viewer, int frameIndex);
}
