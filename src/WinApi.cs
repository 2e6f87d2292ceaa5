using System;
using System.Runtime.InteropServices;

namespace Spotlight.Wpf
{
    /// <summary>
    /// The user32 calls and messages by which a second copy hands its launch link to the first one.
    /// </summary>
    static class WinApi
    {
        public const int WM_COPYDATA = 0x004A;

        public const int HWND_BROADCAST = 0xFFFF;

        public const int SW_SHOWMAXIMIZED = 3;

        /// <summary>
        /// Registered by name, so every copy gets the same number for them.
        /// </summary>
        public static readonly int WM_SHOWFIRSTINSTANCE = (int)RegisterWindowMessage("Spotlight.Wpf.WM_SHOWFIRSTINSTANCE");

        public static readonly int WM_NAVIGATETOAPPMODULE = (int)RegisterWindowMessage("Spotlight.Wpf.WM_NAVIGATETOAPPMODULE");

        /// <summary>
        /// lpData travels as ANSI text, and cbData counts its bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            [MarshalAs(UnmanagedType.LPStr)]
            public string lpData;
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern uint RegisterWindowMessage(string message);

        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, ref COPYDATASTRUCT lParam);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetForegroundWindow(IntPtr hWnd);
    }
}
