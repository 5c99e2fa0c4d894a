/*
 * STAND-IN for the background task runner (BGServiceExe), which cannot be had here:
 *
 *   mono build/TaskRunner.exe
 *
 * It runs the tasks that TaskScheduler writes to the registry once they are due: the command in
 * Exe, or in LateExe when it runs the task more than ten minutes after its time. A command is a
 * program's path, quoted when followed by arguments. Once-only tasks are removed after they run
 * (a "remember" task is kept, marked PreviouslyRun); repeating ones move on to their next time.
 * It stays while tasks are pending, looking every two seconds, and one runner runs at a time.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using PriroRio.Common;

namespace TaskRunner
{
    static class Program
    {
        static readonly RegistryUtils.USRegKeys Tasks = RegistryUtils.USRegKeys.SchedulerTasks;
        static readonly IRegistryUtils registry = new RegistryUtils();

        [DllImport("libc", SetLastError = true)]
        static extern int open(string path, int flags, int mode);

        [DllImport("libc", SetLastError = true)]
        static extern int flock(int fd, int operation);

        const int O_RDWR = 2, O_CREAT = 64, LOCK_EX = 2, LOCK_NB = 4;

        static void Main()
        {
            // One runner at a time: the first holds an exclusive lock on this file while it runs.
            int lockFile = open(Path.Combine(Path.GetTempPath(), "PriroRioTaskRunner." + Environment.UserName + ".lock"), O_RDWR | O_CREAT, 384);
            if (lockFile < 0 || flock(lockFile, LOCK_EX | LOCK_NB) != 0)
                return;
            while (RunDueTasks())
                Thread.Sleep(2000);
        }

        static string Value(string task, string name)
        {
            return registry.GetRegistryKey(false, Tasks, task, name, null);
        }

        /// <summary>Runs the due tasks; returns whether tasks are still pending.</summary>
        static bool RunDueTasks()
        {
            bool pending = false;
            foreach (string task in registry.GetSubKeyNames(false, Tasks))
            {
                try
                {
                    if (Value(task, "PreviouslyRun") != "0")
                        continue;
                    DateTime due = new DateTime(int.Parse(Value(task, "Year")), int.Parse(Value(task, "Month")), int.Parse(Value(task, "Day")),
                        int.Parse(Value(task, "Hour")), int.Parse(Value(task, "Minute")), 0);
                    pending = true;
                    if (due > DateTime.Now)
                        continue;

                    Run(DateTime.Now - due > TimeSpan.FromMinutes(10) ? Value(task, "LateExe") : Value(task, "Exe"));
                    switch ((ScheduledExecutionFrequency)int.Parse(Value(task, "Frequency")))
                    {
                        case ScheduledExecutionFrequency.OnceOnlyTask:
                            registry.DeleteSubKey(false, Tasks, task);
                            break;
                        case ScheduledExecutionFrequency.OnceOnlyRememberTask:
                            registry.SetRegistrySubKey(false, Tasks, task, "PreviouslyRun", 1);
                            break;
                        default:
                            Reschedule(task, due, (ScheduledExecutionFrequency)int.Parse(Value(task, "Frequency")));
                            break;
                    }
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("Task {0}: {1}", task, e.Message);
                }
            }
            return pending;
        }

        static void Reschedule(string task, DateTime due, ScheduledExecutionFrequency frequency)
        {
            while (due <= DateTime.Now)
            {
                due = frequency == ScheduledExecutionFrequency.DailyTask ? due.AddDays(1)
                    : frequency == ScheduledExecutionFrequency.WeeklyTask ? due.AddDays(7) : due.AddMonths(1);
            }
            registry.SetRegistrySubKey(false, Tasks, task, "Year", due.Year);
            registry.SetRegistrySubKey(false, Tasks, task, "Month", due.Month);
            registry.SetRegistrySubKey(false, Tasks, task, "Day", due.Day);
        }

        static void Run(string command)
        {
            string exe = command, arguments = String.Empty;
            if (command.StartsWith("\""))
            {
                int end = command.IndexOf('"', 1);
                exe = command.Substring(1, end - 1);
                arguments = command.Substring(end + 1).Trim();
            }
            Process.Start(exe, arguments).Dispose();
        }
    }
}
