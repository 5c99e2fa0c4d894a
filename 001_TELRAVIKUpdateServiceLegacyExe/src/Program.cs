/*
 * Quotes every argument, joins them with spaces, and passes the result to the update executable
 * whose path the registry-backed context reports.
 */
using System.Linq;

namespace TELRAVIK.UpdateService.LegacyExe
{
    static class Program
    {
        [System.STAThread]
        internal static void Main(string[] args)
        {
            // For example, arguments a b and c become "a b" "c"; with no arguments this gives an
            // empty string.
            var allArgs = string.Join(" ", args.Select(a => "\"" + a + "\""));
            TELRAVIK.UpdateService.Common.IContext ctx = new TELRAVIK.UpdateService.Common.Context(new TELRAVIK.UpdateService.Common.RegistryUtils());
            var launcher = new TELRAVIK.UpdateService.Common.LaunchProcess();
            launcher.Launch(ctx.RegisteredUpdateServiceExe, allArgs, true, false, true, true);
        }
    }
}
