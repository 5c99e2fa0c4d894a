/*
 * Checks that the task scheduler stores a task as registry values, launches the background runner
 * named by BGServiceExe when a task is scheduled, and deletes the task again. The runner is
 * swapped for a script that appends to a file so its launch can be seen, and the earlier
 * BGServiceExe is restored in the finally block.
 */
using System;
using System.IO;
using PriroRio.Common;
using StructureMap;
using Xunit;

namespace PriroRio.Tests
{
    public class TaskSchedulerTests
    {
        [Fact]
        public void SchedulesFindsAndDeletesRegistryTasks()
        {
            TestEnvironment.Init();
            string invoked = Path.Combine(TestEnvironment.Data, "runner-invoked.txt");
            string runner = TestEnvironment.WriteScript("runner.sh", "echo run >> '" + invoked + "'");
            // Saved so the finally block puts back the runner that TestEnvironment set.
            string registered = TestEnvironment.Registry.GetRegistryKey(true, "BGServiceExe", "");
            TestEnvironment.Registry.SetRegistryKey(true, "BGServiceExe", runner);
            try
            {
                ITaskScheduler scheduler = ObjectFactory.GetInstance<ITaskScheduler>();
                DateTime when = new DateTime(2030, 1, 2, 3, 4, 0);
                // The first program is stored as Exe and the second as LateExe, as the reads below
                // show.
                Assert.True(scheduler.ScheduleTask("TestTask", "/bin/echo", "/bin/true", when, ScheduledExecutionFrequency.WeeklyTask));
                Assert.True(scheduler.IsTaskScheduled("TestTask"));

                RegistryUtils.USRegKeys tasks = RegistryUtils.USRegKeys.SchedulerTasks;
                IRegistryUtils registry = TestEnvironment.Registry;
                // Each field is stored as a string under the task's own subkey, e.g. Hour "3" and
                // Frequency "2" for WeeklyTask.
                Assert.Equal("2030", registry.GetRegistryKey(false, tasks, "TestTask", "Year", null));
                Assert.Equal("3", registry.GetRegistryKey(false, tasks, "TestTask", "Hour", null));
                Assert.Equal("2", registry.GetRegistryKey(false, tasks, "TestTask", "Frequency", null));
                Assert.Equal("/bin/echo", registry.GetRegistryKey(false, tasks, "TestTask", "Exe", null));
                Assert.Equal("/bin/true", registry.GetRegistryKey(false, tasks, "TestTask", "LateExe", null));

                // Scheduling launches the background runner.
                for (int i = 0; i < 50 && !File.Exists(invoked); i++)
                    System.Threading.Thread.Sleep(100);
                // The runner starts asynchronously, so the file is polled up to 50 times at 100 ms
                // first.
                Assert.True(File.Exists(invoked));

                Assert.True(scheduler.DeleteScheduledTask("TestTask"));
                Assert.False(scheduler.IsTaskScheduled("TestTask"));
                // Deleting a task that is gone returns false instead of throwing.
                Assert.False(scheduler.DeleteScheduledTask("TestTask"));
            }
            finally
            {
                TestEnvironment.Registry.SetRegistryKey(true, "BGServiceExe", registered);
            }
        }
    }
}
