// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.CutViewOverlayWindowProperties (only named by src; its members live on Viewer.CutViewOverlayWindowProperties).
namespace DentalBaseDotNet;

public partial class CutViewOverlayWindowProperties
{
}
