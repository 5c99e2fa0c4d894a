/*
 * Implements the licensing interface by forwarding each call to LicenseServer.
 */
using System.Collections.Generic;
using TELRAVIK.Licensing;
using StructureMap;

namespace PriroRio.Common
{
    [Pluggable("Default")]
    public partial class LicensingLibraries : ILicensingLibraries
    {
        public RemoteAdminModes UpdateServiceRemoteEnabled()
        {
            bool enabled;
            // A false return means the query itself failed, so enabled is ignored and ServerDown
            // is reported instead of Disabled.
            if (!LicenseServer.QueryUpdateServiceRemoteEnabled(out enabled))
                return RemoteAdminModes.ServerDown;
            return enabled ? RemoteAdminModes.Enabled : RemoteAdminModes.Disabled;
        }

        public string ActivateSerialNumbers(List<string> serialNumbers)
        {
            return LicenseServer.Activate(serialNumbers);
        }
    }

}
