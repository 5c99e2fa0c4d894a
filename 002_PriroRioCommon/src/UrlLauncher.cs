using System;
using StructureMap;

namespace PriroRio.Common
{
    /// <summary>
    /// Opens a web page or a local HTML file with the desktop's handler for it.
    /// </summary>
    [Pluggable("Default")]
    public class UrlLauncher : IUrlLauncher
    {
        private readonly ILaunchProcess launcher;

        public UrlLauncher(ILaunchProcess launcher)
        {
            this.launcher = launcher;
        }

        /// <summary>
        /// On Unix the desktop's opener is xdg-open; on Windows the shell opens the URL itself.
        /// </summary>
        public bool LaunchUrl(string url)
        {
            if (Environment.OSVersion.Platform == PlatformID.Unix)
                return launcher.Launch("xdg-open", "\"" + url + "\"", false) != -1;
            return launcher.Launch(url, String.Empty, false) != -1;
        }
    }
}
