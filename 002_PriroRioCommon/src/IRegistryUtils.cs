/*
 * Declares a StructureMap plugin contract for reading, writing, listing and deleting registry
 * values and subkeys. Every call takes an hklm flag, and most overloads also take a
 * RegistryUtils.USRegKeys selector for the key.
 */
using StructureMap;

namespace PriroRio.Common
{
    [PluginFamily("Default")]
    public interface IRegistryUtils
    {
        /// <summary>
        /// String reads come in three overloads: without a key selector, with one, and with one
        /// plus a named subkey.
        /// </summary>
        string GetRegistryKey(bool hklm, string value, string defaultValue);
        string GetRegistryKey(bool hklm, RegistryUtils.USRegKeys regKey, string value, string defaultValue);
        string GetRegistryKey(bool hklm, RegistryUtils.USRegKeys regKey, string subKey, string value, string defaultValue);
        /// <summary>
        /// Boolean reads follow the first two string overloads but take and return bool values.
        /// </summary>
        bool GetRegistryKeyAsBool(bool hklm, string value, bool defaultValue);
        bool GetRegistryKeyAsBool(bool hklm, RegistryUtils.USRegKeys regKey, string value, bool defaultValue);
        void SetRegistryKey(bool hklm, RegistryUtils.USRegKeys regKey, string valueName, object valueValue);
        void SetRegistryKey(bool hklm, string valueName, object valueValue);
        /// <summary>
        /// Writes a value under a named subkey of the selected key; the value is typed as object,
        /// so its stored form is up to the implementation.
        /// </summary>
        void SetRegistrySubKey(bool hklm, RegistryUtils.USRegKeys regKey, string subKey, string valueName, object valueValue);
        string[] GetSubKeyNames(bool hklm, RegistryUtils.USRegKeys regKey);
        void DeleteSubKey(bool hklm, RegistryUtils.USRegKeys regKeys, string subKey);
    }
}
