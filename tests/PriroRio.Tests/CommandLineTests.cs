/*
 * Checks how CommandLine.Parse turns an argument array into flags and text values. The first case
 * passes every switch, with the values that turn them on, and checks each property. The second
 * passes the slash form with other values and checks that these read as off and that unset text
 * properties are empty.
 */
using PriroRio.UpdatePresentation;
using Xunit;

namespace PriroRio.Tests
{
    public class CommandLineTests
    {
        [Fact]
        public void ParsesEverySwitchTheStarterReads()
        {
            ICommandLine line = new CommandLine();
            // Some switches read the following argument as their value: YES for -alreadyPresent,
            // and 1 for -silent, -newInstallConfigure and -rebootRequired.
            line.Parse(new[] { "-newInstallAsk", "-newInstall", "-alreadyPresent", "YES", "-silent", "1",
                "-newInstallConfigure", "1", "-newInstallConfigureVerbose", "-rebootRequired", "1",
                "-changeCacheState", "-changeGlobalState", "-checkForUpdates", "-page", "final", "-locale", "de-DE" });
            Assert.True(line.IsNewInstallAsk);
            Assert.True(line.IsNewInstall);
            Assert.True(line.IsUpdateServiceDetected);
            Assert.True(line.IsSilent);
            Assert.True(line.IsNewInstallConfigure);
            Assert.True(line.IsNewInstallConfigureSet);
            Assert.True(line.IsNewInstallConfigureVerbose);
            Assert.True(line.IsRebootRequired);
            Assert.True(line.IsCacheChange);
            Assert.True(line.IsCommandLineDisable);
            Assert.True(line.IsCheckForUpdates);
            Assert.Equal("final", line.Page);
            Assert.Equal("de-DE", line.Locale);
            // Only -newInstall, with a leading space, comes back from GetNewInstallCommands,
            // though other switches were given as well.
            Assert.Equal(" -newInstall", line.GetNewInstallCommands);
        }

        [Fact]
        public void SwitchesWithOtherValuesOrAbsentAreOff()
        {
            ICommandLine line = new CommandLine();
            // Slashes are accepted in place of dashes.
            line.Parse(new[] { "/alreadyPresent", "NO", "/silent", "0", "/newInstallConfigure", "0", "/rebootRequired", "0" });
            Assert.False(line.IsUpdateServiceDetected);
            Assert.False(line.IsSilent);
            // The switch alone turns IsNewInstallConfigure on; the value 0 leaves
            // IsNewInstallConfigureSet off.
            Assert.True(line.IsNewInstallConfigure);
            Assert.False(line.IsNewInstallConfigureSet);
            Assert.False(line.IsRebootRequired);
            Assert.False(line.IsNewInstallAsk);
            Assert.False(line.IsCheckForUpdates);
            Assert.Equal(string.Empty, line.Page);
            Assert.Equal(string.Empty, line.Locale);
        }
    }
}
