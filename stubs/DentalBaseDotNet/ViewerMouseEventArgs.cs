// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.ViewerMouseEventArgs: mouse event data plus the object part hit under the cursor.
using System.Windows.Forms;

namespace DentalBaseDotNet;

public class ViewerMouseEventArgs : MouseEventArgs
{
    private ViewerMouseEventArgs(MouseButtons button, int clicks, int x, int y, int delta, ObjectPartInfo objectPartInfo)
        : base(button, clicks, x, y, delta)
    {
        ObjectPartInfo = objectPartInfo;
    }

    public ViewerMouseEventArgs(MouseButtons button, int clicks, int x, int y, int delta, ObjectPartInfo objectPartInfo, ViewerObject viewerObject)
        : this(button, clicks, x, y, delta, objectPartInfo)
    {
        ViewerObject = viewerObject;
    }

    public ObjectPartInfo ObjectPartInfo { get; set; }
    public ViewerObject ViewerObject { get; set; }
    public bool IgnoreFurtherEvents { get; set; }
    public ulong TimePointInMs { get; set; }
}
