/*
 * Declares the scheduling frequencies and a StructureMap plugin contract to check, delete and
 * create named scheduled tasks, and to invoke a background app.
 */
using System;
using PriroRio.Common;
using StructureMap;


namespace PriroRio.Common
{
    public enum ScheduledExecutionFrequency
    {
        OnceOnlyTask = 0,
        DailyTask = 1,
        WeeklyTask = 2,
        MonthlyTask = 3,
        OnceOnlyRememberTask = 4
    }

    [PluginFamily("Default")]
    public interface ITaskScheduler
    {
        bool IsTaskScheduled(string task);
        bool DeleteScheduledTask(string task);
        /// <summary>
        /// Takes both an exe and a lateExe, plus a start date and a frequency, and returns a bool
        /// result.
        /// </summary>
        bool ScheduleTask(string name, string exe, string lateExe, DateTime executionDate, ScheduledExecutionFrequency frequency);
        void InvokeBackgroundApp();
    }
}
