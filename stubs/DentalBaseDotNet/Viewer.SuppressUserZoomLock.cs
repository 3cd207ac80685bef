// Part C. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.Viewer+SuppressUserZoomLock.
namespace DentalBaseDotNet;

public partial class Viewer
{
    public partial class SuppressUserZoomLock
    {
    }
}
