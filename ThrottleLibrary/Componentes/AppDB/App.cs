/*
 * Holds one launchable application record that is stored as an "app" XML element, and converts it
 * between that element, a file on disk and an "icon" element used for display. The constructor
 * reads the stored attributes and works out fallback paths: a ".lnk" file in the AppDB shortcut
 * folder for the executable, and a ".png" in the AppDB image folder for the icon. A fallback is
 * kept only when that file exists. The getters prefer the stored value and use the fallback when
 * it is missing. GetAppNode writes the attributes back so a record survives a save and reload.
 */
using System;
using System.Xml;
using System.IO;

namespace ThrottleLibrary.Componentes.AppDB
{
    public class App : System.IComparable
    {
        /// <summary>
        /// Builds a detached "app" element in a new, throwaway XmlDocument, so a caller must import
        /// it before appending it to another document. The file name must contain a dot, because
        /// everything from the last dot on is cut off: "Notes.lnk" becomes the name "Notes".
        /// </summary>
        public static XmlNode CreateNewAppNode(System.IO.FileSystemInfo fsi, string category)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement itemNode = doc.CreateElement("app");
            itemNode.SetAttribute("name", fsi.Name.Substring(0, fsi.Name.LastIndexOf(".")));
            itemNode.SetAttribute("category", category);
            itemNode.SetAttribute("exec", fsi.FullName);
            // New records from disk are marked as not yet imported.
            itemNode.SetAttribute("imported", "false");
            return itemNode;
        }

