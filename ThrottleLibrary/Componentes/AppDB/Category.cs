using System;
using System.Collections;

namespace ThrottleLibrary.Componentes.AppDB
{
    /// <summary>
    /// A named group of apps. Sub-categories share the apps table under their own name, so readers
    /// keep only the App entries.
    /// </summary>
    public class Category
    {
        private String name;
        public Hashtable apps = new Hashtable();

        public Category(String name)
        {
            this.name = name;
        }

        public String GetName()
        {
            return name;
        }

        public void addApp(App app)
        {
            apps[app.GetName()] = app;
        }

        public void addSubCategory(Category category)
        {
            apps[category.GetName()] = category;
        }
    }
}
