/*
 * Each operation loads the INI file from disk, reads or changes one section or item, and saves the
 * file when something changed. Load creates an empty file, including its folder, the first time.
 * The typed getters share Get, which turns a missing section, a missing item or a failed
 * conversion into either an exception or the caller's default. Writes hold a per-instance lock
 * around the load, change and save steps, while reads take no lock.
 */
using System;
using System.IO;
using Nini.Config;
using StructureMap;

namespace PriroRio.Common
{
    /// <summary>
    /// The update service's settings and records, kept in the INI file at UpdateConstants.ConfigFile.
    /// Every call reads the file afresh and every change saves it, so all instances and processes
    /// share one state.
    /// </summary>
    [Pluggable("Default")]
    public class UpdateConfig : IUpdateConfig
    {
        public static readonly string UpdateOptionsSection = "UpdateOptions";
        public static readonly string DisplayedUpdatesSection = "DisplayedUpdates";
        public static readonly string ToastedUpdatesSection = "ToastedUpdates";
        public static readonly string ActionsHistorySection = "ActionsHistory";
        public static readonly string DownloadCacheSection = "DownloadCache";
        public static readonly string UnzippedCacheSection = "UnzippedCache";

        /// <summary>
        /// Serializes the load-modify-save steps of the writing methods called on this instance.
        /// </summary>
        private readonly object m_lock = new object();

        private static IniConfigSource Load()
        {
            string file = UpdateConstants.ConfigFile;
            if (File.Exists(file))
                return new IniConfigSource(file);

            // An absent file is created empty at once, so later calls to Save() without a path
            // have a file to write to.
            IniConfigSource source = new IniConfigSource();
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file)));
            source.Save(file);
            return source;
        }

        public void SetObject(string section, string item, object value)
        {
            lock (m_lock)
            {
                IniConfigSource source = Load();
                // A missing section is added, so the first SetObject into a new section also
                // creates that section.
                IConfig config = source.Configs[section] ?? source.AddConfig(section);
                config.Set(item, value);
                source.Save();
            }
        }

        public void RemoveObject(string section, string item)
        {
            lock (m_lock)
            {
                IniConfigSource source = Load();
                IConfig config = source.Configs[section];
                // The file is saved only when an item was actually removed; removing an absent
                // item changes nothing on disk.
                if (config != null && config.Contains(item))
                {
                    config.Remove(item);
                    source.Save();
                }
            }
        }

        public void RemoveSection(string section)
        {
            lock (m_lock)
            {
                IniConfigSource source = Load();
                IConfig config = source.Configs[section];
                if (config != null)
                {
                    source.Configs.Remove(config);
                    source.Save();
                }
            }
        }

        public bool ContainsKey(string section, string key)
        {
            IConfig config = Load().Configs[section];
            return config != null && config.Contains(key);
        }

        /// <summary>
        /// Reads an item. A missing item, or one that cannot be converted, throws when
        /// throwExceptions is set, and gives the default otherwise.
        /// </summary>
        private static T Get<T>(string section, string item, T defaultValue, bool throwExceptions, Func<string, T> convert)
        {
            try
            {
                IConfig config = Load().Configs[section];
                // A missing item throws into the catch below, so it follows the same path as a
                // failed conversion.
                if (config == null || !config.Contains(item))
                    throw new ArgumentException(String.Format("{0} not found in section {1}", item, section));
                return convert(config.Get(item));
            }
            catch
            {
                // With throwExceptions false, every failure inside the try, including a failed
                // load, yields defaultValue.
                if (throwExceptions)
                    throw;
                return defaultValue;
            }
        }

        public string GetString(string section, string item, string defaultValue, bool throwExceptions)
        {
            return Get(section, item, defaultValue, throwExceptions, s => s);
        }

        public bool GetBool(string section, string item, bool defaultValue, bool throwExceptions)
        {
            return Get(section, item, defaultValue, throwExceptions, Convert.ToBoolean);
        }

        /// <summary>
        /// Dates are stored as DateTime ticks.
        /// </summary>
        public DateTime GetDateTime(string section, string item, DateTime defaultValue, bool throwExceptions)
        {
            // A stored value of 0 reads back as DateTime.MinValue. A non-numeric value, or one
            // outside the DateTime range, fails, and the caller gets the default or the exception.
            return Get(section, item, defaultValue, throwExceptions, s => new DateTime(Convert.ToInt64(s)));
        }

        public int GetInt(string section, string item, int defaultValue, bool throwExceptions)
        {
            return Get(section, item, defaultValue, throwExceptions, Convert.ToInt32);
        }

        public string[] GetKeys(string section, bool throwExceptions)
        {
            IConfig config = Load().Configs[section];
            if (config != null)
                return config.GetKeys();
            // A missing section is the only case in which GetKeys throws; an existing but empty
            // section returns an empty array.
            if (throwExceptions)
                throw new ArgumentException(String.Format("Section {0} not found", section));
            return new string[0];
        }
    }
}
