using System;
using System.Runtime.InteropServices;

namespace WinUI
{
    internal static class WinApi
    {
        /// <summary>
        /// The handle as the ulong that keys fDic and names a window in every event.
        /// </summary>
        internal static ulong IntPtr2UInt64(IntPtr ptr)
        {
            return (ulong)ptr.ToInt64();
        }

        [DllImport("user32.dll", EntryPoint = "BringWindowToTop")]
        internal static extern bool BringWindowToTop(UIntPtr hWnd);
    }
}
