/*
 * Declares a StructureMap plugin contract that starts the self-updater, with a flag for a silent
 * launch.
 */
using StructureMap;

namespace PriroRio.Common
{
    [PluginFamily("Default")]
    public interface ISelfUpdaterLauncher
    {
        void LaunchSelfUpdater(bool silentLaunch);
    }
}
