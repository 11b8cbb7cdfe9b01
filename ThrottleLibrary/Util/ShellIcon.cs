/*
 * Gets a file's large shell icon through coredll's SHGetFileInfo, and falls back to the stock
 * application icon when the shell returns no handle.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace ThrottleLibrary.Util
{
    public class ShellIcon
    {
        const int SHGFI_ICON = 0x100;
        const int SHGFI_LARGEICON = 0x0;

        /// <summary>
        /// Sequential layout with fixed 260- and 80-character strings mirrors the native
        /// SHFILEINFO, so Marshal.SizeOf gives the size the shell expects in cbFileInfo.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public int dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }

        [DllImport("coredll.dll")]
        static extern IntPtr SHGetFileInfo(string pszPath, int dwFileAttributes, ref SHFILEINFO psfi, int cbFileInfo, int uFlags);

        /// <summary>
        /// The shell's large icon for a file; the application icon where the shell gives none.
        /// </summary>
        public static Icon GetLargeIcon(string path)
        {
            SHFILEINFO info = new SHFILEINFO();
            SHGetFileInfo(path, 0, ref info, Marshal.SizeOf(info), SHGFI_ICON | SHGFI_LARGEICON);
            if (info.hIcon == IntPtr.Zero)
                return SystemIcons.Application;
            // The Icon wraps the shell's handle rather than copying the image.
            return Icon.FromHandle(info.hIcon);
        }
    }
}
