/*
 * Starts the Windows Forms app, running a ThrottleConfig form until it closes.
 */
using System;
using System.Windows.Forms;

namespace ThrottleConfig
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            Application.Run(new ThrottleConfig());
        }
    }
}
