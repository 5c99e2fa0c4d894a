/*
 * STAND-IN for the product's installer. It writes the registry values the installer would write,
 * pointing them at the build output this program lies in, so that each program starts from there:
 *
 *   mono build/Registration.exe [dataFolder]
 *
 * The data folder (default: build/data) holds the installer cache, the launch-condition evaluator,
 * the config file, the toast folder and the report file. The update plug-ins of the build are
 * registered with the version of their assembly.
 */
using System;
using System.IO;
using System.Reflection;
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
            registry.SetRegistryKey(true, "UpdateServiceExe", Path.Combine(build, "PriroRio.UpdatePresentation.exe"));
            registry.SetRegistryKey(true, "UpdateUpdaterExe", Path.Combine(build, "SelfUpdater.exe"));
            registry.SetRegistryKey(true, "BGServiceExe", Path.Combine(build, "TaskRunner.exe"));
            registry.SetRegistryKey(true, "ToasterExe", Path.Combine(build, "PriroRio.ToasterManaged.exe"));
            registry.SetRegistryKey(true, "InstallerCacheDir", Path.Combine(data, "InstallerCache"));
            registry.SetRegistryKey(true, RegistryUtils.USRegKeys.MetaSuiteKey, "SetupExePath", Path.Combine(build, "MetaSuite.exe"));
            registry.SetRegistryKey(true, "LaunchConditionsDir", Path.Combine(data, "LaunchConditions"));
            registry.SetRegistryKey(true, "LaunchConditionsVersion", "1.0");
            foreach (string plugin in new[] { "PriroRio.UpdatePluginLaunchConditions", "PriroRio.UpdatePluginMSI" })
            {
                string file = Path.Combine(build, plugin + ".dll");
                RegistryUtils.USRegKeys plugins = RegistryUtils.USRegKeys.Plugins;
                registry.SetRegistrySubKey(true, plugins, plugin, "Version", AssemblyName.GetAssemblyName(file).Version.ToString());
                registry.SetRegistrySubKey(true, plugins, plugin, "Path", file);
            }

            // For the current user.
            registry.SetRegistryKey(false, "LaunchConditionsDir", Path.Combine(data, "LaunchConditions"));
            registry.SetRegistryKey(false, "ConfigFile", Path.Combine(data, "config.ini"));
            registry.SetRegistryKey(false, "ToastDir", Path.Combine(data, "Toast"));
            registry.SetRegistryKey(false, "ReportFilePath", Path.Combine(data, "UpdateServiceReport.log"));

            Console.WriteLine("Registered {0} with data in {1}", build, data);
        }
    }
}
