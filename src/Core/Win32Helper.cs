using System;
using System.Runtime.InteropServices;

namespace FMRadio.Core
{
    public static class Win32Helper
    {
        // user32 is Windows' own: elsewhere the call throws.
        [DllImport("user32.dll")]
        public static extern bool PostMessage(IntPtr hWnd, int msg, int wParam, int lParam);
    }
}
