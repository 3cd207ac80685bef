// Stand-in for the maker's DentalBaseDotNet assembly, delegate DentalBaseDotNet.Viewer+OnViewerObjectLocationChangedEvent (handler shape from src).
namespace DentalBaseDotNet;

public partial class Viewer
{
    public delegate void OnViewerObjectLocationChangedEvent(ViewerObject objThatChanged, Vec3 oldLocation);
}
