// Stand-in for the maker's DentalGUIHelper assembly, type DentalGUIHelper.WindowCommands: native window helpers.
using System.Runtime.InteropServices;

namespace DentalGUIHelper;

public partial class WindowCommands
{
    // Tablet PC flags read by the pen/touch service from the window property "MicrosoftTabletPenServiceProperty".
    private const string TabletPenServiceProperty = "MicrosoftTabletPenServiceProperty";
    private const int TABLET_DISABLE_PRESSANDHOLD = 0x00000001;
    private const int TABLET_DISABLE_PENTAPFEEDBACK = 0x00000008;
    private const int TABLET_DISABLE_PENBARRELFEEDBACK = 0x00000010;
    private const int TABLET_DISABLE_FLICKS = 0x00010000;
    private const int TABLET_DISABLE_SMOOTHSCROLLING = 0x00080000;
    private const int TABLET_DISABLE_FLICKFALLBACKKEYS = 0x00100000;
    private const int DisableAllGestures = TABLET_DISABLE_PRESSANDHOLD | TABLET_DISABLE_PENTAPFEEDBACK | TABLET_DISABLE_PENBARRELFEEDBACK
        | TABLET_DISABLE_FLICKS | TABLET_DISABLE_SMOOTHSCROLLING | TABLET_DISABLE_FLICKFALLBACKKEYS;

    [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool SetProp(IntPtr hWnd, string lpString, IntPtr hData);

    [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern IntPtr RemoveProp(IntPtr hWnd, string lpString);

    // Turns the Windows tablet gestures (press and hold, flicks, tap feedback) of a window on or off; false where the platform has none.
    public static bool EnableTabletGestures(IntPtr hWnd, bool enable)
    {
        if (hWnd == IntPtr.Zero)
            return false;
        try
        {
            if (enable)
                return RemoveProp(hWnd, TabletPenServiceProperty) != IntPtr.Zero || Marshal.GetLastWin32Error() == 0;
            return SetProp(hWnd, TabletPenServiceProperty, new IntPtr(DisableAllGestures));
        }
        catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
        {
            return false;
        }
    }
}
