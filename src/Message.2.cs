/*
 * Holds one window message: the target handle, the message value, two parameters, a timestamp and
 * a WPF point.
 */
using System;
using System.Windows;

namespace EvreNor
{
    // Windows message structure
    public struct Message
    {
        public IntPtr Hwnd;
        public uint Value;
        public IntPtr WParam;
        public IntPtr LParam;
        public uint Time;
        public Point Point;
    }
}
