using System;
using Microsoft.Win32;
using StructureMap;

namespace PriroRio.Common
{
    /// <summary>
    /// Main task scheduler interface for the wizard. 
    /// </summary>
    [PluggableAttribute("Default")]
    public class TaskScheduler : ITaskScheduler
    {
        readonly IReport reporter;
        private readonly IRegistryUtils regUtils;

        private const string CurrentTaskVersion = "1.0.0";

        private const string YearKey = "Year";
        private const string MonthKey = "Month";
        private const string DayKey = "Day";
        private const string HourKey = "Hour";
        private const string MinuteKey = "Minute";
        private const string FrequencyKey = "Frequency";
        private const string ExecKey = "Exe";
        private const string LateExecKey = "LateExe";
        private const string VersionKey = "Version";
        private const string PreviouslyRunKey = "PreviouslyRun";


        /// <summary>
        /// Task Scheduler constructor
        /// </summary>
        /// <param name="regUtils">Registry utilities to use to access User's registry</param>
        /// <param name="report">Report object to report errors to</param>
        public TaskScheduler(IRegistryUtils regUtils, IReport report)
        {
            this.regUtils = regUtils;
            reporter = report;
        }


        /// <summary>
        /// Determines if a particular task has been scheduled for this user
        /// </summary>
        /// <param name="task">Name of the task to search for</param>
        /// <returns>True if the task is scheduled for this user.</returns>
        public bool IsTaskScheduled(string task)
        {
            try
            {
                string[] subKeys = regUtils.GetSubKeyNames(false, RegistryUtils.USRegKeys.SchedulerTasks);
                foreach (string subKey in subKeys)
                {
                    if (String.Equals(subKey, task, StringComparison.OrdinalIgnoreCase))
                        return true;
                }
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Deletes a previously scheduled task.
        /// </summary>
        /// <param name="taskName"></param>
        /// <returns></returns>
        public bool DeleteScheduledTask(string taskName)
        {
            try
            {
                regUtils.DeleteSubKey(false, RegistryUtils.USRegKeys.SchedulerTasks, taskName);
            }
            catch (Exception e)
            {
                if (reporter.IsErrorReportingEnabled)
                {
                    reporter.LogError("TaskScheduler:DeleteScheduledTask", "Error deleting scheduled task", e);
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Given a task name,  executable and time to run,  publish this task to the Scheduler.
        /// </summary>
        /// <param name="name">Name of the task, user must not have such a task scheduled already, otherwise it will be
        /// overwritten</param>
        /// <param name="exe">Executable to run, this must always be there</param>
        /// <param name="lateExe">Executable to run if we are late, not always neccesary</param>
        /// <param name="executionDate">Time to run, must be Now or any time in the Future</param>
        /// <param name="frequency">How often to run,  once every day,  once every week,  one time only or Initial Login</param>
        public bool ScheduleTask(string name, string exe, string lateExe, DateTime executionDate, ScheduledExecutionFrequency frequency)
        {
            try
            {
                SchedulableTask task = new SchedulableTask(name, exe, lateExe, executionDate, frequency);
                AddJobsPropertyData(task);
                InvokeBackgroundApp();
                return true;
            }
            catch (Exception e)
            {
                if (reporter.IsErrorReportingEnabled)
                {
                    reporter.LogError("TaskScheduler:ScheduleTask", "Error publishing scheduled task", e);
                }
                return false;
            }
        }


        /// <summary>
        /// Convert a job to property bag data for the Scheduler to read
        /// </summary>
        /// <param name="task">Task to convert</param>
        private void AddJobsPropertyData(SchedulableTask task)
        {
            try
            {
                regUtils.SetRegistrySubKey(false, RegistryUtils.USRegKeys.SchedulerTasks, task.TaskName, YearKey, task.ExecutionDate.Year);
                regUtils.SetRegistrySubKey(false, RegistryUtils.USRegKeys.SchedulerTasks, task.TaskName, MonthKey, task.ExecutionDate.Month);
                regUtils.SetRegistrySubKey(false, RegistryUtils.USRegKeys.SchedulerTasks, task.TaskName, DayKey, task.ExecutionDate.Day);
                regUtils.SetRegistrySubKey(false, RegistryUtils.USRegKeys.SchedulerTasks, task.TaskName, HourKey, task.ExecutionDate.Hour);
                regUtils.SetRegistrySubKey(false, RegistryUtils.USRegKeys.SchedulerTasks, task.TaskName, MinuteKey, task.ExecutionDate.Minute);
                regUtils.SetRegistrySubKey(false, RegistryUtils.USRegKeys.SchedulerTasks, task.TaskName, FrequencyKey, (int)task.Frequency);
                regUtils.SetRegistrySubKey(false, RegistryUtils.USRegKeys.SchedulerTasks, task.TaskName, ExecKey, task.Executable);
                regUtils.SetRegistrySubKey(false, RegistryUtils.USRegKeys.SchedulerTasks, task.TaskName, LateExecKey, task.LateExecutable);
                regUtils.SetRegistrySubKey(false, RegistryUtils.USRegKeys.SchedulerTasks, task.TaskName, VersionKey, CurrentTaskVersion);
                regUtils.SetRegistrySubKey(false, RegistryUtils.USRegKeys.SchedulerTasks, task.TaskName, PreviouslyRunKey, 0);
            }
            catch (Exception e)
            {
                // If we got a error here,  clean up the mess.
                try
                {
                    regUtils.DeleteSubKey(false, RegistryUtils.USRegKeys.SchedulerTasks, task.TaskName);
                }
                catch
                {
                }
                throw new Exception("Unable to publish to registry.", e);
            }
        }

        /// <summary>
        /// Invoke the Scheduler so it is loaded and running in the System Tray
        /// </summary>
        public void InvokeBackgroundApp()
        {
            try
            {

                ILaunchProcess lp = ObjectFactory.GetInstance<ILaunchProcess>();
                lp.Launch(UpdateConstants.SchedulerExe, String.Empty, false);
            }
            catch (Exception e)
            {
                throw new Exception("Error launching background executable", e);
            }

        }

    }
}
