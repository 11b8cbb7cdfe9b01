using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Where the installed launcher lies, and how a user starts its programs.</summary>
    static class Harness
    {
        public static readonly string Root = FindRoot();
        public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;

        static string FindRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "Throttle.sln"))) dir = Path.GetDirectoryName(dir);
            return dir;
        }

        /// <summary>Runs a program of the launcher folder under Mono, as the README starts it, and
        /// returns what it printed.</summary>
        public static string Run(string exe, string args, IDictionary<string, string> env = null, int timeoutMs = 60000)
        {
            ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + Path.Combine(Bin, exe) + "\" " + args);
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            psi.RedirectStandardError = true;
            psi.WorkingDirectory = Bin;
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            if (env != null)
                foreach (KeyValuePair<string, string> pair in env) psi.EnvironmentVariables[pair.Key] = pair.Value;
            using (Process p = Process.Start(psi))
            {
                var err = p.StandardError.ReadToEndAsync();
                string output = p.StandardOutput.ReadToEnd();
                Assert.True(p.WaitForExit(timeoutMs), exe + " did not end");
                return output + err.Result;
            }
        }
    }

    /// <summary>The launcher as installed for one test: PROGRAMFILES names the test's launcher
    /// folder, an empty app catalogue and a Start Menu of its own, the launcher's registry keys
    /// and the shipped setups and widgets put back afterwards.</summary>
    class Installation : IDisposable
    {
        public readonly string Temp = Path.Combine(Path.GetTempPath(), "throttle" + Guid.NewGuid().ToString("N"));
        public readonly string StartMenu;
        readonly List<KeptKey> keys = new List<KeptKey>();
        readonly Dictionary<string, string> env = new Dictionary<string, string>();
        readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();

        public Installation()
        {
            foreach (string key in new[] { @"Software\ThrottleLauncher", @"Software\Microsoft\Today\Items\ThrottleToday" })
                keys.Add(new KeptKey(key));
            StartMenu = Path.Combine(Temp, "Start Menu");
            Directory.CreateDirectory(Path.Combine(StartMenu, "Games"));
            Directory.CreateDirectory(Path.Combine(Temp, "AppDB"));
            foreach (string name in new[] { "Notes.lnk", "Games/Mines.lnk" })
                Script(Path.Combine(StartMenu, name), Path.GetFileNameWithoutExtension(name));
            // The device programs the setups start, on PATH: each notes that it ran.
            Directory.CreateDirectory(Path.Combine(Temp, "bin"));
            foreach (string name in new[] { "poutlook", "tmail" })
                Script(Path.Combine(Temp, "bin", name), name);
            SetEnv("PATH", Path.Combine(Temp, "bin") + ":" + Environment.GetEnvironmentVariable("PATH"));
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\ThrottleLauncher", "AppDBPath", Path.Combine(Temp, "AppDB"));
            SetEnv("PROGRAMFILES", Path.GetDirectoryName(Harness.Bin.TrimEnd('/')));
            SetEnv("STARTMENU", StartMenu);
            foreach (string folder in new[] { "setups", "Widgets" })
                foreach (string file in Directory.GetFiles(Path.Combine(Harness.Bin, folder), "*", SearchOption.AllDirectories))
                    files[file] = File.ReadAllBytes(file);
            typeof(ThrottleLibrary.Componentes.AppDB.AppDB).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        /// <summary>A program that writes its name and arguments to ran.txt.</summary>
        void Script(string path, string name)
        {
            File.WriteAllText(path, "#!/bin/sh\necho \"" + name + " $*\" >> \"" + Path.Combine(Temp, "ran.txt") + "\"\n");
            Process.Start("chmod", "+x \"" + path + "\"").WaitForExit();
        }

        /// <summary>What the programs started so far wrote, waiting a little for them.</summary>
        public string Ran()
        {
            string file = Path.Combine(Temp, "ran.txt");
            for (int i = 0; i < 30 && !File.Exists(file); i++) Dialogs.Pump(100);
            Dialogs.Pump(200);
            return File.Exists(file) ? File.ReadAllText(file) : "";
        }

        public void SetEnv(string name, string value)
        {
            if (!env.ContainsKey(name)) env[name] = Environment.GetEnvironmentVariable(name);
            Environment.SetEnvironmentVariable(name, value);
        }

        public void Dispose()
        {
            Dialogs.Cancel();
            foreach (System.Windows.Forms.Form form in new List<System.Windows.Forms.Form>(System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>()))
            {
                // A launcher window that Application.Exit disposes without closing keeps its timer.
                if (form is ThrottleLibrary.MainForm)
                    Dialogs.Get<System.Windows.Forms.Timer>(form, "timer").Stop();
                form.Close();
                form.Dispose();
            }
            // The launcher's Close ends the message loop (Application.Exit): its quit message goes
            // here, not to the next test's dialog.
            Dialogs.Pump(100);
            typeof(ThrottleLibrary.Componentes.AppDB.AppDB).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            foreach (KeyValuePair<string, string> pair in env) Environment.SetEnvironmentVariable(pair.Key, pair.Value);
            foreach (KeptKey key in keys) key.Dispose();
            foreach (string folder in new[] { "setups", "Widgets" })
            {
                foreach (string dir in Directory.GetDirectories(Path.Combine(Harness.Bin, folder)))
                    if (!files.Keys.Any(f => f.StartsWith(dir + "/"))) Directory.Delete(dir, true);
                foreach (string file in Directory.GetFiles(Path.Combine(Harness.Bin, folder), "*", SearchOption.AllDirectories))
                    if (!files.ContainsKey(file)) File.Delete(file);
            }
            foreach (KeyValuePair<string, byte[]> file in files)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file.Key));
                File.WriteAllBytes(file.Key, file.Value);
            }
            Directory.Delete(Temp, true);
        }
    }

    /// <summary>The X pointer of the display the tests run on.</summary>
    static class Pointer
    {
        [System.Runtime.InteropServices.DllImport("libX11.so.6")]
        static extern IntPtr XOpenDisplay(IntPtr name);
        [System.Runtime.InteropServices.DllImport("libX11.so.6")]
        static extern IntPtr XDefaultRootWindow(IntPtr display);
        [System.Runtime.InteropServices.DllImport("libX11.so.6")]
        static extern int XWarpPointer(IntPtr display, IntPtr src, IntPtr dest, int srcX, int srcY, uint srcWidth, uint srcHeight, int x, int y);
        [System.Runtime.InteropServices.DllImport("libX11.so.6")]
        static extern int XCloseDisplay(IntPtr display);

        public static void MoveTo(int x, int y)
        {
            IntPtr display = XOpenDisplay(IntPtr.Zero);
            XWarpPointer(display, IntPtr.Zero, XDefaultRootWindow(display), 0, 0, 0, 0, x, y);
            XCloseDisplay(display);
        }
    }

    /// <summary>What native code (the device stand-in) prints while act runs.</summary>
    static class NativeOutput
    {
        [System.Runtime.InteropServices.DllImport("libc")]
        static extern int dup(int fd);
        [System.Runtime.InteropServices.DllImport("libc")]
        static extern int dup2(int fd, int fd2);
        [System.Runtime.InteropServices.DllImport("libc")]
        static extern int close(int fd);

        public static string Capture(Action act)
        {
            string file = Path.GetTempFileName();
            using (FileStream fs = File.OpenWrite(file))
            {
                int saved = dup(1);
                dup2((int)fs.SafeFileHandle.DangerousGetHandle(), 1);
                try { act(); }
                finally { dup2(saved, 1); close(saved); }
            }
            string text = File.ReadAllText(file);
            File.Delete(file);
            return text;
        }
    }

    /// <summary>Takes a registry key (under HKEY_LOCAL_MACHINE) out of the way for a test and puts
    /// back what was there. Deleting it through the API also makes Mono read it anew from disk.</summary>
    sealed class KeptKey : IDisposable
    {
        readonly string path;
        readonly Node saved;

        class Node
        {
            public Dictionary<string, object> values = new Dictionary<string, object>();
            public Dictionary<string, RegistryValueKind> kinds = new Dictionary<string, RegistryValueKind>();
            public Dictionary<string, Node> keys = new Dictionary<string, Node>();
        }

        public KeptKey(string path)
        {
            this.path = path;
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(path)) saved = Save(key);
            Registry.LocalMachine.DeleteSubKeyTree(path, false);
        }

        static Node Save(RegistryKey key)
        {
            if (key == null) return null;
            Node node = new Node();
            foreach (string name in key.GetValueNames())
            {
                node.values[name] = key.GetValue(name);
                node.kinds[name] = key.GetValueKind(name);
            }
            foreach (string name in key.GetSubKeyNames())
                using (RegistryKey sub = key.OpenSubKey(name)) node.keys[name] = Save(sub);
            return node;
        }

        static void Restore(RegistryKey key, Node node)
        {
            foreach (string name in node.values.Keys) key.SetValue(name, node.values[name], node.kinds[name]);
            foreach (string name in node.keys.Keys)
                using (RegistryKey sub = key.CreateSubKey(name)) Restore(sub, node.keys[name]);
        }

        public void Dispose()
        {
            Registry.LocalMachine.DeleteSubKeyTree(path, false);
            if (saved != null)
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(path)) Restore(key, saved);
        }
    }
}

