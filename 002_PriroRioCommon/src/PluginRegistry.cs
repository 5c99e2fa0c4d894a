using System;
using System.Collections.Generic;
using System.IO;
using StructureMap;

namespace PriroRio.Common
{
    /// <summary>
    /// The update plug-ins as the installer registers them: one key per plug-in under the Plugins
    /// key, with its Version and the Path of its file, which is named as its assembly.
    /// </summary>
    [Pluggable("Default")]
    public class PluginRegistry : IPluginRegistry
    {
        private readonly IRegistryUtils regUtils;

        public PluginRegistry(IRegistryUtils regUtils)
        {
            this.regUtils = regUtils;
        }

        public List<PluginInfo> GetPluginList()
        {
            List<PluginInfo> plugins = new List<PluginInfo>();
            foreach (string key in regUtils.GetSubKeyNames(true, RegistryUtils.USRegKeys.Plugins))
            {
                Version version = new Version(regUtils.GetRegistryKey(true, RegistryUtils.USRegKeys.Plugins, key, "Version", null));
                string path = regUtils.GetRegistryKey(true, RegistryUtils.USRegKeys.Plugins, key, "Path", null);
                plugins.Add(new PluginInfo(Path.GetFileNameWithoutExtension(path), version, path));
            }
            return plugins;
        }
    }
}
