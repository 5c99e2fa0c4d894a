/*
 * Stores and resolves launch-condition settings through the registry wrapper obtained from
 * StructureMap's ObjectFactory. Values are read from two registry scopes selected by the boolean
 * flag. The version getter returns the higher of the two, the read directory follows whichever
 * scope holds the newer version, and writes always go to the false scope. WritePath creates and
 * records a default directory on first use.
 */
using System;
using Microsoft.Win32;
using System.IO;
using StructureMap;

namespace PriroRio.Common
{
    public class LaunchConditionEvaluationMSI
    {
        public static Version Version
        {
            get
            {
                return LaunchConditionVersion();
            }
            set
            {
                SaveLaunchConditionsVersion(value);
            }
        }

        public static string WritePath
        {
            get
            {
                return LaunchConditionWritePath();
            }
        }

        public static string MSIPath
        {
            get
            {
                // A fixed module file name inside the directory chosen by
                // LaunchConditionReadDirectory.
                return Path.Combine(LaunchConditionReadDirectory(), "niMetaUtils.msm");
            }
        }

        static string LaunchConditionReadDirectory()
        {
            IRegistryUtils _regUtils = ObjectFactory.GetInstance<IRegistryUtils>();
            // Example: "1.2" under true and "1.5" under false reads the false scope; equal
            // versions or a failed read fall back to the true scope.
            if (LaunchConditionVersion(true) < LaunchConditionVersion(false))
                try
                {
                    return _regUtils.GetRegistryKey(false, RegistryUtils.USRegKeys.UpdateService, "LaunchConditionsDir", null);
                }
                catch { }
            return _regUtils.GetRegistryKey(true, RegistryUtils.USRegKeys.UpdateService, "LaunchConditionsDir", null);
        }

        static string LaunchConditionWritePath()
        {
            IRegistryUtils _regUtils = ObjectFactory.GetInstance<IRegistryUtils>();
            // The String.Empty default means a missing value falls into the branch below.
            string path = _regUtils.GetRegistryKey(false, RegistryUtils.USRegKeys.UpdateService, "LaunchConditionsDir", String.Empty);

            if (path == String.Empty)
            {
                object appDataDir = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\National Instruments\Common\Installer", "NIPUBAPPDATADIR", null);
                path = appDataDir != null ? appDataDir.ToString() : null;

                // A missing value and an empty one raise the same exception.
                if (path == null)
                    throw new UpdateServiceException(ErrorType.NoErrorMessage, "Unable to find app dir to save launch condition evaluation", true);

                if (path == String.Empty)
                    throw new UpdateServiceException(ErrorType.NoErrorMessage, "Unable to find app dir to save launch condition evaluation", true);

                path = Path.Combine(path, "Update Service");

                // Saved to the false scope, so later calls return it without reading the machine
                // value again.
                _regUtils.SetRegistryKey(false, RegistryUtils.USRegKeys.UpdateService, "LaunchConditionsDir", path);
            }

            return path;
        }

        static Version LaunchConditionVersion()
        {
            Version LCVersionHKCU = LaunchConditionVersion(true);
            Version LCVersionHKLM = LaunchConditionVersion(false);

            if (LCVersionHKCU > LCVersionHKLM)
                return LCVersionHKCU;

            return LCVersionHKLM;
        }

        static Version LaunchConditionVersion(bool hKCU)
        {
            IRegistryUtils _regUtils = ObjectFactory.GetInstance<IRegistryUtils>();
            string version = _regUtils.GetRegistryKey(hKCU, RegistryUtils.USRegKeys.UpdateService, "LaunchConditionsVersion", String.Empty);

            // An empty value reads as 0.0, below any stored version; a malformed string makes the
            // Version constructor throw.
            if (version == String.Empty)
                return new Version(0, 0);

            return new Version(version);
        }

        static void SaveLaunchConditionsVersion(Version version)
        {
            IRegistryUtils _regUtils = ObjectFactory.GetInstance<IRegistryUtils>();
            _regUtils.SetRegistryKey(false, RegistryUtils.USRegKeys.UpdateService, "LaunchConditionsVersion", version.ToString());
        }
    }
}
