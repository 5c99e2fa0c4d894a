using System;
using System.IO;
using Nini.Config;

namespace PriroRio.Common
{
	/// <summary>
	/// Helpers to read information from installation media.
	/// </summary>
	public class InstallerInformation
	{

        /// <summary>
        /// Given a path to a installer media,  determine the name of the Init Exe.
        /// </summary>
        /// <param name="path">Path to installation media to search.</param>
        /// <returns>Name of installation executable.</returns>
        public static string GetSetupExe(string path)
        {
            IConfigSource src = GetNIDistId(path);
            return Path.Combine(path, src.Configs["Volume Id"].GetString("ExePath"));
        }

        /// <summary>
        /// Determine the file name of the Ini file in case we are not running setup.exe
        /// and instead are running setup_1000.exe or another ARCH executable.
        /// </summary>
        /// <param name="path">Path to installation media</param>
        /// <returns>Name of the Initialization file for setup.</returns>
        public static string GetSetupIni(string path)
        {
            string exe = InstallerInformation.GetSetupExe(path);
            string fullExe = Path.GetFullPath(exe);
            return String.Format("{0}{1}{2}.ini",
                                 fullExe.Substring(0,
                                                   fullExe.LastIndexOf(Path.DirectorySeparatorChar)),
                                 Path.DirectorySeparatorChar, Path.GetFileNameWithoutExtension(exe));
        }

        /// <summary>
        /// Determine the replacement updateinfo.xml file from the NIDist.id file of installation media
        /// </summary>
        /// <param name="path">Path to root of installation media</param>
        /// <returns>Full path to the updateinfo.xml file</returns>
        public static string GetUpdateInfoXml(string path)
        {
            IConfigSource src = GetNIDistId(path);
            if (src.Configs["Volume Id"].Contains("UpdateInfoFile"))
                return Path.Combine(path, src.Configs["Volume Id"].GetString("UpdateInfoFile"));
            throw new Exception("Unable to find Update Info XML");
        }

        public static IConfigSource GetNIDistId(string path)
        {
            string nidistFile = Path.Combine(path, "nidist.id");
            if (File.Exists(nidistFile))
                return new IniConfigSource(nidistFile);
            throw new ArgumentException(String.Format("Unable to locate nidist.id in: {0}", path));
        }
	}
}
