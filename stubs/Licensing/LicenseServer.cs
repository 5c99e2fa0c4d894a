/*
 * STAND-IN for the licensing library that LicensingLibraries calls, and for the licence server
 * behind it, which cannot be had here. The server always refuses: no serial number is ever
 * activated, and the remote administration query never gets an answer.
 */
using System.Collections.Generic;

namespace TELRAVIK.Licensing
{
    public static class LicenseServer
    {
        /// <summary>
        /// Asks the licence server to activate the serial numbers; returns the server's answer.
        /// </summary>
        public static string Activate(List<string> serialNumbers)
        {
            return "Activation refused: " + string.Join(", ", serialNumbers.ToArray());
        }

        /// <summary>
        /// Asks the licence server whether remote administration enables the update service.
        /// Returns false when the server gives no answer.
        /// </summary>
        public static bool QueryUpdateServiceRemoteEnabled(out bool enabled)
        {
            enabled = false;
            return false;
        }
    }
}
