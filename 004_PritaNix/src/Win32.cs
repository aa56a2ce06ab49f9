using System;
using System.Runtime.InteropServices;

namespace PritaNix
{
    /// <summary>
    /// The window messages, DWM calls and user32 calls ShadowedWindow uses.
    /// </summary>
    public static class Win32
    {
        public const int WM_ERASEBKGND = 0x0014;
        public const int WM_GETMINMAXINFO = 0x0024;
        public const int WM_NCCALCSIZE = 0x0083;
        public const int WM_SYSCOMMAND = 0x0112;
        public const int WM_DWMCOMPOSITIONCHANGED = 0x031E;
        public const int SC_SIZE = 0xF000;

        public enum MonitorFromFlags
        {
            MONITOR_DEFAULTTONEAREST = 2,
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct MARGINS
        {
            public int leftWidth;
            public int rightWidth;
            public int topHeight;
            public int bottomHeight;
        }

        [DllImport("dwmapi.dll")]
        public static extern int DwmExtendFrameIntoClientArea(IntPtr hWnd, ref MARGINS pMarInset);

        [DllImport("dwmapi.dll")]
        private static extern int DwmIsCompositionEnabled([MarshalAs(UnmanagedType.Bool)] out bool enabled);

        [DllImport("user32.dll")]
        public static extern IntPtr DefWindowProc(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// True where the desktop window manager runs (Vista and later) with composition on.
        /// </summary>
        public static bool IsDwmAvailable()
        {
            bool enabled;
            return Environment.OSVersion.Version.Major >= 6 && DwmIsCompositionEnabled(out enabled) == 0 && enabled;
        }
    }
}
