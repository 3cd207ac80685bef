// Stand-in for the maker's DentalBaseDotNet assembly, delegate DentalBaseDotNet.Viewer+OnSetRotationCenterBySimulatedMouseWheelDelegate.
namespace DentalBaseDotNet;

public partial class Viewer
{
    public delegate void OnSetRotationCenterBySimulatedMouseWheelDelegate(Viewer viewer, Vec3 rotationCenter);
}
