/*
 * Reads and writes update service settings in the Windows registry under HKLM or HKCU. Each
 * USRegKeys value maps to a key path through GetKeyPath. Every call opens its key for the length
 * of that one call. Reads open the key read-only and treat an absent key like an absent value.
 * Writes create the key when it is missing.
 */
using System;
using Microsoft.Win32;
using StructureMap;

namespace PriroRio.Common
{
    /// <summary>
    /// Reads and writes the update service's registry settings, for all users (HKLM) or for the
    /// current user (HKCU). Values read without a regKey come from the UpdateService key.
    /// </summary>
    [Pluggable("Default")]
    public class RegistryUtils : IRegistryUtils
    {
        /// <summary>
        /// The registry keys the update service uses.
        /// </summary>
        public enum USRegKeys
        {
            UpdateService,
            MetaSuiteKey,
            SchedulerTasks,
            RunKey,
            Plugins
        }

        /// <summary>
        /// UpdateService and any value not listed fall through to the default path.
        /// </summary>
        private static string GetKeyPath(USRegKeys regKey)
        {
            switch (regKey)
            {
                case USRegKeys.MetaSuiteKey:
                    return @"SOFTWARE\TELRAVIK\MetaSuite";
                case USRegKeys.SchedulerTasks:
                    return @"SOFTWARE\TELRAVIK\Scheduler\Tasks";
                case USRegKeys.RunKey:
                    return @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
                case USRegKeys.Plugins:
                    return @"SOFTWARE\TELRAVIK\Update Service\Plugins";
                default:
                    return @"SOFTWARE\TELRAVIK\Update Service";
            }
        }

        private static RegistryKey OpenKey(bool hklm, string path, bool writable)
        {
            RegistryKey root = hklm ? Registry.LocalMachine : Registry.CurrentUser;
            // CreateSubKey opens the key for writing and creates it when absent. OpenSubKey opens
            // it read-only and returns null when the key is absent.
            return writable ? root.CreateSubKey(path) : root.OpenSubKey(path);
        }

        private static object GetValue(bool hklm, string path, string value)
        {
            using (RegistryKey key = OpenKey(hklm, path, false))
            {
                // A missing key gives null, the same as a missing value, so callers apply their
                // default or throw in both cases.
                return key == null ? null : key.GetValue(value);
            }
        }

        public string GetRegistryKey(bool hklm, string value, string defaultValue)
        {
            return GetRegistryKey(hklm, USRegKeys.UpdateService, value, defaultValue);
        }

        public string GetRegistryKey(bool hklm, USRegKeys regKey, string value, string defaultValue)
        {
            return GetString(hklm, GetKeyPath(regKey), value, defaultValue);
        }

        public string GetRegistryKey(bool hklm, USRegKeys regKey, string subKey, string value, string defaultValue)
        {
            // The sub key is appended with a backslash, so Plugins with sub key X reads
            // SOFTWARE\TELRAVIK\Update Service\Plugins\X.
            return GetString(hklm, GetKeyPath(regKey) + @"\" + subKey, value, defaultValue);
        }

        /// <summary>
        /// A null default means the value must exist: an absent value then throws.
        /// </summary>
        private static string GetString(bool hklm, string path, string value, string defaultValue)
        {
            object data = GetValue(hklm, path, value);
            if (data != null)
                return data.ToString();
            if (defaultValue == null)
                throw new ArgumentException(String.Format("Registry value {0} not found in {1}", value, path));
            return defaultValue;
        }

        public bool GetRegistryKeyAsBool(bool hklm, string value, bool defaultValue)
        {
            return GetRegistryKeyAsBool(hklm, USRegKeys.UpdateService, value, defaultValue);
        }

        public bool GetRegistryKeyAsBool(bool hklm, USRegKeys regKey, string value, bool defaultValue)
        {
            object data = GetValue(hklm, GetKeyPath(regKey), value);
            // Convert.ToBoolean accepts a stored "True"/"False" string or a numeric DWORD, where
            // any nonzero value gives true. Other strings, such as "1", throw FormatException.
            return data == null ? defaultValue : Convert.ToBoolean(data);
        }

        public void SetRegistryKey(bool hklm, USRegKeys regKey, string valueName, object valueValue)
        {
            using (RegistryKey key = OpenKey(hklm, GetKeyPath(regKey), true))
            {
                // The key was opened through CreateSubKey, so the key exists here and the value is
                // created or overwritten.
                key.SetValue(valueName, valueValue);
            }
        }

        public void SetRegistryKey(bool hklm, string valueName, object valueValue)
        {
            SetRegistryKey(hklm, USRegKeys.UpdateService, valueName, valueValue);
        }

        public void SetRegistrySubKey(bool hklm, USRegKeys regKey, string subKey, string valueName, object valueValue)
        {
            using (RegistryKey key = OpenKey(hklm, GetKeyPath(regKey) + @"\" + subKey, true))
            {
                key.SetValue(valueName, valueValue);
            }
        }

        public string[] GetSubKeyNames(bool hklm, USRegKeys regKey)
        {
            using (RegistryKey key = OpenKey(hklm, GetKeyPath(regKey), false))
            {
                // An absent key gives an empty array, so callers such as PluginRegistry simply
                // loop zero times.
                return key == null ? new string[0] : key.GetSubKeyNames();
            }
        }

        public void DeleteSubKey(bool hklm, USRegKeys regKeys, string subKey)
        {
            using (RegistryKey key = OpenKey(hklm, GetKeyPath(regKeys), true))
            {
                // DeleteSubKeyTree removes the sub key together with all of its descendants, and
                // it throws when the sub key does not exist.
                key.DeleteSubKeyTree(subKey);
            }
        }
    }
}
