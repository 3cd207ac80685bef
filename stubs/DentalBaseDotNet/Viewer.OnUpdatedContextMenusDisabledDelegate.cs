// Stand-in for the maker's DentalBaseDotNet assembly, delegate DentalBaseDotNet.Viewer+OnUpdatedContextMenusDisabledDelegate.
namespace DentalBaseDotNet;

public partial class Viewer
{
    public delegate void OnUpdatedContextMenusDisabledDelegate(Viewer viewer, bool contextMenusDisabled);
}
