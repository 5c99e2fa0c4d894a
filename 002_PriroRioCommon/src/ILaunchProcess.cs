/*
 * Contract for starting an executable with arguments, optionally waiting for it and optionally
 * elevated, returning an int.
 */
using StructureMap;

namespace PriroRio.Common
{
    [PluginFamily("Default")]
    public interface ILaunchProcess
    {
        int Launch(string exe, string arguments, bool waitForFinish);
        int Launch(string exe, string arguments, bool waitForFinish, bool elevate);
    }
}
