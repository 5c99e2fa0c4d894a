using System.Collections.Generic;
using StructureMap;

namespace PriroRio.Common
{
    /// <summary>
    /// Interface that abstracts calls to the licensing libraries
    /// </summary>
    [PluginFamily("Default")]
    public interface ILicensingLibraries
    {

        RemoteAdminModes UpdateServiceRemoteEnabled();
        string ActivateSerialNumbers(List<string> serialNumbers);
    }
}
