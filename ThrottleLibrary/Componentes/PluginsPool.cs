using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Xml;
using ThrottleLauncher.PluginFrameWork;

namespace ThrottleLibrary.Componentes
{
    /// <summary>
    /// The plug-ins a setup names in its plugin elements, loaded from the launcher folder. Row
    /// plug-ins wait for ThrottleWindow to place them; the others are started at once.
    /// </summary>
    public class PluginsPool
    {
        private Dictionary<string, ActionPlugin> plugins = new Dictionary<string, ActionPlugin>();
        private Dictionary<string, RowPlugin> rows = new Dictionary<string, RowPlugin>();
        private Dictionary<string, Dictionary<string, string>> arguments = new Dictionary<string, Dictionary<string, string>>();
        private IntPtr handle;

        public PluginsPool(XmlDocument doc, IntPtr handle, Config config)
        {
            this.handle = handle;
            string folder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            foreach (XmlElement element in doc.GetElementsByTagName("plugin"))
            {
                try
                {
                    Assembly assembly = Assembly.LoadFrom(Path.Combine(folder, element.GetAttribute("assembly")));
                    ActionPlugin plugin = (ActionPlugin)assembly.CreateInstance(element.GetAttribute("class"));
                    Dictionary<string, string> args = new Dictionary<string, string>();
                    foreach (XmlAttribute attribute in element.Attributes)
                        args[attribute.Name] = Config.Replace(attribute.Value);
                    plugins[element.GetAttribute("name")] = plugin;
                    arguments[element.GetAttribute("name")] = args;
                    if (plugin is RowPlugin)
                        rows[element.GetAttribute("name")] = (RowPlugin)plugin;
                    else
                        plugin.Init(args);
                }
                catch (Exception e)
                {
                    Debug.WriteLine("" + e, "Exception");
                }
            }
        }

        /// <summary>
        /// The window the row plug-ins go into.
        /// </summary>
        public IntPtr Handle
        {
            get { return handle; }
        }

        public ICollection<RowPlugin> Rows
        {
            get { return rows.Values; }
        }

        /// <summary>
        /// The row plug-in of that name, or null.
        /// </summary>
        public RowPlugin GetRow(string name)
        {
            RowPlugin row;
            rows.TryGetValue(name, out row);
            return row;
        }

        public Dictionary<string, string> GetArguments(string name)
        {
            return arguments[name];
        }

        /// <summary>
        /// Sends a message to the plug-in of that name; false when there is none.
        /// </summary>
        public bool SendMessage(string name, Dictionary<string, string> message)
        {
            ActionPlugin plugin;
            if (!plugins.TryGetValue(name, out plugin)) return false;
            plugin.SendMessage(message);
            return true;
        }
    }
}
