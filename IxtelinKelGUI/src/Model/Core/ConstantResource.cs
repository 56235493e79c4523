using System;
using System.Collections.Concurrent;
using System.IO;

namespace Ixtelin.Kel.Model.Core
{
    public static class ConstantResource
    {
        /// <summary>
        /// The core config files that ship with the program.
        /// </summary>
        public static string ConfigDirectory { get; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config");

        /// <summary>
        /// Where the program keeps its own and its users' settings.
        /// </summary>
        public static string DataDirectory { get; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Ixtelin", "Kel");

        public static string AppConfigFilePath { get; } = Path.Combine(DataDirectory, "AppConfig.json");

        /// <summary>
        /// The account whose UserConfig and profile are read and saved.
        /// </summary>
        public static string CurrentUserAccount { get; set; }
    }

    /// <summary>
    /// Objects the program shares by name; a name never set reads as null.
    /// </summary>
    public class DataRepository
    {
        private readonly ConcurrentDictionary<string, object> _items = new ConcurrentDictionary<string, object>();

        public static DataRepository Default { get; } = new DataRepository();

        public object this[string key]
        {
            get { return _items.TryGetValue(key, out var value) ? value : null; }
            set { _items[key] = value; }
        }
    }
}
