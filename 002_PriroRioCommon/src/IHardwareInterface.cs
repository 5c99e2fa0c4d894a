using StructureMap;

namespace PriroRio.Common
{
    [PluginFamily("Default")]
    public interface IHardwareInterface
    {
        /// <summary>
        /// Determines if specified PNP ID string is present in the system
        /// </summary>
        /// <param name="pnpString">Searched PNP. Input can have wildcards, identified by *</param>
        /// <returns>True if found, false if not.</returns>
        bool IsHardwarePresent(string pnpString);
    }
}
