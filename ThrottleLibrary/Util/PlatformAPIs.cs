/*
 * Declares Windows CE window, shell and telephony calls from coredll and cellcore for P/Invoke,
 * with the constants and the RECT they take; getPath is the one managed wrapper.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace ThrottleLibrary.Util
{
    /// <summary>
    /// The device's window, shell and phone calls.
    /// </summary>
    public class PlatformAPIs
    {
        public const int SW_MINIMIZE = 6;
        /// <summary>
        /// WindowProcWrapper watches for this message to reload the skin and refresh the rows.
        /// </summary>
        public const int WM_SETTINGCHANGE = 0x1A;
        /// <summary>
        /// Given to SendMessage, this handle delivers the message to every top-level window.
        /// </summary>
        public static readonly IntPtr HWND_BROADCAST = (IntPtr)0xFFFF;

        /// <summary>
        /// Fields keep the Win32 RECT order (left, top, right, bottom), so GetClientRect can fill
        /// the struct directly; Top 26 and Bottom 294 give a Height of 268.
        /// </summary>
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;

            public int Height
            {
                get { return Bottom - Top; }
            }
        }

        [DllImport("coredll.dll")]
        public static extern IntPtr GetForegroundWindow();

        [DllImport("coredll.dll")]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("coredll.dll")]
        public static extern bool MoveWindow(IntPtr hWnd, int x, int y, int width, int height, bool repaint);

        [DllImport("coredll.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("coredll.dll")]
        public static extern int SendMessage(IntPtr hWnd, int msg, int wParam, int lParam);

        [DllImport("coredll.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("coredll.dll")]
        public static extern IntPtr GetDesktopWindow();

        [DllImport("coredll.dll")]
        public static extern bool GetClientRect(IntPtr hWnd, out RECT lpRect);

        [DllImport("coredll.dll")]
        static extern bool SHGetSpecialFolderPath(IntPtr hwndOwner, StringBuilder lpszPath, int nFolder, bool fCreate);

        [DllImport("cellcore.dll")]
        public static extern int tapiRequestMakeCall(string sAddr, string lpszAppName, string lpszCalledParty, string lpszComment);

        /// <summary>
        /// The folder of a CSIDL, such as 38 (Program Files) or 11 (Start Menu).
        /// </summary>
        public static string getPath(int csidl)
        {
            // 260 characters is MAX_PATH, the buffer size SHGetSpecialFolderPath needs; with
            // fCreate false, a missing folder is not created.
            StringBuilder path = new StringBuilder(260);
            SHGetSpecialFolderPath(IntPtr.Zero, path, csidl, false);
            return path.ToString();
        }
    }
}
