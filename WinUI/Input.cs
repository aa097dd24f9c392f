/*
 * Mirrors the Win32 INPUT structure used by SendInput. InputUnion places the mouse, keyboard and
 * hardware records at offset zero so they share one block of memory, like a C union. Input pairs
 * that block with the type tag that tells SendInput which record to read.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace WinUI
{
    [StructLayout(LayoutKind.Explicit)]
    internal struct InputUnion
    {
        [FieldOffset(0)]
        public MOUSEINPUT mi;
        [FieldOffset(0)]
        public KEYBDINPUT ki;
        [FieldOffset(0)]
        public HARDWAREINPUT hi;
    }
    internal struct Input
    {
        public int type;
        public InputUnion U;
    }
    internal struct HARDWAREINPUT
    {
        public int uMsg;
        public short wParamL;
        public short wParamH;
    }
    internal struct KEYBDINPUT
    {
        public short wVk;
        public short wScan;
        public int dwFlags;
        public int time;
        public IntPtr dwExtraInfo;
    }
    internal struct MOUSEINPUT
    {
        public int dx;
        public int dy;
        public int mouseData;
        public int dwFlags;
        public int time;
        public IntPtr dwExtraInfo;
    }
}
