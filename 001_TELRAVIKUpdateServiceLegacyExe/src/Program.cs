/*
 * Quotes every argument, joins them with spaces, and passes the result to the update executable
 * whose path the registry-backed context reports.
 */
using System.Linq;
using PriroRio.Common;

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
            IContext ctx = new Context(new RegistryUtils());
            var launcher = new LaunchProcess();
            launcher.Launch(ctx.RegisteredUpdateServiceExe, allArgs, true, false);
        }
    }
}
