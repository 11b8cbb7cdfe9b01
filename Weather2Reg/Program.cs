/*
 * Downloads a weather feed over HTTP from one of two sources, picks values out of the XML and
 * writes them as strings into a registry key under HKEY_LOCAL_MACHINE\Software. Main clears the
 * cursor and picks the source from the fifth argument. Each source method pairs XML lookup keys
 * with registry value names, then fills current conditions, location info and one subkey per
 * forecast day. Conditions resolves each lookup key against an XML node, and the temperature and
 * icon helpers rewrite values before they are stored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Xml;

namespace Weather2Reg {
    class Program {
        /* Register setCursor with coredll for call */

        [System.Runtime.InteropServices.DllImport("coredll.dll", EntryPoint = "SetCursor")]
        public static extern IntPtr SetCursor(IntPtr hCursor);

        /// <summary>
        /// Splits a full registry path at its last backslash, so
        /// "HKEY_LOCAL_MACHINE\Software\X\Name" writes value "Name" under key
        /// "HKEY_LOCAL_MACHINE\Software\X"; a key with no backslash makes LastIndexOf return -1 and
        /// Substring throw.
        /// </summary>
        public static void setKey(String key, Object value) {
            String keyPath = key.Substring(0, key.LastIndexOf("\\"));
            String keyName = key.Substring(key.LastIndexOf("\\") + 1);
            Microsoft.Win32.Registry.SetValue(keyPath, keyName, value);
        }

        /// <summary>
        /// Converts a Fahrenheit string to a rounded Celsius string, returning "N/A" when the text
        /// does not parse as a float, including empty text.
        /// </summary>
        private static string FtoC(string degrees) {
            var res = "N/A";
            
            try {
            float degreesFloat = float.Parse(degrees);
            // Example: "50" gives 5.0/9*(50-32) = 10, so the result is "10"; Math.Round returns a
            // double, and concatenating it with "" turns it into text.
            res = ""+Math.Round((5.0/9*(degreesFloat-32d)));
            } catch(Exception ex) {

            }
            return res;
        }

        /// <summary>
        /// Converts a Celsius string to a rounded Fahrenheit string, for example "20" gives
        /// 1.8*20+32 = 68, so "68"; unparsable input leaves "N/A".
        /// </summary>
        private static string CtoF(string degrees) {
            var res = "N/A";
            
            try {
                float degreesFloat = float.Parse(degrees);
                res = ""+Math.Round((1.8*degreesFloat+32));
            } catch(Exception ex) {

            }
            return res;
        }

        /// <summary>
        /// Wraps one XML element so registry code can fetch child text or child attributes by a
        /// short lookup key.
        /// </summary>
        class Conditions {

            private string temp;

            /// <summary>
            /// Element the lookup keys are resolved against; set once by the constructor.
            /// </summary>
            private XmlNode xn;

            /// <summary>
            /// A key "name" returns the inner text of child element "name"; a key "name$attr"
            /// returns attribute "attr" of that child. Only the first two parts after splitting on
            /// '$' are used.
            /// </summary>
            public string GetValue(string key) {

                try {
                    // Example: "temp$c" splits into ["temp", "c"], selecting attribute c of the
                    // temp child.
                    string[] keyValue = key.Split('$');

                    if(keyValue.Length == 1) {
                        return xn.SelectSingleNode(keyValue[0]).InnerText;
                    } else {
                        return xn.SelectSingleNode(keyValue[0]).Attributes[keyValue[1]].InnerText;    
                    }
                } catch(Exception ex) {
                    // A missing child or attribute throws, so every lookup failure yields an empty
                    // string, never null.
                    return "";
                }
            }
            
            /// <summary>
            /// Defaults the temperature unit to "c".
            /// </summary>
            public Conditions(XmlNode xn): this(xn,"c") {
                
            }

            public Conditions(XmlNode xn, string temp) {
                this.xn = xn;
                this.temp = temp;
            }
        }

        private static void Main(string[] args) {
            //clean the cursor;
            SetCursor(IntPtr.Zero);
            // The AccuWeather branch runs only when there are at least five arguments and the
            // fifth is exactly "AccuWeather"; every other case uses the Google feed.
            if(!(args.Length<5 || !args[4].Equals("AccuWeather"))) {
                GetAccuWeather(args);
            } else {
                GetGoogleWeather(args);
            }
        }

        /// <summary>
        /// Arguments in order: location code, language, temperature unit ("c" or "f"), date-time
        /// format; each missing one keeps the default above it.
        /// </summary>
        private static void GetAccuWeather(string[] args) {
            string initCity = "NAM|US|CA|IRVINE";
            string lang = "es";
            string temp_unit = "c";
            string dateTimeFormat = "dd/MM/yyyy HH:mm:ss";

            if (args.Length > 0) initCity = args[0];
            if (args.Length >1) lang = args[1];
            if (args.Length >2) temp_unit = args[2];
            if (args.Length >3) dateTimeFormat = args[3];
            // Each dictionary maps a lookup key for Conditions.GetValue to the registry value name
            // it is stored under.
            Dictionary<string, string> dailyWeather = new Dictionary<string, string>();
            Dictionary<string, string> currentWeather = new Dictionary<string, string>();
            Dictionary<string, string> localInfo = new Dictionary<string, string>();

            localInfo["postal_code"] = "curCity";
            localInfo["current_date_time"] = "curDateTime";
            localInfo["unit_system"] = "curUnits";

            currentWeather["condition"] = "curCondition";
            // The requested unit selects which attribute of the temp element is read, e.g.
            // "temp$f" when the unit argument is "f".
            currentWeather["temp$" + temp_unit] = "curTemp";
            currentWeather["condition$icon"] = "curIcon";

            dailyWeather["condition"] = "Condition";
            dailyWeather["high$" + temp_unit] = "High";
            dailyWeather["low$" + temp_unit] = "Low";
            dailyWeather["name"] = "Day";
            dailyWeather["condition$icon"] = "Icon";

            XmlDocument doc = new XmlDocument();
            // With no resolver, loading does not fetch external resources named in the document.
            doc.XmlResolver = null;
            try {
                String url = "http://htc.accuweather.com/widget/htc/forecast-data_v3.asp?ac=YOUR_ACCESS_CODE&locCode="+Uri.EscapeDataString(initCity);
                WebRequest request = WebRequest.Create(url);
                string xml;
                using (WebResponse response = request.GetResponse())
                using (StreamReader sr = new StreamReader(response.GetResponseStream())) {
                    xml = sr.ReadToEnd();
                }
                // Rewrites every occurrence of "latin1" as "UTF-8", including an encoding name in
                // the XML declaration, before the string is parsed.
                xml = xml.Replace("latin1", "UTF-8");
                doc.LoadXml(xml);

                // Both sources write into the same "GoogleWeather" subkey; if the middle key is
                // absent, OpenSubKey returns null and the outer catch reports it.
                Microsoft.Win32.RegistryKey clientKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(
                        "Software", true).OpenSubKey("ThrottleLauncher", true).CreateSubKey("GoogleWeather");

                string unit_system = "";
                XmlNode node;
                Conditions conditions;
                // Each section has its own try, so a failed section leaves the next ones to run
                // and keeps whatever values were already written.
                try {
                    node = doc.DocumentElement.GetElementsByTagName("current")[0];    
                    conditions = new Conditions(node);

                    foreach(String key in currentWeather.Keys) {
                        clientKey.SetValue(currentWeather[key], conditions.GetValue(key));                        
                    }
                } catch(Exception e) { }
                
                try {
                    node = doc.DocumentElement.GetElementsByTagName("day")[0];    
                    conditions = new Conditions(node);

                    foreach(String key in localInfo.Keys) {
                        // The date and time come from the device clock in the requested format,
                        // not from the feed.
                        if(key == "current_date_time") {
                            clientKey.SetValue(localInfo[key], DateTime.Now.ToString(dateTimeFormat));
                        } else {
                            clientKey.SetValue(localInfo[key], conditions.GetValue(key));                        
                        }
                    }
                    // Only the first day element supplies the unit system, which later guides
                    // temperature conversion.
                    unit_system = conditions.GetValue("unit_system");
                } catch(Exception e) { }
                
                try {
                    XmlNodeList childList = doc.DocumentElement.GetElementsByTagName("day");
                    // The first day element is skipped and the count still rises, so elements d1,
                    // d2, d3 write subkeys forecast2 and forecast3.
                    int day = 1;
                    foreach(XmlNode xn in childList) {
                        if(day == 1) {
                            day++;
                            continue;
                        }
                        conditions = new Conditions(xn);
                        Microsoft.Win32.RegistryKey dayKey = clientKey.CreateSubKey("forecast" + day);
                        foreach(String key in dailyWeather.Keys) {
                            string val = conditions.GetValue(key);

                            if(key == "high" || key == "low") {
                                if(unit_system == "SI" && temp_unit == "f") {
                                    val = CtoF(val);
                                } else if(unit_system != "SI" && temp_unit == "c") {
                                    val = FtoC(val);
                                }
                            }
                            dayKey.SetValue(dailyWeather[key],val);
                        }                    
                        dayKey.Close();
                        day++;
                    }                
                } catch(Exception e) { }
                clientKey.Close();

            } catch(Exception e) {
                // A failed download, parse or registry open is shown to the user as the exception
                // text.
                System.Windows.Forms.MessageBox.Show("" + e);
            }
        }

        /// <summary>
        /// Icon-name lookup shared with mapCondition; filled by GetGoogleWeather, where repeated
        /// indexer assignment overwrites rather than failing on duplicates.
        /// </summary>
        private static Dictionary<String,String> mapping  = new Dictionary<string,string>();

        /// <summary>
        /// Same argument order and registry layout as the AccuWeather branch, but a city name is
        /// sent and the language is passed as the hl query parameter.
        /// </summary>
        private static void GetGoogleWeather(string[] args) {
            string initCity = "Madrid,Spain";
            string lang = "es";
            string temp_unit = "c";
            string dateTimeFormat = "dd/MM/yyyy HH:mm:ss";

            if (args.Length > 0) initCity = args[0];
            if (args.Length >1) lang = args[1];
            if (args.Length >2) temp_unit = args[2];
            if (args.Length >3) dateTimeFormat = args[3];
            Dictionary<string, string> dailyWeather = new Dictionary<string, string>();
            Dictionary<string, string> currentWeather = new Dictionary<string, string>();
            Dictionary<string, string> localInfo = new Dictionary<string, string>();

            // Values in this feed sit in each element's data attribute, hence the "$data" suffix
            // on every key.
            localInfo["postal_code$data"] = "curCity";
            localInfo["current_date_time$data"] = "curDateTime";
            localInfo["unit_system$data"] = "curUnits";

            currentWeather["condition$data"] = "curCondition";
            // The unit picks the element name itself, e.g. "temp_c$data".
            currentWeather["temp_" + temp_unit + "$data"] = "curTemp";
            currentWeather["humidity$data"] = "curHumidity";
            currentWeather["icon$data"] = "curIcon";
            currentWeather["wind_condition$data"] = "curWind";

            dailyWeather["condition$data"] = "Condition";
            dailyWeather["high$data"] = "High";
            dailyWeather["low$data"] = "Low";
            dailyWeather["day_of_week$data"] = "Day";
            dailyWeather["icon$data"] = "Icon";

            mapping["sunny"] = "1";
            mapping["mostly_sunny"] = "2";
            mapping["partly_cloudy"] = "4";
            mapping["mostly_cloudy"] = "6";
            mapping["cloudy"] = "7";
            mapping["rain"] = "12";
            mapping["mist"] = "11";
            mapping["sleet"] = "29";
            mapping["snow"] = "22";
            mapping["chance_of_snow"] = "21";
            mapping["fog"] = "32";
            mapping["smoke"] = "32";
            mapping["storm"] = "18";
            mapping["thunderstorm"] = "15";
            mapping["showers"] = "12";
            mapping["dust"] = "11";
            mapping["chance_of_storm"] = "13";
            mapping["chance_of_rain"] = "14";
            mapping["haze"] = "32";
            mapping["icy"] = "31";
            mapping["flurries"] = "19";
            mapping["chance_of_tstorm"] = "16";
            mapping["chance_of_sleet"] = "26";

            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            try {
                String url = "http://www.google.com/ig/api?weather="+Uri.EscapeDataString(initCity)+"&hl="+lang;
                WebRequest request = WebRequest.Create(url);
                string xml;
                using (WebResponse response = request.GetResponse())
                using (StreamReader sr = new StreamReader(response.GetResponseStream())) {
                    xml = sr.ReadToEnd();
                }
                doc.LoadXml(xml);

                Microsoft.Win32.RegistryKey clientKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(
                        "Software", true).OpenSubKey("ThrottleLauncher", true).CreateSubKey("GoogleWeather");

                string unit_system = "";
                XmlNode node;
                Conditions conditions;
                try {
                    // Icons are reduced through mapCondition before storage, while other current
                    // values are stored as read.
                    node = doc.DocumentElement.GetElementsByTagName("current_conditions")[0];    
                    conditions = new Conditions(node);

                    foreach(String key in currentWeather.Keys) {
                        string val = conditions.GetValue(key);
                        if(key == "icon$data") val = mapCondition(val);
                        clientKey.SetValue(currentWeather[key], val);                        
                    }
                } catch(Exception e) { }
                
                try {
                    node = doc.DocumentElement.GetElementsByTagName("forecast_information")[0];    
                    conditions = new Conditions(node);

                    foreach(String key in localInfo.Keys) {
                        if(key == "current_date_time$data") {
                            clientKey.SetValue(localInfo[key], DateTime.Now.ToString(dateTimeFormat));
                        } else {
                            clientKey.SetValue(localInfo[key], conditions.GetValue(key));                        
                        }
                    }
                    // The unit system read here decides below whether high and low values need
                    // conversion to the requested unit.
                    unit_system = conditions.GetValue("unit_system$data");
                } catch(Exception e) {
                    System.Windows.Forms.MessageBox.Show("" + e);
                }

                try {
                    XmlNodeList childList = doc.DocumentElement.GetElementsByTagName("forecast_conditions");
                    int day = 1;
                    foreach(XmlNode xn in childList) {
                        conditions = new Conditions(xn);
                        // Every forecast_conditions element is stored, the first as forecast1.
                        Microsoft.Win32.RegistryKey dayKey = clientKey.CreateSubKey("forecast" + day);
                        foreach(String key in dailyWeather.Keys) {
                            string val = conditions.GetValue(key);

                            // An "SI" feed is taken as Celsius and converted only when "f" is
                            // requested; any other feed is taken as Fahrenheit and converted only
                            // when "c" is requested.
                            if(key == "high$data" || key == "low$data") {
                                if(unit_system == "SI" && temp_unit == "f") {
                                    val = CtoF(val);
                                } else if(unit_system != "SI" && temp_unit == "c") {
                                    val = FtoC(val);
                                }
                            } else if(key == "icon$data") {
                                val = mapCondition(val);
                            }
                            dayKey.SetValue(dailyWeather[key],val);
                        }                    
                        dayKey.Close();
                        day++;
                    }                
                } catch(Exception e) {
                    System.Windows.Forms.MessageBox.Show("" + e);
                }
                clientKey.Close();

            } catch(Exception e) {}
        }

        /// <summary>
        /// Turns an icon path into the code listed in mapping; on any failure the input is returned
        /// unchanged.
        /// </summary>
        private static string mapCondition(string var) {
            try {
                string path = var;
                int lastSlash = path.LastIndexOf("/") + 1;
                // Keeps the text after the last slash minus its last four characters, so
                // "/ig/images/weather/sunny.gif" becomes "sunny" and maps to "1"; text under four
                // characters or an unknown name throws and falls to the catch.
                path = path.Substring(lastSlash, path.Length-lastSlash -4);
                return mapping[path];
            } catch(Exception e) {
                return var;
            }
        }
    }
}
