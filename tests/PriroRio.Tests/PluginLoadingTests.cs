/*
 * Checks which assemblies PluginManager accepts as plug-ins from the plug-ins registry key: the
 * built base assembly, signed with the engine's key, and one compiled here with a freshly made
 * key. LoadWith registers a name's Version and Path, builds a manager over a PluginRegistry and a
 * Report, and loads. It deletes the subkey in finally, so each test leaves the registry as it
 * found it.
 */
using System.CodeDom.Compiler;
using System.IO;
using System.Security.Cryptography;
using Microsoft.CSharp;
using PriroRio.Common;
using PriroRio.UpdateEngine;
using Xunit;

namespace PriroRio.Tests
{
    public class PluginLoadingTests
    {
        private static readonly RegistryUtils.USRegKeys Plugins = RegistryUtils.USRegKeys.Plugins;

        private static bool LoadWith(string name, string file, string version, out IPluginManager manager)
        {
            TestEnvironment.Registry.SetRegistrySubKey(true, Plugins, name, "Version", version);
            TestEnvironment.Registry.SetRegistrySubKey(true, Plugins, name, "Path", file);
            try
            {
                manager = new PluginManager(new PluginRegistry(TestEnvironment.Registry), new Report());
                // The manager is handed out even when loading fails, so callers can inspect which
                // plug-ins did load. LoadPlugins returns true when the unversioned base class is
                // merely skipped, but false for the assembly with another key.
                return manager.LoadPlugins();
            }
            finally
            {
                TestEnvironment.Registry.DeleteSubKey(true, Plugins, name);
            }
        }

        [Fact]
        public void LoadsTheSignedPluginsAndSkipsOneWithoutTheVersionAttribute()
        {
            TestEnvironment.Init();
            IPluginManager manager;
            // The plug-in base holds an IUpdatePlugin class and the engine's key, but no version attribute.
            Assert.True(LoadWith("PriroRio.UpdatePluginBase", Path.Combine(TestEnvironment.Build, "PriroRio.UpdatePluginBase.dll"), "1.1.0.0", out manager));
            Assert.Contains(manager.Plugins, plugin => plugin.GetUpdateMethod() == "LaunchConditions");
            // The base class itself reports Base as its update method and is left out.
            Assert.DoesNotContain(manager.Plugins, plugin => plugin.GetUpdateMethod() == "Base");
        }

        [Fact]
        public void RefusesAPluginWithAnotherKey()
        {
            TestEnvironment.Init();
            string folder = Path.Combine(TestEnvironment.Data, "otherkey");
            Directory.CreateDirectory(folder);
            string key = Path.Combine(folder, "other.snk");
            // A new 1024-bit RSA key pair, private part included, becomes the key file, so the
            // compiled assembly is signed, but not with the engine's key.
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(1024))
                File.WriteAllBytes(key, rsa.ExportCspBlob(true));

            CompilerParameters parameters = new CompilerParameters(new[] {
                Path.Combine(TestEnvironment.Build, "PriroRio.Common.dll"), Path.Combine(TestEnvironment.Build, "PriroRio.UpdatePluginBase.dll") },
                Path.Combine(folder, "OtherKeyPlugin.dll"));
            // The keyfile option signs the output with that key.
            parameters.CompilerOptions = "/keyfile:\"" + key + "\"";
            // The source carries the UpdatePluginVersion attribute and derives from
            // UpdatePluginBase, so its key is the only difference from a loadable plug-in.
            CompilerResults results = new CSharpCodeProvider().CompileAssemblyFromSource(parameters,
                "[assembly: PriroRio.Common.UpdatePluginVersion(\"1\")]\n" +
                "public class OtherKeyPlugin : PriroRio.UpdatePluginBase.UpdatePluginBase { public override string GetUpdateMethod() { return \"Other\"; } }");
            Assert.Empty(results.Errors);

            IPluginManager manager;
            Assert.False(LoadWith("OtherKeyPlugin", results.PathToAssembly, "0.0.0.0", out manager));
            Assert.DoesNotContain(manager.Plugins, plugin => plugin.GetUpdateMethod() == "Other");
        }
    }
}
