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
            PriroRio.Common.IContext ctx = new PriroRio.Common.Context(new PriroRio.Common.RegistryUtils());
            var launcher = new PriroRio.Common.LaunchProcess();
            launcher.Launch(ctx.RegisteredUpdateServiceExe, allArgs, true, false);
        }
    }
}