        /// <summary>
        /// Builds the same attributes as CreateNewAppNode but passes them through the XML
        /// constructor, so the shortcut and icon fallbacks are resolved at once; Imported stays at
        /// its default of false.
        /// </summary>
        public static App CreateNewApp(System.IO.FileSystemInfo fsi, string category)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement itemNode = doc.CreateElement("app");
            itemNode.SetAttribute("name", fsi.Name.Substring(0, fsi.Name.LastIndexOf(".")));
            itemNode.SetAttribute("category", category);
            itemNode.SetAttribute("exec", fsi.FullName);
            return new App(itemNode);
        }

        /// <summary>
        /// Serializes every stored field into an element that belongs to the given document.
        /// Fallback paths are not written, so a reload derives them again.
        /// </summary>
        public XmlNode GetAppNode(XmlDocument xd)
        {
            XmlElement app = xd.CreateElement("app");
            app.SetAttribute("name",name);
            app.SetAttribute("category",categories);
            app.SetAttribute("exec",exec);
            app.SetAttribute("icon",icon);
            app.SetAttribute("params",param);
            app.SetAttribute("title",title);
            // bool.ToString gives "True" or "False", and bool.Parse in the constructor accepts
            // that casing, so the flag round-trips.
            app.SetAttribute("used",used.ToString());
            app.SetAttribute("imported", Imported.ToString());
            return app;
        }

        public bool Imported
        {
            get
            {
                return imported;
            }
            set
            {
                imported = value;
            }
        }

        string name;
        string icon;
        /// <summary>
        /// Fallback icon path, used by GetIcon only when icon is null or empty.
        /// </summary>
        string iconDef;
        string exec;
        /// <summary>
        /// Fallback executable path, used by GetExec only when exec is null.
        /// </summary>
        string execDef;
        string title;
        string param = "";
        /// <summary>
        /// Comma-separated category list; GetCategories adds "all" in front of it.
        /// </summary>
        string categories = "all";
        bool used = false;
        bool imported = false;

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
                // A fallback shortcut path is derived from the name only if no fallback is set
                // yet, so a path already set through Exec is not replaced.
                if (execDef == null || execDef.Length == 0)
                    execDef = AppDB.GetInstance().GetLnkDir() + value + ".lnk";
            }
        }
        
        public string Icon
        {
            get
            {
                return icon;
            }
            set
            {
                // Setting an explicit icon also replaces the fallback, so both getters then agree.
                icon = value;
                iconDef = value;
            }
        }

        public string Exec
        {
            get
            {
                return exec;
            }
            set
            {
                exec = value;
                // An empty or null value clears exec but leaves the previous fallback in place.
                if (value != null && value.Length > 0)
                    execDef = value;
            }
        }

        public string Title
        {
            get
            {
                return title;
            }
            set
            {
                title = value;
            }
        }

        public string Param
        {
            get
            {
                return param;
            }
            set
            {
                param  = value;
            }
        }

        public string Categories
        {
            get
            {
                return categories;
            }
            set
            {
                categories = value;
            }
        }

        public bool Used
        {
            get
            {
                return used;
            }
            set
            {
                used = value;
            }
        }

        #region IComparable Members

        /// <summary>
        /// Orders apps by display text, which is the title or else the name, so a sorted list
        /// follows what the user sees. p must not be null.
        /// </summary>
        public int CompareTo(object p)
        {
            return this.ToString().CompareTo(p.ToString());
        }

        #endregion

        public App(){}

        /// <summary>
        /// The "name" attribute is required, because it is read without a null check. Every other
        /// attribute is optional and keeps its field default when absent.
        /// </summary>
        public App(XmlNode xn)
        {
            name = xn.Attributes["name"].InnerText;
            if (xn.Attributes["used"] != null)
            {
                used = bool.Parse(xn.Attributes["used"].InnerText);
            }
            if (xn.Attributes["exec"] != null)
            {
                exec = xn.Attributes["exec"].InnerText;
            }
            // The shortcut fallback is checked on disk and dropped when no such ".lnk" exists, so
            // GetExec can return null when no exec is stored.
            execDef = AppDB.GetInstance().GetLnkDir() + name + ".lnk";
            if (!new FileInfo(execDef).Exists)
            {
                execDef = null;
            }
            if (xn.Attributes["params"] != null)
            {
                param = xn.Attributes["params"].InnerText;
            }
            if (xn.Attributes["category"] != null)
            {
                categories = xn.Attributes["category"].InnerText;
            }
            if (xn.Attributes["imported"] != null)
            {
                Imported = bool.Parse(xn.Attributes["imported"].InnerText);
            }
            if (xn.Attributes["icon"] != null)
            {
                icon = xn.Attributes["icon"].InnerText;
            }
            // The icon fallback is handled the same way: ".png" in the image folder, kept only if
            // present.
            iconDef = AppDB.GetInstance().GetPngDir() + name + ".png";
            if (!new FileInfo(iconDef).Exists)
            {
                iconDef = null;
            }
            // Title defaults to the name, and a "title" attribute overrides it.
            title = name;
            if (xn.Attributes["title"] != null)
            {
                title = xn.Attributes["title"].InnerText;
            }
        }

        public string GetName()
        {
            return name;
        }

        public string GetExecNoDef()
        {
            return exec;
        }

        /// <summary>
        /// Only null falls back to the shortcut; an empty exec string is returned as it is. GetIcon
        /// behaves differently and also treats an empty string as missing.
        /// </summary>
        public string GetExec()
        {
            if (exec != null)
                return exec;
            else
                return execDef;
        }

        public string GetParams()
        {
            return param;
        }

        public string GetIconNoDef()
        {
            return icon;
        }

        public string GetIcon()
        {
            if (icon != null && icon.Length > 0)
                return icon;
            else
                return iconDef;
        }

        /// <summary>
        /// Every app is reported as being in "all": categories "games,tools" give
        /// {"all","games","tools"}, and the default "all" gives {"all","all"}.
        /// </summary>
        public string[] GetCategories()
        {
            return ("all," + categories).Split(',');
        }
        public string GetPlainCategories()
        {
            return categories;
        }
        /// <summary>
        /// Produces the "icon" element used to display the app. A width or height of 0 leaves that
        /// attribute out, the visible name is the title, and "path" is written only when an icon or
        /// an existing fallback ".png" is found.
        /// </summary>
        public XmlElement GetXML(XmlDocument xd, int Width, int Height)
        {
            XmlElement itemNode = xd.CreateElement("icon");
            if (Width != 0) itemNode.SetAttribute("width", "" + Width);
            if (Height != 0) itemNode.SetAttribute("height", "" + Height);
            itemNode.SetAttribute("exec", GetExec());
            itemNode.SetAttribute("name", title);
            itemNode.SetAttribute("params", GetParams());
            if (GetIcon() != null)
                itemNode.SetAttribute("path", GetIcon());
            return itemNode;
        }

        /// <summary>
        /// Same element, created in a fresh XmlDocument, so it must be imported before it is
        /// appended elsewhere.
        /// </summary>
        public XmlElement GetXML(int Width, int Height)
        {
            XmlDocument xd = new XmlDocument();
            return GetXML(xd, Width, Height);
        }

        public override string ToString()
        {
            if (title != null)
            {
                return title;
            }
            else
            {
                return name;
            }
        }
    }
}
