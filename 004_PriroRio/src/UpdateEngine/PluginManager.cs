/*
 * Loads update plugin assemblies listed by the plugin registry and keeps the resulting plugin
 * objects. For each entry it loads the assembly under the running assembly's public key, checks
 * its version attribute and looks for a class implementing IUpdatePlugin. It creates an instance
 * and inserts it into a list kept sorted by install order. Plugins already loaded stay in the list
 * when a later entry fails.
 */
namespace PriroRio.UpdateEngine
{
    using System;
    using System.Collections.Generic;
    using StructureMap;
    using PriroRio.Common;

    [PluggableAttribute("Default")]
    public class PluginManager : IPluginManager
    {
        /// <summary>
        /// Kept sorted by GetInstallOrder, ascending, by AddPlugin; the Plugins getter returns this
        /// same list, not a copy.
        /// </summary>
        private List<IUpdatePlugin> m_plugins;
        private IReport m_report;
        private IPluginRegistry m_registry;

        public PluginManager(IPluginRegistry registry, IReport report)
        {
            m_plugins = new List<IUpdatePlugin>();
            m_registry = registry;
            m_report = report;
        }

        public List<IUpdatePlugin> Plugins
        {
            get { return m_plugins; }
        }

        public void ResetPlugins()
        {
            // Replaces the list rather than clearing it, so a caller still holding the old Plugins
            // list keeps its old contents.
            m_plugins = new List<IUpdatePlugin>();
        }

        /// <summary>
        /// Loads the needed plugins for the product.
        /// </summary>
        /// <returns>True if successfully loads required plugins, False if failure.</returns>
        public bool LoadPlugins()
        {
            // Registry entries are processed in order. An assembly that fails the version or type
            // check is skipped, but any exception stops the loop and returns false.
            List<PluginInfo> plugins = m_registry.GetPluginList();
            foreach (PluginInfo info in plugins)
            {
                try
                {
                    System.Reflection.Assembly assembly = LoadPluginFromName(info);

                    // && short-circuits, so the type scan runs only for assemblies whose version
                    // attribute passes.
                    if(IsPluginValid(assembly)
                        && IsPluginType(assembly))
                    {
                        AddPlugin(GetPluginTypeFromAssembly(assembly));
                    }

                }
                catch (BadImageFormatException)
                {
                    // Errors are logged only when statistic reporting is enabled.
                    if(m_report.IsStatisticReportingEnabled)
                        m_report.LogError("UpdateEngine:LoadPlugins", "Unable to load {0}.  Could be unmanaged DLL.", info.Name);
                    return false;
                }
                catch(Exception exc)
                {
                    if(m_report.IsStatisticReportingEnabled)
                        m_report.LogError("UpdateEngine:LoadPlugins", "General exception loading {0}", exc, info.Name);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Creates an instance of the first class, in GetTypes order, that implements
        /// IUpdatePlugin; the class needs a public parameterless constructor for
        /// Activator.CreateInstance.
        /// </summary>
        private static IUpdatePlugin GetPluginTypeFromAssembly(System.Reflection.Assembly assembly)
        {
            foreach(Type pluginType in assembly.GetTypes())
            {
                if(pluginType.IsClass)
                {
                    if(null != pluginType.GetInterface(typeof(IUpdatePlugin).ToString()))
                    {
                        return (IUpdatePlugin)Activator.CreateInstance(pluginType);
                    }
                }
            }

            throw new UpdateServiceException(ErrorType.ConfigError, "Unable to find correct type in plugin", false);
        }

        /// <summary>
        /// Applies the same interface test as GetPluginTypeFromAssembly without creating an
        /// instance.
        /// </summary>
        private static bool IsPluginType(System.Reflection.Assembly assembly)
        {
            foreach(Type pluginType in assembly.GetTypes())
            {
                if(pluginType.IsClass)
                {
                    if(null != pluginType.GetInterface(typeof(IUpdatePlugin).ToString()))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        //this attempts to prevent non-signed assemblies from loading, otherwise could load virus plugin
        private static System.Reflection.Assembly LoadPluginFromName(PluginInfo pluginInfo)
        {
            System.Reflection.AssemblyName pluginName = new System.Reflection.AssemblyName();
            pluginName.CodeBase = pluginInfo.FilePath;
            pluginName.Name = pluginInfo.Name;
            pluginName.Version = pluginInfo.PluginVersion;
            pluginName.CultureInfo = new System.Globalization.CultureInfo("");
            // Setting the executing assembly's public key makes the requested identity require
            // that same key, together with the registry's name and version and the neutral
            // culture.
            pluginName.Flags = System.Reflection.AssemblyNameFlags.PublicKey;
            pluginName.SetPublicKey(System.Reflection.Assembly.GetExecutingAssembly().GetName().GetPublicKey());
            return System.Reflection.Assembly.Load(pluginName);
        }

        private static bool IsPluginValid(System.Reflection.Assembly pluginAssembly)
        {
            foreach (Object attribute in pluginAssembly.GetCustomAttributes(true))
            {
                // Finds the attribute by its ToString text rather than by type. A non-numeric
                // Version string makes Int32.Parse throw, which LoadPlugins treats as a load
                // failure.
                if (attribute.ToString() == "PriroRio.Common.UpdatePluginVersionAttribute")
                {
                    UpdatePluginVersionAttribute pluginAttr = (UpdatePluginVersionAttribute)attribute;
                    // Only plugin version 1 is accepted.
                    if (Int32.Parse(pluginAttr.Version) == 1)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public void AddPlugin(IUpdatePlugin plugin)
        {
            m_plugins.Add(plugin);
            // Re-sorts after every add. List.Sort is not stable, so plugins with equal install
            // order may change places relative to each other.
            m_plugins.Sort(delegate(IUpdatePlugin plugin1, IUpdatePlugin plugin2)
                {
                    return plugin1.GetInstallOrder().CompareTo(plugin2.GetInstallOrder());
                });
        }
    }
}
