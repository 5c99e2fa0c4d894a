/*
 * Tests that toasts published through IToaster or ToastPublisher are saved as files in the toast
 * folder, and that the toaster's hidden window shows them, runs their buttons and removes them.
 * StartToaster runs HiddenManagerForm on the UI thread through WizardDriver. Shown waits until
 * exactly the given number of toast forms is visible. Click finds a named button within a toast.
 * Each test starts with no toast folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using PriroRio.Common;
using StructureMap;
using Xunit;

namespace PriroRio.Tests
{
    /// <summary>
    /// Toasts published as the update service publishes them, shown by the toaster.
    /// </summary>
    public class ToasterTests
    {
        public ToasterTests()
        {
            TestEnvironment.Init();
            if (Directory.Exists(UpdateConstants.ToastDirectory))
                Directory.Delete(UpdateConstants.ToastDirectory, true);
        }

        private static void Publish(string text, string command, string arguments)
        {
            // Fails the test unless DisplayMessage reports success; View runs the command with its
            // arguments, and Later is the second button.
            Assert.True(ObjectFactory.GetInstance<IToaster>().DisplayMessage("Update Service", text, "View", command, arguments, 1, "Later"));
        }

        private static string[] ToastFiles()
        {
            // Matches only files named with ToastData's prefix and suffix, so other files in the
            // folder don't count.
            return Directory.GetFiles(UpdateConstants.ToastDirectory, ToastData.Prefix + "*" + ToastData.Suffix);
        }

        /// <summary>Starts the toaster's hidden window, as its Main does, on the UI thread.</summary>
        private static WizardDriver StartToaster()
        {
            return new WizardDriver(() => Application.Run(new HiddenManagerForm()));
        }

        private static ToastForm[] Shown(int count)
        {
            // Until retries the lambda, where null means keep waiting; the array is returned once
            // exactly count toasts are visible, and the text names the wait on failure.
            return WizardDriver.Until(() =>
            {
                ToastForm[] shown = WizardDriver.OpenForms().OfType<ToastForm>().Where(form => form.Visible).ToArray();
                return shown.Length == count ? shown : null;
            }, count + " toasts");
        }

        private static void Click(ToastForm toast, string name)
        {
            // Controls.Find also searches nested controls; the lookup runs on the toast's thread
            // through On, and the first match is clicked.
            WizardDriver.Click(WizardDriver.On(toast, () => toast.Controls.Find(name, true)[0]));
        }

        private static bool[] ToasterProcesses()
        {
            // Checks the command line of each all-digit folder in /proc; IOException covers a
            // process that ends during the scan.
            return Directory.GetDirectories("/proc").Where(dir => Path.GetFileName(dir).All(char.IsDigit)).Select(dir =>
            {
                try
                {
                    return File.ReadAllText(Path.Combine(dir, "cmdline")).Contains("PriroRio.ToasterManaged.exe");
                }
                catch (IOException)
                {
                    return false;
                }
            }).Where(isToaster => isToaster).ToArray();
        }

        [Fact]
        public void PublishedToastIsSignedSavedAndLaunchesTheToasterThroughTheRunner()
        {
            ITaskScheduler scheduler = ObjectFactory.GetInstance<ITaskScheduler>();
            scheduler.DeleteScheduledTask(UpdateConstants.UpdateServiceCheckingTaskName);
            // Stops any runner left over, then points BGServiceExe at the build's TaskRunner so
            // publishing launches a real one.
            System.Diagnostics.Process.Start("pkill", "-f TaskRunner.exe").WaitForExit();
            TestEnvironment.Registry.SetRegistryKey(true, "BGServiceExe", Path.Combine(TestEnvironment.Build, "TaskRunner.exe"));
            try
            {
                Publish("2 new updates are available.", "/bin/true", "");
                ToastData toast = new ToastData(Assert.Single(ToastFiles()));
                Assert.Equal("2 new updates are available.", toast.Text);
                Assert.True(toast != null && !toast.Equals(null) && !toast.Equals(toast.Text));

                // The runner runs the once-only task that launches the toaster, and removes it.
                for (int i = 0; i < 100 && (ToasterProcesses().Length == 0 || scheduler.IsTaskScheduled(ToastPublisher.ToasterTaskName)); i++)
                    Thread.Sleep(100);
                Assert.NotEmpty(ToasterProcesses());
                Assert.False(scheduler.IsTaskScheduled(ToastPublisher.ToasterTaskName));
            }
            finally
            {
                // Restores the runner TestEnvironment set and kills the toaster and runner, so
                // they don't act on toasts of later tests.
                TestEnvironment.Registry.SetRegistryKey(true, "BGServiceExe", "/bin/true");
                System.Diagnostics.Process.Start("pkill", "-f PriroRio.ToasterManaged.exe").WaitForExit();
                System.Diagnostics.Process.Start("pkill", "-f TaskRunner.exe").WaitForExit();
            }
        }

        [Fact]
        public void CommandButtonRunsTheCommandAndTheToasterClosesWhenNoToastRemains()
        {
            string ran = Path.Combine(TestEnvironment.Data, "toast-command.txt");
            // The script writes only its first argument, so of "-page display" just "-page" lands
            // in the file.
            Publish("2 new updates are available.", TestEnvironment.WriteScript("toast-command.sh", "echo \"$1\" > '" + ran + "'"), "-page display");
            using (WizardDriver toaster = StartToaster())
            {
                ToastForm toast = Assert.Single(Shown(1));
                Click(toast, "leftButton");
                toaster.AssertEnds();
            }
            // The command may finish after the toaster ends, so the file is polled for up to five
            // seconds.
            for (int i = 0; i < 50 && !File.Exists(ran); i++)
                Thread.Sleep(100);
            Assert.Equal("-page", File.ReadAllText(ran).Trim());
            Assert.Empty(ToastFiles());
        }

        [Fact]
        public void LaterButtonPersistsTheToastForItsHoursAndCloseBoxRemovesIt()
        {
            Publish("Later please.", "/bin/true", "");
            using (WizardDriver toaster = StartToaster())
            {
                Click(Assert.Single(Shown(1)), "rightButton");
                toaster.AssertEnds();
            }
            // Later keeps the file and moves its display date about a day ahead; the range allows
            // an hour either way.
            ToastData later = new ToastData(Assert.Single(ToastFiles()));
            Assert.InRange(later.DisplayDate, DateTime.Now.AddHours(23), DateTime.Now.AddHours(25));

            // Removed so the next part sees only its own toast.
            File.Delete(later.Filename);
            Publish("Close me.", "/bin/true", "");
            using (WizardDriver toaster = StartToaster())
            {
                Click(Assert.Single(Shown(1)), "closeButton");
                toaster.AssertEnds();
            }
            Assert.Empty(ToastFiles());
        }

        [Fact]
        public void ToastDueInAMonthLeavesItsTaskAndTheToasterEnds()
        {
            // A toast due in 30 days is not shown now: the toaster ends at once and leaves both
            // the file and the toaster task.
            ToastData later = new ToastData();
            later.Text = "In a month.";
            later.DisplayDate = DateTime.Now.AddDays(30);
            Assert.True(ToastPublisher.Publish(later));
            using (WizardDriver toaster = StartToaster())
                toaster.AssertEnds();
            Assert.True(ObjectFactory.GetInstance<ITaskScheduler>().IsTaskScheduled(ToastPublisher.ToasterTaskName));
            Assert.Equal(new[] { later.Filename }, ToastFiles());
        }

        [Fact]
        public void DroppedToastAppearsAndOneWhoseSignatureDoesNotCheckDoesNot()
        {
            Publish("First toast.", "/bin/true", "");
            using (WizardDriver toaster = StartToaster())
            {
                Shown(1);
                ToastData second = new ToastData();
                second.Title = "Second";
                second.Text = "Dropped while the toaster runs.";
                second.Buttons[2].Visible = true;
                Assert.True(ToastPublisher.Publish(second));
                // Published while the toaster runs, it is picked up without a restart.
                ToastForm[] both = Shown(2);

                // A signed toast whose text was changed afterwards.
                XmlDocument forged = new XmlDocument();
                forged.Load(second.Filename);
                forged["toastData"]["text"].InnerText = "Forged.";
                forged["toastData"]["id"].InnerText = Guid.NewGuid().ToString();
                forged["toastData"]["type"].InnerText = "Forged";
                // A copy of the signed toast with text, id and type changed, under a new name; its
                // signature no longer matches, so it must not be shown.
                forged.Save(Path.Combine(UpdateConstants.ToastDirectory, ToastData.Prefix + "forged" + ToastData.Suffix));
                // Waits 1.5 seconds so a pickup of the forged file would have shown before
                // counting.
                Thread.Sleep(1500);
                Assert.Equal(2, WizardDriver.OpenForms().OfType<ToastForm>().Count(form => form.Visible));

                // Closing both removes the last toasts, after which the toaster ends.
                foreach (ToastForm toast in both)
                    Click(toast, "closeButton");
                toaster.AssertEnds();
            }
        }
    }
}
