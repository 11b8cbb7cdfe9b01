using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Xml;

namespace ThrottleLibrary
{
    /// <summary>
    /// A setup's configuration element. Its variables join the shared ones: THROTTLE (the
    /// launcher folder), SETUP (the setup folder), each var's default, then the values of vars.xml.
    /// </summary>
    public class Config
    {
        private static Dictionary<string, string> variables = new Dictionary<string, string>();

        public int State = 0;
        public int Height = 0;
        public bool HideBottomBar = false;
        public Skin skin = new Skin();

        public Config(XmlNode configuration, XmlDocument vars, string setupFolder)
        {
            variables["THROTTLE"] = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            variables["SETUP"] = setupFolder;
            XmlElement conf = (XmlElement)configuration;
            foreach (XmlElement element in conf.GetElementsByTagName("var"))
                variables[element.GetAttribute("name")] = element.GetAttribute("default");
            if (vars.DocumentElement != null)
                foreach (XmlElement element in vars.DocumentElement.GetElementsByTagName("var"))
                    variables[element.GetAttribute("name")] = element.GetAttribute("value");

            if (conf.HasAttribute("state")) State = Int32.Parse(conf.GetAttribute("state"));
            if (conf.HasAttribute("height")) Height = Int32.Parse(conf.GetAttribute("height"));
            if (conf.HasAttribute("hidebottombar")) HideBottomBar = Boolean.Parse(conf.GetAttribute("hidebottombar"));
            if (conf.HasAttribute("backcolor")) skin.backColor = ParseColor(conf.GetAttribute("backcolor"));
            if (conf.HasAttribute("forecolor")) skin.foreColor = ParseColor(conf.GetAttribute("forecolor"));
            string background = Replace(conf.GetAttribute("background"));
            // Read through File so device paths with backslashes are mapped.
            if (background.Length > 0) skin.backgroundImage = new Bitmap(new MemoryStream(File.ReadAllBytes(background)));
        }

        public static void ResetConfig()
        {
            variables.Clear();
        }

        /// <summary>
        /// Replaces every #$name# by the value of the variable name.
        /// </summary>
        public static string Replace(string text)
        {
            foreach (KeyValuePair<string, string> variable in variables)
                text = text.Replace("#$" + variable.Key + "#", variable.Value);
            return text;
        }

        /// <summary>
        /// "r,g,b" as the plug-ins write colours.
        /// </summary>
        public static Color ParseColor(string rgb)
        {
            string[] parts = Replace(rgb).Split(',');
            return Color.FromArgb(Int32.Parse(parts[0]), Int32.Parse(parts[1]), Int32.Parse(parts[2]));
        }
    }
}
