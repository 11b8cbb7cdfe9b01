using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ThrottleLauncher.PluginFrameWork;
using ThrottleLibrary.Componentes;
using ThrottleLibrary.Util;

namespace ThrottleLibrary.TodayPlugin
{
    /// <summary>
    /// Watches the launcher window's messages: on WM_SETTINGCHANGE, which ThrottleConfig and
    /// ThrottleTodayRestart broadcast, it reloads the background that ThrottleConfig chose and
    /// refreshes the rows and the window. Every message goes on to the window.
    /// </summary>
    public class WindowProcWrapper : NativeWindow
    {
        private Form form;
        private Skin skin;
        private PluginsPool pool;
        private ThrottleWindow window;

        public WindowProcWrapper(Form form, Skin skin, PluginsPool pool, ThrottleWindow window)
        {
            this.form = form;
            this.skin = skin;
            this.pool = pool;
            this.window = window;
            AssignHandle(form.Handle);
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == PlatformAPIs.WM_SETTINGCHANGE)
            {
                try
                {
                    string background = RegHelper.readKey(@"HKEY_LOCAL_MACHINE\Software\ThrottleLauncher\MainAppBackground").ToString();
                    if (background.Length > 0)
                        skin.backgroundImage = new Bitmap(new MemoryStream(File.ReadAllBytes(background)));
                }
                catch (Exception e)
                {
                    System.Diagnostics.Debug.WriteLine("" + e, "Exception");
                }
                foreach (RowPlugin row in pool.Rows)
                    row.Refresh();
                form.Refresh();
            }
            base.WndProc(ref m);
        }
    }
}
