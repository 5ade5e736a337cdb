// Stand-in for Windows Phone's IsolatedStorageSettings: a dictionary kept in a file of the phone's
// isolated-storage folder, so it lasts from one start of the app to the next.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.IO.IsolatedStorage
{
    public class IsolatedStorageSettings
    {
        //手机给应用的独立存储文件夹
        internal static string Folder = "isostore";
        static IsolatedStorageSettings applicationSettings;
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        static string File { get { return Path.Combine(Folder, "__ApplicationSettings"); } }

        public static IsolatedStorageSettings ApplicationSettings
        {
            get
            {
                if (applicationSettings == null)
                {
                    applicationSettings = new IsolatedStorageSettings();
                    if (System.IO.File.Exists(File))
                        foreach (string line in System.IO.File.ReadAllLines(File))
                            applicationSettings.values[line.Split('\t')[0]] = line.Split('\t')[1];
                }
                return applicationSettings;
            }
        }

        public object this[string key]
        {
            get { return values[key]; }
            set { values[key] = value; }
        }

        public bool Contains(string key) { return values.ContainsKey(key); }

        public void Save()
        {
            Directory.CreateDirectory(Folder);
            System.IO.File.WriteAllLines(File, values.Select(v => v.Key + "\t" + Convert.ToString(v.Value, Globalization.CultureInfo.InvariantCulture)));
        }
    }
}
