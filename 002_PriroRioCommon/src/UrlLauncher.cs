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

        public bool LaunchUrl(string url)
        {
            return launcher.Launch(url, String.Empty, false) != -1;
        }
    }
}
