/*
 * STAND-IN for the product's installer. It writes the registry values the installer would write,
 * pointing them at the build output this program lies in, so that each program starts from there:
 *
 *   mono build/Registration.exe [dataFolder]
 *
 * The data folder (default: build/data) holds the installer cache, the config file, the toast
 * folder and the report file.
 */
using System;
using System.IO;
using PriroRio.Common;

namespace Registration
{
    static class Program
    {
        static void Main(string[] args)
        {
            string build = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
            string data = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine(build, "data"));
            IRegistryUtils registry = new RegistryUtils();

            // For all users, as the installer writes them.
            registry.SetRegistryKey(true, "Path", build);
            registry.SetRegistryKey(true, "ToasterExe", Path.Combine(build, "PriroRio.ToasterManaged.exe"));
            registry.SetRegistryKey(true, "InstallerCacheDir", Path.Combine(data, "InstallerCache"));

            // For the current user.
            registry.SetRegistryKey(false, "ConfigFile", Path.Combine(data, "config.ini"));
            registry.SetRegistryKey(false, "ToastDir", Path.Combine(data, "Toast"));
            registry.SetRegistryKey(false, "ReportFilePath", Path.Combine(data, "UpdateServiceReport.log"));

            Console.WriteLine("Registered {0} with data in {1}", build, data);
        }
    }
}
