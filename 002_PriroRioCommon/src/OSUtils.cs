using System;
using System.Security.Principal;

namespace PriroRio.Common
{
    /// <summary>
    /// Operating system queries.
    /// </summary>
    public static class OSUtils
    {
        public enum OSList
        {
            Other,
            XP,
            Vista
        }

        /// <summary>
        /// Vista stands for every Windows with user account control (version 6 and later).
        /// </summary>
        public static OSList GetCurrentOS()
        {
            OperatingSystem os = Environment.OSVersion;
            if (os.Platform != PlatformID.Win32NT)
                return OSList.Other;
            return os.Version.Major >= 6 ? OSList.Vista : OSList.XP;
        }

        /// <summary>
        /// Whether this process runs with administrator rights.
        /// </summary>
        public static bool IsElevated()
        {
            WindowsPrincipal principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }
    }
}
