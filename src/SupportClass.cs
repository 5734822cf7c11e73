/*
 * Managed copies of the Win32 RECT, POINT and WINDOWPLACEMENT structures, laid out so they can be
 * passed to user32 and serialized to XML.
 */
namespace elleFen
{
    using System;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Xml.Serialization;

    /// <summary>
    /// Sequential layout keeps fields in declaration order, matching the native memory layout the
    /// interop calls expect.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    [Serializable()]
    public struct RECT
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;

        public RECT(int left, int top, int right, int bottom)
        {
            this.Left = left;
            this.Top = top;
            this.Right = right;
            this.Bottom = bottom;
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    [Serializable()]
    public struct POINT
    {
        public int X;

        public int Y;

        public POINT(int x, int y)
        {
            this.X = x;
            this.Y = y;
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    [Serializable()]
    public struct WINDOWPLACEMENT
    {
        /// <summary>
        /// length must hold the structure's byte size before SetWindowPlacement;
        /// MainWindowPlacement fills it from Marshal.SizeOf.
        /// </summary>
        public int length;
        public int flags;
        public int showCmd;
        public POINT minPosition;
        public POINT maxPosition;
        public RECT normalPosition;
    }
}
