// Part B. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.Viewer+LockMapIDToViewerObject.
namespace DentalBaseDotNet;

public partial class Viewer
{
    public partial class LockMapIDToViewerObject
    {
    }
}
