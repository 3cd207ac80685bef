// Part C. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.Viewer+OnSetRotationCenterBySimulatedMouseWheelDelegate.
namespace DentalBaseDotNet;

public partial class Viewer
{
    public delegate void OnSetRotationCenterBySimulatedMouseWheelDelegate();
}
