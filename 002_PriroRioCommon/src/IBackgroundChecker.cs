using StructureMap;

namespace PriroRio.Common
{
    /// <summary>
    /// Interface that wraps the background update checking functions
    /// </summary>
    [PluginFamily("Default")]
    public interface IBackgroundChecker
    {
        void ScheduleBackgroundChecking(bool enableChecking, OptionsScheduleDays scheduledFrequency, int hour);

    }
}
