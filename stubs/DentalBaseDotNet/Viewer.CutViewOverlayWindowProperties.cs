// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.Viewer+CutViewOverlayWindowProperties: settings of the viewer's cut-view overlay window.
namespace DentalBaseDotNet;

public partial class Viewer
{
    [Serializable]
    public partial class CutViewOverlayWindowProperties
    {
    }
}
