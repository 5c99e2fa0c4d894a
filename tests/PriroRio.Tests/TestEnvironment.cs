using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PriroRio.Common;
using StructureMap;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PriroRio.Tests
{
    /// <summary>
    /// Registers the build output into a fresh data folder, as a user does with the registration
    /// stand-in, and sets StructureMap up over the product assemblies, as the programs do.
    /// </summary>
    public static class TestEnvironment
    {
        public static string Build { get; private set; }
        public static string Data { get; private set; }
        public static readonly IRegistryUtils Registry = new RegistryUtils();

        static TestEnvironment()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "PriroRio.snk")))
                dir = Path.GetDirectoryName(dir);
            Build = Path.Combine(dir, "build");
            Data = Path.Combine(Path.GetTempPath(), "PriroRioTests-" + Guid.NewGuid().ToString("N"));

            Assert.Equal(0, RunMono("Registration.exe", "\"" + Data + "\""));
            Registry.SetRegistryKey(false, "FileReporting", true);
            Registry.SetRegistryKey(false, "PipelineReporting", false);

            // The desktop's opener records what it is asked to open.
            string bin = Path.Combine(Data, "bin");
            Directory.CreateDirectory(bin);
            WriteScript("bin/xdg-open", "echo \"$1\" >> '" + Opened + "'");
            Environment.SetEnvironmentVariable("PATH", bin + ":" + Environment.GetEnvironmentVariable("PATH"));

            ResetContainer();
            // The switches the tests turn, as a fresh install has them.
            UpdateConstants.InstallerCacheEnabled = true;
            UpdateConstants.LocalAdminDisable = false;
            Registry.SetRegistryKey(true, "AdminDisable", "False");
            // No background runner, unless a test starts it: it would run the toaster for every toast.
            Registry.SetRegistryKey(true, "BGServiceExe", "/bin/true");
        }

        /// <summary>The pages the desktop's opener was asked to open, one a line.</summary>
        public static string Opened
        {
            get { return Path.Combine(Data, "opened.txt"); }
        }

        /// <summary>Sets StructureMap up afresh over the product assemblies, as a program start does.</summary>
        public static void ResetContainer()
        {
            ObjectFactory.Initialize(x => x.Scan(s =>
            {
                s.AssemblyContainingType<UpdateConstants>();
                s.AssemblyContainingType<IUpdateEngine>();
                s.AssemblyContainingType<PriroRio.UpdatePresentation.CommandLine>();
            }));
        }

        public static void Init() { }

        /// <summary>Runs a program of the build folder under Mono and waits for it.</summary>
        public static int RunMono(string exe, string arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(Build, exe) + "\" " + arguments);
            info.UseShellExecute = false;
            using (Process process = Process.Start(info))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        /// <summary>Empties the installer cache, where updates are unpacked.</summary>
        public static void ClearInstallerCache()
        {
            if (Directory.Exists(UpdateConstants.InstallerCacheDir))
                Directory.Delete(UpdateConstants.InstallerCacheDir, true);
        }

        /// <summary>Points the config file setting at a new, empty file.</summary>
        public static string UseFreshConfig()
        {
            string file = Path.Combine(Data, Guid.NewGuid().ToString("N") + ".ini");
            Registry.SetRegistryKey(false, "ConfigFile", file);
            return file;
        }

        /// <summary>The report file the programs' report writes to.</summary>
        public static string ReportFile
        {
            get { return Path.Combine(Data, "UpdateServiceReport.log"); }
        }

        /// <summary>Points the installed-products stand-in at a new file with these lines.</summary>
        public static string InstalledProducts(params string[] lines)
        {
            string file = Path.Combine(Data, "products-" + Guid.NewGuid().ToString("N") + ".txt");
            Directory.CreateDirectory(Data);
            File.WriteAllLines(file, lines);
            Environment.SetEnvironmentVariable("PRIRORIO_INSTALLED_PRODUCTS", file);
            return file;
        }

        /// <summary>The texts of the toasts in the toast folder.</summary>
        public static string[] ToastTexts()
        {
            if (!Directory.Exists(UpdateConstants.ToastDirectory))
                return new string[0];
            return Directory.GetFiles(UpdateConstants.ToastDirectory, ToastData.Prefix + "*" + ToastData.Suffix)
                .Select(file => new ToastData(file).Text).OrderBy(text => text).ToArray();
        }

        /// <summary>Puts an unpacked installer of the product (none when null) at the version into the folder.</summary>
        public static void Unpacked(string folder, string productCode, string version)
        {
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "nidist.id"), "[Volume Id]\nUpdateInfoFile=updateinfo.xml\n");
            File.WriteAllText(Path.Combine(folder, "updateinfo.xml"),
                "<updateInfo><server version=\"1.0\">" + (productCode == null ? "" : "<UPC version=\"" + version + "\">" + productCode + "</UPC>") +
                "</server><client version=\"1.0\"><installDirectory>NIDIR</installDirectory></client></updateInfo>");
        }

        /// <summary>Writes an executable shell script into the data folder.</summary>
        public static string WriteScript(string name, string body)
        {
            string path = Path.Combine(Data, name);
            Directory.CreateDirectory(Data);
            File.WriteAllText(path, "#!/bin/sh\n" + body + "\n");
            Process.Start("chmod", "+x \"" + path + "\"").WaitForExit();
            return path;
        }
    }
}
