/*
 * Tests that drive the update service program through its command-line switches and check what
 * each leaves behind: toasts, the scheduled checking task, registry values, the installer cache
 * and the culture. Each test starts from a fresh config, an empty installer cache and Products A,
 * B and C at 1.0. The server offers A and B 2.0, and there is no checking task and no toast
 * folder, so counts such as "2 new updates" follow from that setup. Run starts the program with
 * the given arguments and waits for it to end. The second-instance test compiles and runs a
 * separate program under Mono.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using PriroRio.Common;
using PriroRio.UpdatePresentation;
using StructureMap;
using Microsoft.CSharp;
using Xunit;

namespace PriroRio.Tests
{
    /// <summary>
    /// The update service's command line, as its start hands it to the starter.
    /// </summary>
    public class StarterTests : IDisposable
    {
        const string ProductA = "{AAAAAAAA-0000-0000-0000-00000000000A}";
        const string ProductB = "{BBBBBBBB-0000-0000-0000-00000000000B}";
        const string ProductC = "{CCCCCCCC-0000-0000-0000-00000000000C}";

        private readonly UpdateServer server;

        public StarterTests()
        {
            TestEnvironment.Init();
            TestEnvironment.UseFreshConfig();
            TestEnvironment.ClearInstallerCache();
            UpdateConstants.LocalAdminDisable = false;
            TestEnvironment.InstalledProducts(
                "{P-A} | 1.0 | Product A | " + ProductA + " | 1.0",
                "{P-B} | 1.0 | Product B | " + ProductB + " | 1.0",
                "{P-C} | 1.0 | Product C | " + ProductC + " | 1.0");
            server = new UpdateServer();
            // Two of the three installed products have a 2.0 on the server, hence "2 new updates";
            // C gets one only where a test adds it.
            server.Answer(0,
                server.Record("A-2.0", "Product A", ProductA, "2.0", "0.5", "a.zip", "x", true),
                server.Record("B-2.0", "Product B", ProductB, "2.0", "0.5", "b.zip", "x", true));
            // The checking task is kept across tests, so it is deleted here; CheckingIsScheduled
            // then reflects only what this test's runs did.
            ObjectFactory.GetInstance<ITaskScheduler>().DeleteScheduledTask(UpdateConstants.UpdateServiceCheckingTaskName);
            if (Directory.Exists(UpdateConstants.ToastDirectory))
                Directory.Delete(UpdateConstants.ToastDirectory, true);
        }

        public void Dispose()
        {
            server.Dispose();
            UpdateConstants.LocalAdminDisable = false;
        }

        private static void Run(params string[] args)
        {
            // For runs that show no dialog; AssertEnds fails the test if the program keeps
            // running.
            using (WizardDriver service = WizardDriver.Start(args))
                service.AssertEnds();
        }

        private static bool CheckingIsScheduled()
        {
            return ObjectFactory.GetInstance<ITaskScheduler>().IsTaskScheduled(UpdateConstants.UpdateServiceCheckingTaskName);
        }

        [Fact]
        public void SilentCheckToastsTheNewUpdatesAndMarksThemToasted()
        {
            Run("-checkForUpdates");
            Assert.Equal(new[] { "2 new updates are available." }, TestEnvironment.ToastTexts());
            // The silent check records each toasted update in ToastedUpdatesSection, which keeps
            // later runs from counting A and B as new again.
            Assert.True(new UpdateConfig().GetBool(UpdateConfig.ToastedUpdatesSection, "A-2.0", false, true));

            Directory.Delete(UpdateConstants.ToastDirectory, true);
            // C 2.0 is added while A and B are already toasted, so the next run reports 1 new out
            // of 3.
            server.Answer(0,
                server.Record("A-2.0", "Product A", ProductA, "2.0", "0.5", "a.zip", "x", true),
                server.Record("B-2.0", "Product B", ProductB, "2.0", "0.5", "b.zip", "x", true),
                server.Record("C-2.0", "Product C", ProductC, "2.0", "0.5", "c.zip", "x", true));
            Run("-checkForUpdates");
            Assert.Equal(new[] { "1 new updates are available, 3 in all." }, TestEnvironment.ToastTexts());

            // Nothing new: no toast.
            Directory.Delete(UpdateConstants.ToastDirectory, true);
            // Same answer again; all three are now recorded as toasted, so no toast file is
            // written.
            Run("-checkForUpdates");
            Assert.Empty(TestEnvironment.ToastTexts());
        }

        [Fact]
        public void NewInstallAskAsksUnlessSilentThenSetsTheDefaultOptions()
        {
            using (WizardDriver service = WizardDriver.Start("-newInstallAsk"))
            {
                // The question mentions the schedule; No leaves no checking task.
                Assert.Contains("schedule", WizardDriver.Answer("No"));
                service.AssertEnds();
            }
            Assert.False(CheckingIsScheduled());

            using (WizardDriver service = WizardDriver.Start("-newInstallAsk"))
            {
                WizardDriver.Answer("Yes");
                service.AssertEnds();
            }
            Assert.True(CheckingIsScheduled());
            // Yes also sets the default options: scheduled checking on and today's weekday as the
            // day.
            IUpdateOptions options = ObjectFactory.GetInstance<IUpdateOptions>();
            Assert.True(options.ScheduledChecking);
            Assert.Equal((OptionsScheduleDays)DateTime.Now.DayOfWeek, options.ScheduleDay);

            ObjectFactory.GetInstance<ITaskScheduler>().DeleteScheduledTask(UpdateConstants.UpdateServiceCheckingTaskName);
            // With -silent 1 no question is asked and the task is scheduled as with Yes.
            Run("-newInstallAsk", "-silent", "1");
            Assert.True(CheckingIsScheduled());
        }

        [Fact]
        public void NewInstallChecksSilentlyOrWritesTheRunEntryWhenARebootIsRequired()
        {
            // With a reboot pending the run writes a Run entry that starts the program again with
            // -newInstall, and does no check, so no toast appears.
            Run("-newInstall", "-rebootRequired", "1");
            Assert.Equal(UpdateConstants.UpdateServiceExe + " -newInstall",
                TestEnvironment.Registry.GetRegistryKey(false, RegistryUtils.USRegKeys.RunKey, UpdateConstants.UpdateServicePipelineName, null));
            Assert.Empty(TestEnvironment.ToastTexts());

            // Without the reboot switch the same run checks at once and toasts A and B.
            Run("-newInstall");
            Assert.Equal(new[] { "2 new updates are available." }, TestEnvironment.ToastTexts());
        }

        [Fact]
        public void NewInstallConfigureSetsTheDefaultsSchedulesAndTellsWhenVerbose()
        {
            // Schedules checking, turns it on in the options and also checks, toasting A and B.
            Run("-newInstallConfigure", "1");
            Assert.True(CheckingIsScheduled());
            Assert.True(ObjectFactory.GetInstance<IUpdateOptions>().ScheduledChecking);
            Assert.Equal(new[] { "2 new updates are available." }, TestEnvironment.ToastTexts());

            // A fresh config and no task, so the verbose variant is seen setting both up again; it
            // also says so in a dialog.
            TestEnvironment.UseFreshConfig();
            ObjectFactory.GetInstance<ITaskScheduler>().DeleteScheduledTask(UpdateConstants.UpdateServiceCheckingTaskName);
            using (WizardDriver service = WizardDriver.Start("-newInstallConfigureVerbose"))
            {
                Assert.Contains("set up to check", WizardDriver.Answer("OK"));
                service.AssertEnds();
            }
            Assert.True(CheckingIsScheduled());
            Assert.True(ObjectFactory.GetInstance<IUpdateOptions>().ScheduledChecking);
        }

        [Fact]
        public void ChangeCacheStateTurnsTheCacheOffRemovingTheUnpackedFoldersOrOn()
        {
            // Two unpacked folders recorded in UnzippedCacheSection; the one made immutable below
            // cannot be deleted, so it stays listed and is named in the message.
            string removable = Path.Combine(TestEnvironment.Data, "unpacked-1");
            string locked = Path.Combine(TestEnvironment.Data, "unpacked-2");
            foreach (string folder in new[] { removable, locked })
            {
                Directory.CreateDirectory(folder);
                File.WriteAllText(Path.Combine(folder, "setup.ini"), "x");
                new UpdateConfig().SetObject(UpdateConfig.UnzippedCacheSection, folder, "id");
            }
            // chattr +i makes the folder immutable, so removing it fails; the finally block clears
            // the flag, otherwise later cleanup of the data folder would fail too.
            Process.Start("chattr", "+i \"" + locked + "\"").WaitForExit();
            try
            {
                Assert.True(UpdateConstants.InstallerCacheEnabled);
                using (WizardDriver service = WizardDriver.Start("-changeCacheState"))
                {
                    Assert.Contains(locked, WizardDriver.Answer("OK"));
                    service.AssertEnds();
                }
                Assert.False(UpdateConstants.InstallerCacheEnabled);
                Assert.False(Directory.Exists(removable));
                // Only the folder that could not be removed keeps its cache entry.
                Assert.Equal(new[] { locked }, new UpdateConfig().GetKeys(UpdateConfig.UnzippedCacheSection, true));

                // The same switch run again turns the cache back on.
                Run("-changeCacheState");
                Assert.True(UpdateConstants.InstallerCacheEnabled);
            }
            finally
            {
                Process.Start("chattr", "-i \"" + locked + "\"").WaitForExit();
            }
        }

        [Fact]
        public void ChangeGlobalStateTogglesTheLocalDisableAndLocaleSetsTheCulture()
        {
            // The culture is read and later restored on the UI thread, whose culture -locale
            // changes.
            CultureInfo culture = WizardDriver.OnUiThread(() => Thread.CurrentThread.CurrentCulture);
            try
            {
                // -changeGlobalState toggles LocalAdminDisable: false to true here, and back to
                // false on the next run.
                Run("-changeGlobalState", "-locale", "de-DE");
                Assert.True(UpdateConstants.LocalAdminDisable);
                Assert.Equal("de-DE", WizardDriver.OnUiThread(() => Thread.CurrentThread.CurrentCulture.Name));
                Run("-changeGlobalState");
                Assert.False(UpdateConstants.LocalAdminDisable);
            }
            finally
            {
                WizardDriver.OnUiThread(() => Thread.CurrentThread.CurrentCulture = culture);
            }
        }

        /// <summary>
        /// Runs, in a process of its own, the starter of an update service that is not the primary
        /// instance (Mono's named mutexes cannot tell, so it is told).
        /// </summary>
        private static int RunSecondInstance(params string[] args)
        {
            // Compiled once per data folder; later calls reuse the file.
            string exe = Path.Combine(TestEnvironment.Data, "SecondInstance.exe");
            if (!File.Exists(exe))
            {
                // References the build's StructureMap, common library and presentation program, so
                // the source can set up the container as the programs do; the output goes to the
                // exe path.
                CompilerParameters parameters = new CompilerParameters(new[] { "System.dll",
                    Path.Combine(TestEnvironment.Build, "StructureMap.dll"), Path.Combine(TestEnvironment.Build, "PriroRio.Common.dll"),
                    Path.Combine(TestEnvironment.Build, "PriroRio.UpdatePresentation.exe") }, exe, false);
                parameters.GenerateExecutable = true;
                // The generated Main calls StartUpdateService with false, which makes it act as
                // the non-primary instance.
                CompilerResults results = new CSharpCodeProvider().CompileAssemblyFromSource(parameters,
                    "using PriroRio.UpdatePresentation;\n" +
                    "static class SecondInstance { static void Main(string[] args) {\n" +
                    "  StructureMap.ObjectFactory.Initialize(x => x.Scan(s => { s.AssemblyContainingType<PriroRio.Common.UpdateConstants>(); s.AssemblyContainingType<CommandLine>(); }));\n" +
                    "  ICommandLine line = new CommandLine(); line.Parse(args);\n" +
                    "  new UpdateServiceStarterPresenter().StartUpdateService(line, false); } }");
                // A compile error fails here instead of surfacing later as a missing program.
                Assert.Empty(results.Errors);
            }
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", args));
            info.UseShellExecute = false;
            // MONO_PATH lets the program in the data folder load the build's assemblies.
            info.EnvironmentVariables["MONO_PATH"] = TestEnvironment.Build;
            using (Process process = Process.Start(info))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        [Fact]
        public void SecondInstanceShowsItsMessageOrSwitchesTheFirstOnesPage()
        {
            // Driven as a non-primary instance: with no switches it only says the program already
            // runs, and with -checkForUpdates it ends without a dialog.
            using (WizardDriver second = new WizardDriver(false))
            {
                Assert.Contains("already running", WizardDriver.Answer("OK"));
                second.AssertEnds();
            }
            using (WizardDriver second = new WizardDriver(false, "-checkForUpdates"))
                second.AssertEnds();

            // The first instance installed Product A; a second one asks it for the final page.
            TestEnvironment.Unpacked(Path.Combine(UpdateConstants.InstallerCacheDir, "Product A 2.0"), ProductA, "2.0");
            using (WizardDriver first = WizardDriver.Start())
            {
                first.Page<WelcomePageView>();
                // Engine steps in order: system information, check, evaluate, reset downloads,
                // mark A-2.0, download, install; this fills the first instance's history.
                IUpdateEngine engine = ObjectFactory.GetInstance<IUpdateEngine>();
                engine.CollectSystemInformation();
                engine.CheckForUpdates();
                engine.EvaluateUpdates(true);
                engine.ResetDownloads(true);
                // The index of A-2.0 is looked up among GetUpdateCount entries; First throws if it
                // is absent.
                engine.SetInstall(Enumerable.Range(0, engine.GetUpdateCount()).First(i => engine.GetUpdate(i).Id == "A-2.0"));
                engine.Download();
                engine.Install(false);

                // The second process exits with 0, and the first instance then shows its final
                // page, whose history lists Product A as installed.
                Assert.Equal(0, RunSecondInstance("-page", "final"));
                first.Page<FinalDialogPageView>();
                ListView history = (ListView)first.Find("historyList");
                Assert.Equal(new[] { "Product A", "Installed" }, WizardDriver.On(history,
                    () => history.Items[0].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(sub => sub.Text).ToArray()));
            }
        }
    }
}
