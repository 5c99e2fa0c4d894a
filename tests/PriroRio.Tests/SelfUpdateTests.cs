/*
 * Tests that a newer update service offered by the server is dealt with before ordinary updates,
 * whether the check runs in the wizard or silently. Each test starts with a fresh config file, a
 * products file listing only Product A 1.0, a new UpdateServer, the local disable off and no toast
 * folder. Dispose stops the server and turns the disable off again. ServiceOnServer sets what the
 * server answers. ServiceRecordedAt polls the products file for the service's line, since the
 * install finishes outside the test's own flow.
 */
using System;
using System.IO;
using System.Linq;
using PriroRio.Common;
using PriroRio.UpdatePresentation;
using Xunit;

namespace PriroRio.Tests
{
    /// <summary>
    /// A newer update service on the server: the checks hand over to the self-updater stand-in.
    /// </summary>
    public class SelfUpdateTests : IDisposable
    {
        /// <summary>
        /// Used both in the products file line and in the server record, so the server's 2.0 counts
        /// as an update of the installed product.
        /// </summary>
        const string ProductA = "{AAAAAAAA-0000-0000-0000-00000000000A}";

        private readonly UpdateServer server;
        /// <summary>
        /// Path returned by InstalledProducts; the tests read it to see whether the service got
        /// recorded as installed.
        /// </summary>
        private readonly string products;

        public SelfUpdateTests()
        {
            TestEnvironment.Init();
            TestEnvironment.UseFreshConfig();
            // The switch is static and shared between tests;
            // WithTheServiceDisabledTellsOfTheNewerServiceThenCloses sets it, and Dispose puts it
            // back.
            UpdateConstants.LocalAdminDisable = false;
            products = TestEnvironment.InstalledProducts("{P-A} | 1.0 | Product A | " + ProductA + " | 1.0");
            server = new UpdateServer();
            // ToastTexts reads every toast in this folder, so toasts left by earlier tests would
            // be counted.
            if (Directory.Exists(UpdateConstants.ToastDirectory))
                Directory.Delete(UpdateConstants.ToastDirectory, true);
        }

        public void Dispose()
        {
            server.Dispose();
            UpdateConstants.LocalAdminDisable = false;
        }

        /// <summary>The server offers the update service at the version, and Product A 2.0.</summary>
        private void ServiceOnServer(string version)
        {
            // The first record carries UpdateConstants.UpdateServiceUPC, so its version is weighed
            // against the service itself; Product A 2.0 is the ordinary update reached once the
            // service question is settled.
            server.Answer(0,
                server.Record("US-" + version, "Update Service", UpdateConstants.UpdateServiceUPC, version, "0.5", "us.zip", "x"),
                server.Record("A-2.0", "Product A", ProductA, "2.0", "0.5", "a.zip", "x", true));
        }

        private bool ServiceRecordedAt(string version)
        {
            // Polls up to 100 times at 100 ms, about ten seconds, for the UPC followed by " | "
            // and the version, e.g. "... | 2.0"; it stops early on a match.
            for (int i = 0; i < 100 && !File.ReadAllText(products).Contains(UpdateConstants.UpdateServiceUPC + " | " + version); i++)
                System.Threading.Thread.Sleep(100);
            // One last read decides the result, so a match found on the final wait still counts.
            return File.ReadAllText(products).Contains(UpdateConstants.UpdateServiceUPC + " | " + version);
        }

        [Fact]
        public void WizardAsksToUpdateTheServiceAndHandsOverOrCloses()
        {
            ServiceOnServer("2.0");
            using (WizardDriver wizard = WizardDriver.Start("-page", "checking"))
            {
                // No to the question about the newer service must end the wizard without
                // installing, as the products file check below shows.
                Assert.Contains("newer Update Service", WizardDriver.Answer("No"));
                wizard.AssertEnds();
            }
            Assert.DoesNotContain(UpdateConstants.UpdateServiceUPC, File.ReadAllText(products));

            using (WizardDriver wizard = WizardDriver.Start("-page", "checking"))
            {
                // Yes hands over to the self-update and the wizard ends; the service appears in
                // the products file only after the polling in ServiceRecordedAt.
                WizardDriver.Answer("Yes");
                wizard.AssertEnds();
            }
            Assert.True(ServiceRecordedAt("2.0"));

            // Installed now: the check goes on to the list.
            using (WizardDriver wizard = WizardDriver.Start("-page", "checking"))
                wizard.Page<ListOfUpdatesPageView>();
        }

        [Fact]
        public void WithTheServiceDisabledTellsOfTheNewerServiceThenCloses()
        {
            ServiceOnServer("2.0");
            // With the local disable on, the wizard only says the service is disabled and closes,
            // and no self-update runs.
            UpdateConstants.LocalAdminDisable = true;
            using (WizardDriver wizard = WizardDriver.Start("-page", "checking"))
            {
                Assert.Contains("disabled", WizardDriver.Answer("OK"));
                wizard.AssertEnds();
            }
            Assert.DoesNotContain(UpdateConstants.UpdateServiceUPC, File.ReadAllText(products));
        }

        [Fact]
        public void SilentCheckToastsTheNewerServiceInsteadOfChecking()
        {
            ServiceOnServer("2.0");
            // The silent check shows no page; the toast folder is its only output read here.
            using (WizardDriver service = WizardDriver.Start("-checkForUpdates"))
                service.AssertEnds();
            Assert.Equal(new[] { "A newer Update Service is available." }, TestEnvironment.ToastTexts());

            // Not newer than the running service: the check goes on.
            Directory.Delete(UpdateConstants.ToastDirectory, true);
            // 1.1 does not count as newer, so the run goes on to Product A 2.0 and toasts one new
            // update.
            ServiceOnServer("1.1");
            using (WizardDriver service = WizardDriver.Start("-checkForUpdates"))
                service.AssertEnds();
            Assert.Equal(new[] { "1 new updates are available." }, TestEnvironment.ToastTexts());
        }
    }
}