namespace Tests
{
    using System.Reflection;
    using System.Windows.Forms;

    /// <summary>Acts on the next dialog that the code under test shows on this thread, as a user
    /// would, from a timer of this thread's message loop.</summary>
    static class Dialogs
    {
        static List<Timer> pending = new List<Timer>();

        public static void When(Func<Form, bool> match, Action<Form> act)
        {
            Timer timer = new Timer { Interval = 100 };
            pending.Add(timer);
            timer.Tick += delegate
            {
                List<Form> open = new List<Form>();
                foreach (Form form in Application.OpenForms) open.Add(form);
                open.Reverse();
                foreach (Form form in open)
                {
                    if (!form.Visible || !match(form)) continue;
                    timer.Dispose();
                    pending.Remove(timer);
                    act(form);
                    return;
                }
            };
            timer.Start();
        }

        /// <summary>Drops the waits that no dialog answered, so they act on no later test.</summary>
        public static void Cancel()
        {
            foreach (Timer timer in pending) timer.Dispose();
            pending.Clear();
        }

        /// <summary>Clicks the button with this text on the next message box; its text goes to read.</summary>
        public static void Answer(string button, Action<string> read = null)
        {
            When(form => form.GetType().Name == "MessageBoxForm", form =>
            {
                if (read != null) read(Get<string>(form, "msgbox_text"));
                Find(form, button).PerformClick();
            });
        }

