/*
 * Tests that UpdateConstants keeps its settings in the registry, that UpdateConfig persists values
 * for later instances reading the same file, and that UpdateOptions applies its defaults, hour
 * range and stored version check. The registry is shared by all tests, so the test that deletes
 * values writes them back in a finally block. Tests that touch the config first point it at a new
 * file with UseFreshConfig.
 */
using System;
using System.IO;
using Microsoft.Win32;
using PriroRio.Common;
using Xunit;

namespace PriroRio.Tests
{
    public class SettingsTests
    {
        public SettingsTests()
        {
            TestEnvironment.Init();
        }

        /// <summary>
        /// Opens the current user's key for writing and removes the value; the false argument makes
        /// a missing value no error, so deleting twice is harmless.
        /// </summary>
        private static void DeleteUserValue(string name)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\TELRAVIK\Update Service", true))
                key.DeleteValue(name, false);
        }

        [Fact]
        public void AbsentToastDirectoryAndConfigFileGetTheirDefaultsWrittenBack()
        {
            // Saved before the deletes so the finally block can restore them whatever the
            // assertions do.
            string toastDir = UpdateConstants.ToastDirectory;
            string configFile = UpdateConstants.ConfigFile;
            try
            {
                DeleteUserValue("ToastDir");
                DeleteUserValue("ConfigFile");
                // After the delete, reading ToastDir through the registry helper throws
                // ArgumentException, which shows the value is really gone before the default is
                // taken.
                Assert.Throws<ArgumentException>(() => TestEnvironment.Registry.GetRegistryKey(false, "ToastDir", null));

                string appData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                // With the value absent the constant yields a path under local application data,
                // and the two asserts after the next show that default was written back to the
                // registry.
                Assert.StartsWith(appData, UpdateConstants.ToastDirectory);
                Assert.StartsWith(appData, UpdateConstants.ConfigFile);
                Assert.Equal(UpdateConstants.ToastDirectory, TestEnvironment.Registry.GetRegistryKey(false, "ToastDir", null));
                Assert.Equal(UpdateConstants.ConfigFile, TestEnvironment.Registry.GetRegistryKey(false, "ConfigFile", null));
            }
            finally
            {
                TestEnvironment.Registry.SetRegistryKey(false, "ToastDir", toastDir);
                TestEnvironment.Registry.SetRegistryKey(false, "ConfigFile", configFile);
            }
        }

        [Fact]
        public void SettingsAreReadAndWrittenThroughTheRegistry()
        {
            // Both come from what registration wrote for TestEnvironment's Data and Build folders.
            Assert.Equal(Path.Combine(TestEnvironment.Data, "InstallerCache"), UpdateConstants.InstallerCacheDir);
            Assert.Equal(TestEnvironment.Build, UpdateConstants.UpdateServicePath);

            // The value read back matches what was set, and UpdateServiceAccessMode.IsEnabled
            // follows it: disable true gives false.
            UpdateConstants.LocalAdminDisable = true;
            Assert.True(UpdateConstants.LocalAdminDisable);
            Assert.False(new UpdateServiceAccessMode().IsEnabled());
            UpdateConstants.LocalAdminDisable = false;
            Assert.True(new UpdateServiceAccessMode().IsEnabled());

            // AdminDisable is a string: "Server" maps to SiteAdminModes.AskServer and "True" to
            // Disabled.
            TestEnvironment.Registry.SetRegistryKey(true, "AdminDisable", "Server");
            Assert.Equal(SiteAdminModes.AskServer, UpdateConstants.SiteAdminDisable);
            TestEnvironment.Registry.SetRegistryKey(true, "AdminDisable", "True");
            Assert.Equal(SiteAdminModes.Disabled, UpdateConstants.SiteAdminDisable);
            // Put back to "False" so later tests see the site switch as TestEnvironment set it.
            TestEnvironment.Registry.SetRegistryKey(true, "AdminDisable", "False");
        }

