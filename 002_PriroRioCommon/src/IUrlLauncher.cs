/*
 * Declares a StructureMap plugin contract that opens a URL and returns a bool result.
 */
using StructureMap;

namespace PriroRio.Common
{
    [PluginFamily("Default")]
    public interface IUrlLauncher
    {
        bool LaunchUrl(string url);
    }
}
