/*
 * Keeps the single in-memory catalogue of applications, keyed by executable path, and the
 * categories built from each app's category names, backed by an XML file under a folder read from
 * the registry. GetInstance builds the one instance, which creates the icon and link folders,
 * loads the file and then merges shortcut files found under a platform folder, dropping imported
 * apps whose file is gone. save writes every app, reloads the file and raises Changed;
 * UpdateChanges raises Changed when the file's write time differs from the one last seen, so
 * listeners learn of outside edits.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ThrottleLibrary.Util;
using System.Xml;
using System.IO;
using System.Collections;

namespace ThrottleLibrary.Componentes.AppDB
{
    public class AppDB
    {
        public delegate void AppDBChangedEventHandler();
        public event AppDBChangedEventHandler Changed;

        const String APPDIR = "\\Apps.xml";    
        const String LNKDIR = "\\Links\\";
        const String PNGDIR = "\\Pngs\\";

        public Dictionary<String, App> apps;
        public Hashtable categories = new Hashtable();
        private String appDBPath = "";

        private static AppDB instance = null;
                
        /// <summary>
        /// Write time of the catalogue file at the last load or change check; UpdateChanges
        /// compares against it.
        /// </summary>
        private DateTime dt = DateTime.Now;        

        private AppDB()
        {
            // Set before loading because load, save and createApps call GetInstance, which would
            // otherwise build a second AppDB while this one is still being constructed.
            instance = this;

            // readKey returns "" when the value is missing, so the paths below then start at the
            // root folder.
            appDBPath = readKey("HKEY_LOCAL_MACHINE\\Software\\ThrottleLauncher\\AppDBPath").ToString();
                        
            EnsureDir(GetPngDir());
            EnsureDir(GetLnkDir());
            
            load(GetAppDir());
            UpdateCatalog();
        }

        private void EnsureDir(String path)
        {            
            DirectoryInfo di = new DirectoryInfo(path);
            if (!di.Exists)
            {   
                // Strips the leading and trailing backslash and creates each missing level in
                // turn: "\Storage\App\Pngs\" creates "\Storage", then "\Storage\App", then
                // "\Storage\App\Pngs".
                String[] temp = path.Substring(1,path.Length-2).Split('\\');
                String fullPath = "";
                foreach (String folder in temp)
                {
                    fullPath = fullPath+"\\"+folder;
                    di = new DirectoryInfo(fullPath);
                    if(!di.Exists)
                        di.Create();
                }

            }
        }

        public static object readKey(String key)
        {
            // Splits at the last backslash into key path and value name, so
            // "HKEY_LOCAL_MACHINE\Software\X\Path" reads value "Path" from the key before it.
            String name = key.Substring(0, key.LastIndexOf("\\"));
            String value = key.Substring(key.LastIndexOf("\\") +1);
            object os = Microsoft.Win32.Registry.GetValue(name, value, null);
            if (os != null) return os;
            else return "";
        }

        public String GetAppDir()
        {
            return appDBPath + APPDIR;
        }

        public String GetLnkDir()
        {
            return appDBPath + LNKDIR;
        }

        public String GetPngDir()
        {
            return appDBPath + PNGDIR;
        }

        public void UpdateChanges()
        {
            DateTime dtnew = getTime();
            if (!dtnew.Equals(dt))
            {
                dt = getTime();
                if (Changed != null) //Hay alguien escuchando...
                {
                    Changed();                    
                }
            }
        }

        public static AppDB GetInstance()
        {       
            if(instance == null)
            {
                instance = new AppDB();
            }
            return instance;            
        }

        public void save()
        {
            XmlDocument doc = new XmlDocument();
            XmlNode docNode = doc.CreateXmlDeclaration("1.0", "utf-8", null);
            doc.AppendChild(docNode);

            XmlElement rootNode = doc.CreateElement("root");
            doc.AppendChild(rootNode);

            foreach (App app in apps.Values)
            {
                rootNode.AppendChild(app.GetAppNode(doc));
            }
            doc.Save(GetAppDir());
            // The reload rebuilds apps and categories from the written file, so both match what
            // was saved before listeners are told.
            AppDB.GetInstance().load();
                        
            if (Changed != null) //Hay alguien escuchando...
            {
                Changed();
            }
        }

        public bool addApp(App app)
        {
            // Executable path is the key; a duplicate leaves the catalogue untouched and returns
            // false, which callers use to tell whether anything new was added.
            if (!apps.ContainsKey(app.GetExec()))
            {
                apps.Add(app.GetExec(), app);
                String[] cats = app.GetCategories();
                foreach (String cat in cats)
                {                    
                    if (cat != null && !cat.Equals("")) LoadingCategory(cat, true).addApp(app);
                }
                return true;
            }
            return false;
        }
               
        public void removeApp(App app)
        {
            if (apps.ContainsKey(app.GetExec()))
            {
                apps.Remove(app.GetExec());
                foreach (String catKey in categories.Keys)
                {
                    if (((Category)categories[catKey]).apps.Contains(app.GetName()))
                        ((Category)categories[catKey]).apps.Remove(app.GetName());
                }
            }
        }

        public void load()
        {
            load(GetAppDir());
        }

        public DateTime getTime()
        {
            return (new FileInfo(GetAppDir())).LastWriteTime;            
        }

        private void load(String path)
        {            
            try
            {
                dt = getTime();
                // Both tables are replaced, not cleared, so a reload rebuilds the catalogue from
                // the file rather than merging into it.
                apps = new Dictionary<String, App>();
                categories = new Hashtable();

                FileInfo fi = new FileInfo(path);
                if (!fi.Exists)
                {
                    // A missing file is first written from the empty table just created, so the
                    // Load below has a valid document to read.
                    save();
                }

                XmlDocument doc = new XmlDocument();
                doc.Load(path);
                foreach (XmlNode appNode in doc.GetElementsByTagName("app"))
                {
                    App app = new App(appNode);
                    // Entries ending in "icon.lnk" are skipped, and for a repeated executable the
                    // first entry read is kept.
                    if (!app.GetExec().EndsWith("icon.lnk") && !apps.ContainsKey(app.GetExec())) apps.Add(app.GetExec(), app);                    
                }

                foreach (App app in apps.Values)
                {
                    String[] cats = app.GetCategories();
                    foreach (String cat in cats)
                    {
                        if (cat != null && !cat.Equals("")) LoadingCategory(cat, true).addApp(app);
                    }
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine("" + e, "Exception");
                // The next save writes over a file that could not be read: its apps are kept beside it.
                if (File.Exists(path)) File.Copy(path, path + ".bak", true);
            }
        }

        /// <summary>
        /// A name not yet known becomes a new Category, stored only when add is true. For
        /// "Games/Cards" each part, "Games" and "Cards", is looked up, or built without storing,
        /// and given the new category as a subcategory; a name with no slash matches itself and
        /// skips that step.
        /// </summary>
        private Category LoadingCategory(String cat, bool add)
        {
            Category category;
            if (!categories.ContainsKey(cat))
            {
                category = new Category(cat);
                if (add) categories.Add(cat, category);
                String[] cats = cat.Split('/');
                foreach (String ncat in cats)
                {
                    if (!ncat.Equals(cat))
                    {
                        LoadingCategory(ncat, false).addSubCategory(category); 
                    }
                }
            }
            else
            {
                category = (Category)categories[cat];                
            }
            return category;
        }

        public String GetIconForExecutable(String execfile)
        {
            // The dictionary indexer throws KeyNotFoundException for an executable that is not
            // catalogued.
            App app = apps[execfile];
            return app.GetIcon();
        }

        private String GetExecFileName(String file)
        {
            return file;
        }

        public Category GetCategory(String cat)
        {
            return (Category)categories[cat];     
        }

        public void UpdateCatalog()
        {            
            List<App> todel = new List<App>();
            bool save = false;
            
            save |= ImportFromSM();
            
            // Apps to drop are collected first because removing from apps while its keys are being
            // enumerated would throw.
            foreach (String key in apps.Keys)
            {               

                if (apps[key].Imported)
                {                    
                    if (!(new FileInfo(key)).Exists)
                    {
                        save = true;
                        todel.Add(apps[key]);
                    }
                }
            }

            foreach (App app in todel)
            {
                removeApp(app);
            }

            if (save)
            {
                this.save();
                load();
            }
        }

        public bool ImportFromSM()
        {
            // The folder is passed with "#" to mark the root, so its own name is never part of a
            // category.
            String folderName = PlatformAPIs.getPath(11);
            DirectoryInfo baseDir = new DirectoryInfo(folderName);
            
            return createApps(baseDir, "#");
        }

        private bool createApps(DirectoryInfo di, String cat)
        {  
            // The root gives "", a child "Games" of the root gives "Games", and a child "Cards" of
            // that gives "Games/Cards"; shortcuts sitting directly in the root get an empty
            // category.
            String ncat = cat.Equals("#")?"":cat.Length>0?cat+"/"+di.Name:di.Name;
            bool changed=false;
            foreach (FileSystemInfo fi in di.GetFileSystemInfos("*.lnk"))
            {
                Componentes.AppDB.App app = App.CreateNewApp(fi, ncat);
                app.Used = true;
                app.Imported = true;
                // Only apps not already keyed by their executable count as a change, so a scan
                // with nothing new returns false and UpdateCatalog skips saving.
                changed |= AppDB.GetInstance().addApp(app);
            }
            foreach (DirectoryInfo dii in di.GetDirectories())
            {
                changed |= createApps(dii, ncat);
            }
            return changed;
        }
    }
}
