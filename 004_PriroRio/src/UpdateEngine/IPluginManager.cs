/*
 * Contract for loading update plugins, adding them one at a time and exposing or clearing the
 * loaded list; StructureMap serves one shared instance.
 */
namespace PriroRio.UpdateEngine
{
    using System.Collections.Generic;
    using StructureMap;
    using PriroRio.Common;

    [PluginFamilyAttribute("Default", IsSingleton = true)]
    public interface IPluginManager
    {
        bool LoadPlugins();

        void AddPlugin(IUpdatePlugin plugin);

        List<IUpdatePlugin> Plugins
        {
            get;
        }

        void ResetPlugins();
    }
}
