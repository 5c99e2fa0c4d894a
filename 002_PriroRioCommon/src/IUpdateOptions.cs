/*
 * Declares the scheduled update-check settings: the flag that turns scheduling on, the day, the
 * hour, which updates to select, and whether to toast warnings.
 */
using PriroRio.Common;
using StructureMap;


namespace PriroRio.Common
{
    public enum OptionsScheduleDays
    {
        Sunday = 0,
        Monday = 1,
        Tuesday = 2,
        Wednesday = 3,
        Thursday = 4,
        Friday = 5,
        Saturday = 6,
        /// <summary>
        /// EveryDay is 7, just past Saturday, outside the 0 to 6 range used for single days.
        /// </summary>
        EveryDay = 7
    }

    public enum OptionsUpdateSelection
    {
        All = 0,
        Critical = 1
    }

    [PluginFamily("Default")]
    public interface IUpdateOptions
    {
        bool ScheduledChecking { set; get; }
        OptionsScheduleDays ScheduleDay { set; get; }
        /// <summary>
        /// The hour is a plain int, and this contract sets no range on it.
        /// </summary>
        int ScheduleHour { set; get; }
        OptionsUpdateSelection UpdateSelection { get; set; }
        
        bool ToastWarningUpdates { set; get; }
    }
}
