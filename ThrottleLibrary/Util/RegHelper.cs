using System;
using ThrottleLibrary.Componentes.AppDB;

namespace ThrottleLibrary.Util
{
    /// <summary>
    /// Registry access by full path: the text after the last backslash is the value name.
    /// </summary>
    public class RegHelper
    {
        /// <summary>
        /// A missing value gives "".
        /// </summary>
        public static object readKey(String key)
        {
            return AppDB.readKey(key);
        }

        public static void setKey(String key, object value)
        {
            Microsoft.Win32.Registry.SetValue(key.Substring(0, key.LastIndexOf("\\")), key.Substring(key.LastIndexOf("\\") + 1), value);
        }
    }
}