        [Fact]
        public void UpdateConfigKeepsValuesDatesKeysAndRemovalsAcrossInstances()
        {
            TestEnvironment.UseFreshConfig();
            DateTime checkDate = new DateTime(2026, 3, 4, 5, 6, 7);
            // Each UpdateConfig reads the file named by the ConfigFile setting, so the second and
            // third instances see only what was written to it.
            IUpdateConfig first = new UpdateConfig();
            // The date is stored as its Ticks and read back by GetDateTime as the same DateTime.
            first.SetObject(UpdateConfig.ActionsHistorySection, "LastCheckDate", checkDate.Ticks);
            first.SetObject(UpdateConfig.DisplayedUpdatesSection, "update-1", true);
            first.SetObject(UpdateConfig.DisplayedUpdatesSection, "update-2", false);
            first.SetObject(UpdateConfig.UpdateOptionsSection, "ScheduleHour", 7);

            IUpdateConfig second = new UpdateConfig();
            Assert.Equal(checkDate, second.GetDateTime(UpdateConfig.ActionsHistorySection, "LastCheckDate", DateTime.MinValue, true));
            Assert.True(second.GetBool(UpdateConfig.DisplayedUpdatesSection, "update-1", false, true));
            Assert.Equal(7, second.GetInt(UpdateConfig.UpdateOptionsSection, "ScheduleHour", 0, true));
            // The keys come back in the order written, including update-2, whose value is false.
            Assert.Equal(new[] { "update-1", "update-2" }, second.GetKeys(UpdateConfig.DisplayedUpdatesSection, true));

            second.RemoveObject(UpdateConfig.DisplayedUpdatesSection, "update-1");
            IUpdateConfig third = new UpdateConfig();
            Assert.False(third.ContainsKey(UpdateConfig.DisplayedUpdatesSection, "update-1"));
            // With false as the last argument a missing key gives the default back; with true, as
            // the next line shows, it throws ArgumentException.
            Assert.False(third.GetBool(UpdateConfig.DisplayedUpdatesSection, "update-1", false, false));
            Assert.Throws<ArgumentException>(() => third.GetInt(UpdateConfig.DisplayedUpdatesSection, "update-1", 0, true));
            // An unknown section gives an empty key list instead of throwing.
            Assert.Empty(third.GetKeys("NoSuchSection", false));
        }

        [Fact]
        public void UpdateOptionsDefaultsHourRangeAndStoredVersion()
        {
            TestEnvironment.UseFreshConfig();
            // Over a fresh config these are the defaults: no scheduled checking, today's weekday,
            // Critical selection and toasts for warnings.
            IUpdateOptions options = StructureMap.ObjectFactory.GetInstance<IUpdateOptions>();
            Assert.False(options.ScheduledChecking);
            Assert.Equal((OptionsScheduleDays)DateTime.Now.DayOfWeek, options.ScheduleDay);
            Assert.Equal(OptionsUpdateSelection.Critical, options.UpdateSelection);
            Assert.True(options.ToastWarningUpdates);
            // Creating the options wrote Version 1 into the options section.
            Assert.Equal(1, new UpdateConfig().GetInt(UpdateConfig.UpdateOptionsSection, "Version", 0, true));

            // Hours 0 to 23 are accepted; 24 and -1 throw and leave the last good value, 0.
            options.ScheduleHour = 23;
            options.ScheduleHour = 0;
            Assert.ThrowsAny<Exception>(() => options.ScheduleHour = 24);
            Assert.ThrowsAny<Exception>(() => options.ScheduleHour = -1);
            Assert.Equal(0, options.ScheduleHour);

            // A stored Version of 2 makes the UpdateOptions constructor throw.
            new UpdateConfig().SetObject(UpdateConfig.UpdateOptionsSection, "Version", 2);
            Assert.ThrowsAny<Exception>(() => new UpdateOptions(new UpdateConfig()));
        }
    }
}
