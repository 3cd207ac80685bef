// Stand-in for the maker's DentalGUIHelper assembly, type DentalGUIHelper.POINT: the Win32 POINT structure for P/Invoke.
using System.Runtime.InteropServices;

namespace DentalGUIHelper;

[StructLayout(LayoutKind.Sequential)]
public partial struct POINT
{
    public int X;
    public int Y;

    public POINT(int x, int y)
    {
        X = x;
        Y = y;
    }

    public override string ToString() => $"{X},{Y}";
}
