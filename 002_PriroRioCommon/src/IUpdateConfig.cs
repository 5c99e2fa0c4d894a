/*
 * Declares a singleton configuration store in which values are addressed by section and item. Its
 * typed getters each take a default value and a throwExceptions flag.
 */
using System;

using PriroRio.Common;
using StructureMap;


namespace PriroRio.Common
{
    [PluginFamily("Default", IsSingleton=true)]
    public interface IUpdateConfig
    {
        /// <summary>
        /// Values are written as object and read back through the typed getters.
        /// </summary>
        void SetObject(string section, string item, object value);

        void RemoveObject(string section, string item);

        string GetString(string section, string item, string defaultValue, bool throwExceptions);

        bool GetBool(string section, string item, bool defaultValue, bool throwExceptions);

        DateTime GetDateTime(string section, string item, DateTime defaultValue, bool throwExceptions);

        int GetInt(string section, string item, int defaultValue, bool throwExceptions);

        string[] GetKeys(string section, bool throwExceptions);

        /// <summary>
        /// ContainsKey and RemoveSection take no throwExceptions flag, unlike the getters.
        /// </summary>
        bool ContainsKey(string section, string key);
        
        void RemoveSection(string section);
    }            
}
