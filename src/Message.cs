/*
 * Window message record; the handle and both parameters are pointer-sized nint fields.
 */
namespace EvreNor
{
    public struct Message
    {
        public nint Hwnd;
        public uint Value;
        public nint WParam;
        public nint LParam;
        public uint Time;
        public System.Windows.Point Point;
    }
}
