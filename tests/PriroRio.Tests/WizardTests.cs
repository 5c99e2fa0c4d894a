/*
 * Drives the update service's wizard end to end. Each test starts with a fresh config, Products A
 * and B installed at 1.0, and an UpdateServer whose data lists a 2.0 update for each. A test then
 * starts the service through WizardDriver, with or without a "-page" argument, and checks pages,
 * button states, dialogs and the files left behind. Between runs, tests rewrite the server data
 * with Answer to get the no-updates and error outcomes, and stop and restart HTTP to exercise the
 * download retry. The installed-products file is read after an install to see which versions were
 * written.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PriroRio.Common;
using PriroRio.UpdatePresentation;
using StructureMap;
using Xunit;

namespace PriroRio.Tests
{
    /// <summary>
    /// The update service's wizard under Xvfb, worked as a user works it: two installed products,
    /// each with an update on the server.
    /// </summary>
    public class WizardTests : IDisposable
    {
        /// <summary>
        /// These codes appear both in the installed-product lines and in the records'
        /// updateProductCode, which ties each update to its product.
        /// </summary>
        const string ProductA = "{AAAAAAAA-0000-0000-0000-00000000000A}";
        const string ProductB = "{BBBBBBBB-0000-0000-0000-00000000000B}";

        private readonly UpdateServer server;
        private readonly string products;

        public WizardTests()
        {
            TestEnvironment.Init();
            TestEnvironment.UseFreshConfig();
            UpdateConstants.LocalAdminDisable = false;
            // The returned path is the installed-products file that the install test reads
            // afterwards.
            products = TestEnvironment.InstalledProducts(
                "{P-A} | 1.0 | Product A | " + ProductA + " | 1.0",
                "{P-B} | 1.0 | Product B | " + ProductB + " | 1.0");
            server = new UpdateServer();
            // By default a.zip and b.zip are never put on the server and the checksum is "x", so a
            // download of either fails unless a test puts the file or unpacks the product into the
            // cache.
            AnswerTwoUpdates();
            // Stops a product unpacked by an earlier test from counting as already downloaded.
            TestEnvironment.ClearInstallerCache();
        }

        public void Dispose()
        {
            server.Dispose();
            // LocalAdminDisable is static, so a test that sets it must not leak the value into the
            // next test.
            UpdateConstants.LocalAdminDisable = false;
        }

        private void AnswerTwoUpdates(params string[] more)
        {
            // Both updates are critical, and their minimum version 0.5 is below the installed 1.0;
            // any extra records are appended after the two.
            server.Answer(0, new[] {
                server.Record("A-2.0", "Product A", ProductA, "2.0", "0.5", "a.zip", "x", true),
                server.Record("B-2.0", "Product B", ProductB, "2.0", "0.5", "b.zip", "x", true) }.Concat(more).ToArray());
        }

        private static ListView UpdatesList(WizardDriver wizard)
        {
            // Waits for the list page first, because updatesList exists only on that page and Find
            // would otherwise return null.
            wizard.Page<ListOfUpdatesPageView>();
            return (ListView)wizard.Find("updatesList");
        }

        [Fact]
        public void OpensOnTheWelcomePageWithTheLastDates()
        {
            // Stored as ticks. Seconds are zero so that the short "g" format, which drops seconds,
            // matches the shown text exactly.
            DateTime checkedOn = new DateTime(2026, 5, 6, 7, 8, 0);
            new UpdateConfig().SetObject(UpdateConfig.ActionsHistorySection, "LastCheckDate", checkedOn.Ticks);
            using (WizardDriver wizard = WizardDriver.Start())
            {
                string texts = WizardDriver.Texts(wizard.Page<WelcomePageView>());
                Assert.Contains("Last check for updates: " + checkedOn.ToString("g"), texts);
                Assert.Contains("Last update installed: never", texts);
                Assert.True(wizard.Enabled("checkForUpdatesButton"));
                Assert.True(wizard.Enabled("optionsLink"));
                // The welcome page leaves Install and Back disabled.
                Assert.False(wizard.Enabled("installButton"));
                Assert.False(wizard.Enabled("backButton"));
                wizard.Click("cancelButton");
                wizard.AssertEnds();
            }
        }

        [Fact]
        public void WithTheServiceDisabledAsksAndClosesWhenDeclined()
        {
            // The first run declines the "disabled" question and the service ends. The second run
            // accepts it and must reach the welcome page.
            UpdateConstants.LocalAdminDisable = true;
            using (WizardDriver wizard = WizardDriver.Start())
            {
                Assert.Contains("disabled", WizardDriver.Answer("No"));
                wizard.AssertEnds();
            }
            using (WizardDriver wizard = WizardDriver.Start())
            {
                WizardDriver.Answer("Yes");
                wizard.Page<WelcomePageView>();
                Assert.True(wizard.Enabled("checkForUpdatesButton"));
            }
        }

        [Fact]
        public void CheckForUpdatesLeadsToTheListTheNoUpdatesPageOrTheErrorPage()
        {
            using (WizardDriver wizard = WizardDriver.Start())
            {
                wizard.Page<WelcomePageView>();
                wizard.Click("checkForUpdatesButton");
                ListView list = UpdatesList(wizard);
                Assert.Equal(2, WizardDriver.On(list, () => list.Items.Count));
                // The check must have stored its date within the last minute.
                Assert.True(new UpdateConfig().GetDateTime(UpdateConfig.ActionsHistorySection, "LastCheckDate", DateTime.MinValue, true) > DateTime.Now.AddMinutes(-1));
            }

            // A status of 0 with no records leads to the no-updates page.
            server.Answer(0);
            // "-page checking" starts the check at once, skipping the welcome page.
            using (WizardDriver wizard = WizardDriver.Start("-page", "checking"))
            {
                wizard.Page<NoUpdatesAvailablePageView>();
                Assert.True(wizard.Enabled("finishButton"));
                wizard.Click("finishButton");
                wizard.AssertEnds();
            }

            // Status 3 leads to the error page with an unknown error, where only Finish is
            // enabled.
            server.Answer(3);
            using (WizardDriver wizard = WizardDriver.Start("-page", "checking"))
            {
                wizard.Page<ErrorPageView>();
                Assert.Contains("unknown error", wizard.Text("errorMessage"));
                Assert.True(wizard.Enabled("finishButton"));
                Assert.False(wizard.Enabled("backButton"));
            }
        }

        [Fact]
        public void ListSelectsAllOrNoneShowsWhatIsLeftToDownloadAndSavesToAFile()
        {
            // Unpacking A 2.0 into the installer cache makes A count as already on disk.
            TestEnvironment.Unpacked(Path.Combine(UpdateConstants.InstallerCacheDir, "Product A 2.0"), ProductA, "2.0");
            using (WizardDriver wizard = WizardDriver.Start("-page", "checking"))
            {
                ListView list = UpdatesList(wizard);
                Assert.Equal("0 selected, 0.0 MB to download", wizard.Text("statusLabel"));
                wizard.Click("selectAllLink");
                // Product A is unpacked already, so only Product B is left to download.
                Assert.Equal("2 selected, 3.0 MB to download", WaitForStatus(wizard, "2 selected"));
                wizard.Click("selectNoneLink");
                WaitForStatus(wizard, "0 selected");
                // Checked on the UI thread; the status label updates asynchronously, so it is
                // polled.
                WizardDriver.On(list, () => list.Items[0].Checked = true);
                WaitForStatus(wizard, "1 selected");

                string saved = Path.Combine(TestEnvironment.Data, Guid.NewGuid().ToString("N") + ".txt");
                // The save link opens a file dialog. Answer types the path into the combo box
                // whose text ends in ".txt" and clicks Save.
                wizard.Click("saveLink");
                WizardDriver.Answer("Save", saved);
                // Polls for up to 5 seconds because the file is written after the posted click
                // runs.
                for (int i = 0; i < 50 && !File.Exists(saved); i++)
                    System.Threading.Thread.Sleep(100);
                string text = File.ReadAllText(saved);
                // Both products appear even though only the first item is checked.
                Assert.Contains("* Product A 2.0", text);
                Assert.Contains("* Product B 2.0", text);
            }
        }

        private static string WaitForStatus(WizardDriver wizard, string start)
        {
            // Polls up to 50 times, 100 ms apart, then asserts and returns the whole label text
            // for an exact comparison.
            for (int i = 0; i < 50 && !wizard.Text("statusLabel").StartsWith(start); i++)
                System.Threading.Thread.Sleep(100);
            Assert.StartsWith(start, wizard.Text("statusLabel"));
            return wizard.Text("statusLabel");
        }

        [Fact]
        public void InstallsTheCheckedUpdatesThenCloses()
        {
            // A is unpacked, so installing only A needs no download; afterwards A must be at 2.0
            // and B left at 1.0.
            TestEnvironment.Unpacked(Path.Combine(UpdateConstants.InstallerCacheDir, "Product A 2.0"), ProductA, "2.0");
            using (WizardDriver wizard = WizardDriver.Start("-page", "checking"))
            {
                ListView list = UpdatesList(wizard);
                WizardDriver.On(list, () => list.Items.Cast<ListViewItem>().First(item => item.Text == "Product A").Checked = true);
                wizard.Click("installButton");
                wizard.AssertEnds();
            }
            Assert.Contains(ProductA + " | 2.0", File.ReadAllText(products));
            Assert.Contains(ProductB + " | 1.0", File.ReadAllText(products));
        }

        [Fact]
        public void DownloadThatFailsLeadsToTheErrorPage()
        {
            // Nothing is unpacked and b.zip is absent, so checking B leads through downloading to
            // the error page.
            using (WizardDriver wizard = WizardDriver.Start("-page", "checking"))
            {
                ListView list = UpdatesList(wizard);
                WizardDriver.On(list, () => list.Items.Cast<ListViewItem>().First(item => item.Text == "Product B").Checked = true);
                wizard.Click("installButton");
                wizard.Page<DownloadingPageView>();
                // The server has no b.zip: a fatal error, so only Finish is left.
                Assert.Contains("could not be downloaded", WizardDriver.Texts(wizard.Page<ErrorPageView>()));
                Assert.True(wizard.Enabled("finishButton"));
                Assert.False(wizard.Enabled("backButton"));
            }
        }

        [Fact]
        public void DownloadRetriesAfterAnErrorThatIsNotFatal()
        {
            // The archive must be disposed before ToArray so that its contents are written to the
            // stream; leaveOpen keeps the stream usable after that.
            byte[] zip;
            using (MemoryStream stream = new MemoryStream())
            {
                using (System.IO.Compression.ZipArchive archive = new System.IO.Compression.ZipArchive(stream, System.IO.Compression.ZipArchiveMode.Create, true))
                    archive.CreateEntry("nidist.id");
                zip = stream.ToArray();
            }
            string checksum = server.Put("b.zip", zip);
            // This record replaces the two default ones, so B is the list's only item and Items[0]
            // is B.
            server.Answer(0, server.Record("B-2.0", "Product B", ProductB, "2.0", "0.5", "b.zip", checksum));
            // The file is deleted first so that the checksum compared at the end comes from this
            // run's download.
            string download = Path.Combine(Path.GetTempPath(), "Product B" + checksum + ".tmp");
            File.Delete(download);
            using (WizardDriver wizard = WizardDriver.Start("-page", "checking"))
            {
                ListView list = UpdatesList(wizard);
                // Stopped before Install is clicked, so the first download attempt fails with an
                // error that is not fatal.
                server.StopHttp();
                WizardDriver.On(list, () => list.Items[0].Checked = true);
                wizard.Click("installButton");
                wizard.Page<DownloadingPageView>();
                // The server cannot be reached: the presenter retries after 10 seconds, when it can.
                System.Threading.Thread.Sleep(3000);
                server.StartHttp();
                // The error page still follows, even though the retried download matches the
                // checksum.
                Assert.Contains("could not be downloaded", WizardDriver.Texts(wizard.Page<ErrorPageView>()));
                Assert.Equal(checksum, FileUtils.GetMD5ChecksumForFile(download));
            }
        }

        [Fact]
        public void HelpOptionsBackAndCancelFromThePagesThatEnableThem()
        {
            // Deleted so that only the pages opened in this test are recorded.
            File.Delete(TestEnvironment.Opened);
            // Removing the task first lets WaitForTask show that pressing OK in the options dialog
            // scheduled it.
            ObjectFactory.GetInstance<ITaskScheduler>().DeleteScheduledTask(UpdateConstants.UpdateServiceCheckingTaskName);
            using (WizardDriver wizard = WizardDriver.Start())
            {
                wizard.Page<WelcomePageView>();
                // Help and the privacy link each open a page through the opener, which writes it
                // to the Opened file.
                wizard.Click("helpButton");
                wizard.Click("privacyLink");

                wizard.Click("optionsLink");
                Form options = WizardDriver.Dialog();
                WizardDriver.On(options, () =>
                {
                    // Checks the first check box and picks the EveryDay item by its Number; the
                    // lambda returns 0 only because On needs a Func.
                    WizardDriver.All(options).OfType<CheckBox>().First().Checked = true;
                    ComboBox day = WizardDriver.All(options).OfType<ComboBox>().First();
                    day.SelectedItem = day.Items.Cast<DropDownItem>().First(item => item.Number == (int)OptionsScheduleDays.EveryDay);
                    return 0;
                });
                WizardDriver.Answer("OK");
                Assert.True(WaitForTask(UpdateConstants.UpdateServiceCheckingTaskName));
                Assert.Equal(OptionsScheduleDays.EveryDay, ObjectFactory.GetInstance<IUpdateOptions>().ScheduleDay);

                wizard.Click("checkForUpdatesButton");
                UpdatesList(wizard);
                wizard.Click("helpButton");
                Assert.True(wizard.Enabled("saveLink"));
                // On the list page, Save is enabled and Back is disabled.
                Assert.False(wizard.Enabled("backButton"));

                wizard.Click("cancelButton");
                wizard.AssertEnds();
            }
            // The opener runs on its own: wait for its third page.
            for (int i = 0; i < 50 && (!File.Exists(TestEnvironment.Opened) || File.ReadAllLines(TestEnvironment.Opened).Length < 3); i++)
                System.Threading.Thread.Sleep(100);
            // OrderBy is stable and false sorts before true, so only the list page's entry moves
            // to the end while the other two keep the order in which they were written.
            Assert.Equal(new[] { "US_WelcomePage.html", "US_PrivacyPolicy.html", "US_ListOfUpdatesPage.html" },
                File.ReadAllLines(TestEnvironment.Opened).Select(Path.GetFileName).OrderBy(page => page == "US_ListOfUpdatesPage.html").ToArray());

            // Back from checking returns to the welcome page.
            using (WizardDriver wizard = WizardDriver.Start())
            {
                wizard.Page<WelcomePageView>();
                wizard.Click("checkForUpdatesButton");
                wizard.Page<CheckingForUpdatesPageView>();
                Assert.True(wizard.Enabled("backButton"));
                wizard.Click("backButton");
                wizard.Page<WelcomePageView>();
            }
        }

        private static bool WaitForTask(string task)
        {
            // Polls up to 50 times, 100 ms apart, then gives the final answer.
            ITaskScheduler scheduler = ObjectFactory.GetInstance<ITaskScheduler>();
            for (int i = 0; i < 50 && !scheduler.IsTaskScheduled(task); i++)
                System.Threading.Thread.Sleep(100);
            return scheduler.IsTaskScheduled(task);
        }

        [Fact]
        public void PageSwitchOpensOnThatPageWithTheCachedCatalogsForTheList()
        {
            // This run fetches and caches the catalogs. The server is then emptied, so the two
            // items on the display page must come from the cache.
            using (WizardDriver wizard = WizardDriver.Start("-page", "checking"))
                UpdatesList(wizard);
            server.Answer(0);

            using (WizardDriver wizard = WizardDriver.Start("-page", "display"))
            {
                ListView list = UpdatesList(wizard);
                Assert.Equal(2, WizardDriver.On(list, () => list.Items.Count));
            }
            // The final page opens directly, with Finish enabled.
            using (WizardDriver wizard = WizardDriver.Start("-page", "final"))
            {
                wizard.Page<FinalDialogPageView>();
                Assert.True(wizard.Enabled("finishButton"));
            }
            // With nothing chosen, downloading finishes at once and the service closes.
            using (WizardDriver wizard = WizardDriver.Start("-page", "downloading"))
                wizard.AssertEnds();
        }
    }
}
