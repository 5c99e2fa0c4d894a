/*
 * Runs the legacy launcher with UpdateServiceExe pointed at a script that appends each argument it
 * receives, in brackets, to a file. The quoted "a b" must arrive as one argument, and -page and
 * display as two more.
 */
using System.IO;
using Xunit;

namespace PriroRio.Tests
{
    public class LegacyLauncherTests
    {
        [Fact]
        public void ForwardsEachArgumentQuotedToTheRegisteredUpdateService()
        {
            TestEnvironment.Init();
            string output = Path.Combine(TestEnvironment.Data, "forwarded.txt");
            string script = TestEnvironment.WriteScript("printargs.sh", "for a in \"$@\"; do echo \"[$a]\" >> '" + output + "'; done");
            string registered = TestEnvironment.Registry.GetRegistryKey(true, "UpdateServiceExe", "");
            TestEnvironment.Registry.SetRegistryKey(true, "UpdateServiceExe", script);
            try
            {
                Assert.Equal(0, TestEnvironment.RunMono("TELRAVIK.UpdateService.LegacyExe.exe", "\"a b\" -page display"));
            }
            finally
            {
                // Restored in finally, so a failing run leaves the registered executable as other
                // tests expect it.
                TestEnvironment.Registry.SetRegistryKey(true, "UpdateServiceExe", registered);
            }
            Assert.Equal(new[] { "[a b]", "[-page]", "[display]" }, File.ReadAllLines(output));
        }
    }
}
