// Part C. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.Viewer+SuppressDrawLock.
namespace DentalBaseDotNet;

public partial class Viewer
{
    public partial class SuppressDrawLock
    {
    }
}