        public static Button Find(Control parent, string text)
        {
            foreach (Control c in parent.Controls)
            {
                if (c is Button && c.Text.Replace("&", "") == text) return (Button)c;
                Button inner = Find(c, text);
                if (inner != null) return inner;
            }
            return null;
        }

        /// <summary>A private field of a form, as the form itself reaches it.</summary>
        public static T Get<T>(object owner, string field)
        {
            return (T)owner.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>A tap on a control, as its Click handlers see it.</summary>
        public static void Tap(Control control)
        {
            typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { EventArgs.Empty });
        }

        /// <summary>A press and release of the pointer at x, y of a control.</summary>
        public static void Touch(Control control, int x, int y)
        {
            Mouse(control, "OnMouseDown", x, y);
            Mouse(control, "OnMouseUp", x, y);
        }

        public static void Mouse(Control control, string handler, int x, int y)
        {
            MouseEventArgs e = new MouseEventArgs(MouseButtons.Left, 1, x, y, 0);
            control.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { e });
        }

        public static void Key(Control control, Keys key)
        {
            foreach (string handler in new[] { "OnKeyDown", "OnKeyUp" })
                control.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { new KeyEventArgs(key) });
        }

        /// <summary>Lets the message loop run for a while.</summary>
        public static void Pump(int ms)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            while (DateTime.Now < end)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
        }
    }
}
