using System;
using StructureMap;

namespace PriroRio.Common
{
    /// <summary>
    /// Schedules the silent check for updates: a task that runs the update service with
    /// -checkForUpdates on the chosen day (or every day) at the chosen hour.
    /// </summary>
    [Pluggable("Default")]
    public class BackgroundChecker : IBackgroundChecker
    {
        private readonly ITaskScheduler scheduler;

        public BackgroundChecker(ITaskScheduler scheduler)
        {
            this.scheduler = scheduler;
        }

        public void ScheduleBackgroundChecking(bool enableChecking, OptionsScheduleDays scheduledFrequency, int hour)
        {
            string task = UpdateConstants.UpdateServiceCheckingTaskName;
            if (!enableChecking)
            {
                scheduler.DeleteScheduledTask(task);
                return;
            }

            string command = String.Format("\"{0}\" -checkForUpdates", UpdateConstants.UpdateServiceExe);
            scheduler.ScheduleTask(task, command, command, NextCheck(scheduledFrequency, hour, DateTime.Now),
                scheduledFrequency == OptionsScheduleDays.EveryDay ? ScheduledExecutionFrequency.DailyTask : ScheduledExecutionFrequency.WeeklyTask);
        }

        /// <summary>
        /// The first time after now that falls on the day (or any day) at the hour.
        /// </summary>
        public static DateTime NextCheck(OptionsScheduleDays day, int hour, DateTime now)
        {
            DateTime next = now.Date.AddHours(hour);
            if (day != OptionsScheduleDays.EveryDay)
                next = next.AddDays(((int)day - (int)now.DayOfWeek + 7) % 7);
            if (next <= now)
                next = next.AddDays(day == OptionsScheduleDays.EveryDay ? 1 : 7);
            return next;
        }
    }
}
