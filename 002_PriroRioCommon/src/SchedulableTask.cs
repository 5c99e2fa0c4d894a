/*
 * Holds one task for the task runner: its name, its command and late command, its first run time
 * and its frequency. The values are fixed at construction and are read only through the
 * properties.
 */
using System;

namespace PriroRio.Common
{
    /// <summary>
    /// A task for the background task runner: what to run, what to run when late, when and how often.
    /// </summary>
    public class SchedulableTask
    {
        private readonly string taskName;
        private readonly string executable;
        /// <summary>
        /// The command run when the scheduled time has been missed. BackgroundChecker passes the
        /// same command as both Executable and LateExecutable.
        /// </summary>
        private readonly string lateExecutable;
        /// <summary>
        /// The first run time. BackgroundChecker computes it with NextCheck, so it lies after the
        /// moment of scheduling.
        /// </summary>
        private readonly DateTime executionDate;
        private readonly ScheduledExecutionFrequency frequency;

        public SchedulableTask(string name, string exe, string lateExe, DateTime executionDate, ScheduledExecutionFrequency frequency)
        {
            taskName = name;
            executable = exe;
            lateExecutable = lateExe;
            this.executionDate = executionDate;
            this.frequency = frequency;
        }

        public string TaskName
        {
            get { return taskName; }
        }

        public string Executable
        {
            get { return executable; }
        }

        public string LateExecutable
        {
            get { return lateExecutable; }
        }

        public DateTime ExecutionDate
        {
            get { return executionDate; }
        }

        public ScheduledExecutionFrequency Frequency
        {
            get { return frequency; }
        }
    }
}
