/*
 * Declares P/Invoke entry points into User32 and Kernel32 for reading and changing window data,
 * synthesizing input, reading key state and the tick count, sending window messages and finding
 * windows by class or title. MultiCBEnum gives fixed integer values 0 to 11 to named statuses.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace WinUI
{
    enum MultiCBEnum
    {
        MCBOK = 0,
        MCBXPPlaying = 1,
        MCBError = 2,
        MCBTimestamp = 3,
        MCBVoiceExist = 4,
        MCBAPITooOld = 5,
        MCBRtspError = 6,
        MCBRtspAnnounce = 7,
        MCBLocalPortListened = 8,
        MCBDownloadCancel = 9,
        MCBNeedRegion = 10,
        MCBMouseEvent = 11,
    }

    internal static class NativeMethods
    {
        [DllImport("User32.dll", EntryPoint = "GetWindowLong", CharSet = CharSet.Auto)]
        internal static extern IntPtr GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("User32.dll", EntryPoint = "SetWindowLong", CharSet = CharSet.Auto)]
        internal static extern IntPtr SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        /// <summary>
        /// nInputs is the array length and cbSize the marshalled size of one Input; the return
        /// value is the number of events actually inserted.
        /// </summary>
        [DllImport("User32.dll", EntryPoint = "SendInput", CharSet = CharSet.Auto)]
        internal static extern uint SendInput(uint nInputs, Input[] pInputs, int cbSize);

        /// <summary>
        /// Milliseconds since the system started.
        /// </summary>
        [DllImport("Kernel32.dll", EntryPoint = "GetTickCount", CharSet = CharSet.Auto)]
        internal static extern int GetTickCount();

        /// <summary>
        /// A negative result (high bit set) means the key is down; the low bit reports toggle state
        /// such as Caps Lock.
        /// </summary>
        [DllImport("User32.dll", EntryPoint = "GetKeyState", CharSet = CharSet.Auto)]
        internal static extern short GetKeyState(int nVirtKey);

        [DllImport("User32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Auto)]
        internal static extern IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, IntPtr lParam);

        /// <summary>
        /// Either argument may be null to match any class or title; IntPtr.Zero comes back when no
        /// window matches.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "FindWindow")]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
    }
}
