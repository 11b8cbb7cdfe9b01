/*
 * After the user confirms, disables the ThrottleToday home-screen item in the registry and
 * broadcasts a settings change, then re-enables it and broadcasts again once a named mutex is
 * acquired.
 */
using System;
using System.Windows.Forms;
using ThrottleLibrary.Util;
using SharedMemory;

namespace ThrottleTodayRestart
{
    class Program
    {
        static void Main(string[] args)
        {
            // Declining exits without touching the registry.
            if(DialogResult.Yes == MessageBox.Show("This will reload your today plugin. Ensure you have saved the canges done in ThrottleConfig. Do you want to reload the plugin?", "Reload", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1))
            {
                RegHelper.setKey(@"HKEY_LOCAL_MACHINE\Software\Microsoft\Today\Items\ThrottleToday\enabled", 0);
                // WM_SETTINGCHANGE goes to all top-level windows so the home screen rereads its items.
                PlatformAPIs.SendMessage(PlatformAPIs.HWND_BROADCAST, PlatformAPIs.WM_SETTINGCHANGE, 0x00F2, 0);
                IntPtr hMutex = Win32Native.CreateMutex(IntPtr.Zero, true, "MTX_THROTTLE_TODAYPLUGIN");
                // A result of 0 means the mutex was obtained within 5000 ms; on timeout or failure
                // the item stays disabled.
                if (Win32Native.WaitForSingleObject(hMutex, 5000) == 0)
                {
                    // Restoring 1 undoes the earlier disable.
                    RegHelper.setKey(@"HKEY_LOCAL_MACHINE\Software\Microsoft\Today\Items\ThrottleToday\enabled", 1);
                    PlatformAPIs.SendMessage(PlatformAPIs.HWND_BROADCAST, PlatformAPIs.WM_SETTINGCHANGE, 0x00F2, 0);
                }
            }
        }
    }
}
