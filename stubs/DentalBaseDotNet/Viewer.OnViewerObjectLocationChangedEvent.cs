// Part C. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.Viewer+OnViewerObjectLocationChangedEvent.
namespace DentalBaseDotNet;

public partial class Viewer
{
    public partial class OnViewerObjectLocationChangedEvent
    {
    }
}
