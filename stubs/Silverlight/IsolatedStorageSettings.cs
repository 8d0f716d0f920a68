// Stand-in for Silverlight 5's IsolatedStorageSettings: the application's settings dictionary, which
// Save() writes into the application's isolated store (.NET's own IsolatedStorageFile) and which each
// start of an application reads back.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Xml.Linq;

namespace System.IO.IsolatedStorage
{
    public sealed class IsolatedStorageSettings : Dictionary<string, object>
    {
        private const string FileName = "__ApplicationSettings.xml";
        private static IsolatedStorageSettings settings;
        private static Application owner;

        /// <summary>
        /// The settings of the running application, read from its store when it first asks.
        /// </summary>
        public static IsolatedStorageSettings ApplicationSettings
        {
            get
            {
                if (settings == null || owner != Application.Current)
                {
                    settings = Read();
                    owner = Application.Current;
                }
                return settings;
            }
        }

        public bool Contains(string key)
        {
            return ContainsKey(key);
        }

        public bool TryGetValue<T>(string key, out T value)
        {
            object stored;
            if (base.TryGetValue(key, out stored) && stored is T)
            {
                value = (T)stored;
                return true;
            }
            value = default(T);
            return false;
        }

        public void Save()
        {
            var store = IsolatedStorageFile.GetUserStoreForApplication();
            using (var stream = store.CreateFile(FileName))
            {
                // Each value is kept as invariant text plus its type's full name, and Read turns
                // it back with Convert.ChangeType, so only simple convertible types survive.
                // Silverlight stores other serializable types too.
                new XElement("Settings", this.Select(setting => new XElement("Setting",
                    new XAttribute("Key", setting.Key),
                    new XAttribute("Type", setting.Value.GetType().FullName),
                    Convert.ToString(setting.Value, CultureInfo.InvariantCulture)))).Save(stream);
            }
        }

        private static IsolatedStorageSettings Read()
        {
            var result = new IsolatedStorageSettings();
            var store = IsolatedStorageFile.GetUserStoreForApplication();
            if (store.FileExists(FileName))
            {
                using (var stream = store.OpenFile(FileName, FileMode.Open, FileAccess.Read))
                {
                    foreach (var setting in XElement.Load(stream).Elements())
                        result[(string)setting.Attribute("Key")] = Convert.ChangeType(setting.Value, Type.GetType((string)setting.Attribute("Type")), CultureInfo.InvariantCulture);
                }
            }
            return result;
        }
    }
}
