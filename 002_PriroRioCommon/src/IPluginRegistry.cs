/*
 * Declares a StructureMap plugin contract that returns the known plugins as a list of PluginInfo
 * entries.
 */
using System.Collections.Generic;
using StructureMap;

namespace PriroRio.Common
{
    [PluginFamily("Default")]
    public interface IPluginRegistry
    {
        List<PluginInfo> GetPluginList();
    }
}
