/*
 * Asks coredll's GetDeviceUniqueID for an ID hashed from the device and a fixed application
 * string, and returns it as uppercase hex digits.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace ThrottleLibrary.Util
{
    public class DeviceID
    {
        [DllImport("coredll.dll")]
        static extern int GetDeviceUniqueID(byte[] appData, int cbApplictionData, int dwDeviceIDVersion, byte[] deviceIDOuput, ref uint pcbDeviceIDOutput);

        /// <summary>
        /// The device's unique ID for this application, as hex.
        /// </summary>
        public static string GetDeviceID()
        {
            byte[] appData = Encoding.ASCII.GetBytes("ThrottleLauncher");
            byte[] output = new byte[20];
            uint size = (uint)output.Length;
            // size goes in as the buffer length and comes back as the number of bytes written, so
            // 20 bytes give 40 hex digits once the dashes are removed.
            GetDeviceUniqueID(appData, appData.Length, 1, output, ref size);
            return BitConverter.ToString(output, 0, (int)size).Replace("-", "");
        }
    }
}
