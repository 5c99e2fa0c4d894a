/*
 * Declares a StructureMap plugin contract that answers whether the update service is allowed.
 */
using StructureMap;

namespace PriroRio.Common
{
    [PluginFamily("Default")]
    public interface INiLmClient
    {
        bool IsUpdateServiceAllowed();
    }
}
