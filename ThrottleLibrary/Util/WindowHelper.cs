/*
 * Imports coredll's SipShowIM, which shows or hides the on-screen input panel according to its
 * flag.
 */
using System.Runtime.InteropServices;

namespace ThrottleLibrary.Util
{
    public class WindowHelper
    {
        [DllImport("coredll.dll")]
        public static extern bool SipShowIM(int dwFlag);
    }
}
