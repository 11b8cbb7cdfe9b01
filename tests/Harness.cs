using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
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

        public static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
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
    using System.Windows.Forms;

    /// <summary>Answers the next modal dialog that the code under test shows on this thread, as a
    /// user would: clicks its button with the given text.</summary>
    static class Dialogs
    {
        public static void Answer(string button)
        {
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += delegate
            {
                foreach (Form form in Application.OpenForms)
                {
                    Button found = Find(form, button);
                    if (found == null) continue;
                    timer.Dispose();
                    found.PerformClick();
                    return;
                }
            };
            timer.Start();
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
    }
}
