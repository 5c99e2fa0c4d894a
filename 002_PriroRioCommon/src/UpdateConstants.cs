using System;
using System.IO;
using Microsoft.Win32;
using Nini.Config;
using StructureMap;

namespace PriroRio.Common
{
    public class UpdateConstants
    {
        /// <summary>
        /// Pipeline name for Update Service reporting
        /// </summary>
        public static string UpdateServicePipelineName
        {
            get
            {
                return "NI Update Service";
            }
        }

        /// <summary>
        /// Current version of UpdateService
        /// </summary>
        public static Version UpdateServiceVersion
        {
            get
            {
                return new Version("1.1");
            }
        }

        /// <summary>
        /// UPC for UpdateService
        /// </summary>
        public static string UpdateServiceUPC
        {
            get
            {
                return "{11D580A9-CAA9-4FAE-ACCE-008751A7AE9F}";
            }
        }

        /// <summary>
        /// UPC for LaunchConditions
        /// </summary>
        public static string LaunchConditionsUPC
        {
            get
            {
                return "{B273282A-9FBD-4C65-89FC-522ACE128B23}";
            }
        }

        /// <summary>
        /// Update Service checking name
        /// </summary>
        public static string UpdateServiceCheckingTaskName
        {
            get
            {
                return "UpdateServiceChecking";
            }
        }

        /// <summary>
        /// Internal Testing Flag
        /// </summary>
        public static bool InternalTesting
        {
            get
            {
                return GetRegistryKey(false, "InternalTesting", false);
            }
        }

        /// <summary>
        /// Whether Update Service is completely disabled.
        /// </summary>
        public static SiteAdminModes SiteAdminDisable
        {
            get
            {
                string disable = GetRegistryKey(true, "AdminDisable", false.ToString()).ToLower();
                switch (disable)
                {
                    case "true": return SiteAdminModes.Disabled;
                    case "false": return SiteAdminModes.Enabled;
                    case "server": return SiteAdminModes.AskServer;
                    default: return SiteAdminModes.Enabled;
                }
            }
        }

        /// <summary>
        /// Whether local admin has disable the Update Service
        /// </summary>
        public static bool LocalAdminDisable
        {
            get
            {
                return GetRegistryKey(true, "Disable", false);
            }
            set
            {
                SetRegistryKey(true, "Disable", value);
            }
        }
        

        /// <summary>
        /// Get the Current Locale (Not a FrontEnd Setting)
        /// </summary>
        public static string Locale
        {
            get
            {
                return "en-XX";
            }
        }
        
        /// <summary>
        /// Get the Current Locale Code
        /// </summary>
        public static string LocaleCode
        {
            get
            {
                return "009";
            }
        }

        /// <summary>
        /// Path for updateservice executeables
        /// </summary>
        public static string UpdateServicePath
        {
            get
            {
                return GetRegistryKey(true, "Path", null);
            }
        }

        /// <summary>
        /// Path of the MetaSuite.exe
        /// </summary>
        public static string MetaSuiteExe
        {
            get
            {
                return GetRegistryKey(true,RegistryUtils.USRegKeys.MetaSuiteKey,"SetupExePath",null);
            }
        }
       
        /// <summary>
        /// Path of the History File
        /// </summary>
        public static string HistoryFile
        {
            get
            {
                return GetRegistryKey(true, "UpdateHistory", null);
            }
        }

        /// <summary>
        /// Path of the background task runner exe
        /// </summary>
        public static string SchedulerExe
        {
            get
            {
                return GetRegistryKey(true, "BGServiceExe", null);
            }
        }

        /// <summary>
        /// Name of the toaster EXE
        /// </summary>
        public static string ToasterExe
        {
            get
            {
                return GetRegistryKey(true, "ToasterExe", null);
            }
        }

        /// <summary>
        /// Toast Directory
        /// </summary>
        public static string ToastDirectory
        {
            get
            {
                try
                {
                    return GetRegistryKey(false,"ToastDir",null);
                }
                catch
                {
                    // Set assuming all users
                    string toastDir = Path.Combine(Environment.GetFolderPath(
                        Environment.SpecialFolder.LocalApplicationData),
                        @"National Instruments\Toast");

                    SetRegistryKey(false, "ToastDir", toastDir);

                    return toastDir;
                }
            }
        }

        /// <summary>
        /// Toast Directory Common
        /// </summary>
        public static string ToastDirectoryCommon
        {
            get
            {
                return GetRegistryKey(false, "ToastDirCommon", null);
            }
        }

        /// <summary>
        /// Flag for if the installer cache is enabled or not.
        /// </summary>
        public static bool InstallerCacheEnabled
        {
            get
            {
                return GetRegistryKey(true, "InstallerCacheEnabled", true);
            }
            set
            {
                SetRegistryKey(true, "InstallerCacheEnabled", value);
            }
        }

        /// <summary>
        /// Path of the update service exe
        /// </summary>
        public static string UpdateServiceExe
        {
            get
            {
                return GetRegistryKey(true, "UpdateServiceExe", null);
            }
        }

        public static string UpdateUpdaterExe
        {
            get
            {
                return GetRegistryKey(true, "UpdateUpdaterExe", null);
            }
        }

        /// <summary>
        /// Product Code Table
        /// </summary>
        public static string ProductCodeTable
        {
            get
            {
                return Path.Combine(UpdateServicePath,"backCompat.ini");
            }
        }

        /// <summary>
        /// Location of the installer cache
        /// </summary>
        public static string InstallerCacheDir
        {
            get
            {
                return GetRegistryKey(true, "InstallerCacheDir", null);
            }
        }

        /// <summary>
        /// Flag for if reporting is enabled or not.
        /// </summary>
        public static bool IsReportingToPipelineEnabled
        {
            get
            {
                return GetRegistryKey(false, "PipelineReporting", true);
            }
        }

        /// <summary>
        /// Flag for if file reporting is enabled or not
        /// </summary>
        public static bool IsReportingToFileEnabled
        {
            get
            {
                return GetRegistryKey(false, "FileReporting", false);
            }
        }
        
        /// <summary>
        /// Path to install request cache file for reporting.
        /// </summary>
        public static string ReportFile
        {
            get
            {
                string defaultPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                    @"National Instruments\Update Service\NIUpdateServiceReport.log");

                return GetRegistryKey(false, "ReportFilePath", defaultPath);
            }
        }

        /// <summary>
        /// Path to the configuration file
        /// </summary>
        public static string ConfigFile
        {
            get
            {
                try
                {
                    return GetRegistryKey(false, "ConfigFile", null);
                }
                catch
                {
                    string configPath = Path.Combine(Environment.GetFolderPath(
                                    Environment.SpecialFolder.LocalApplicationData),
                                    @"National Instruments\Update Service\config.ini");

                    SetRegistryKey(false, "ConfigFile", configPath);

                    return configPath;
                }
            }
        }

        /// <summary>
        /// Gets the catalog cache file name in the current temp directory, given the method.
        /// </summary>
        /// <param name="method"></param>
        /// <returns></returns>
        public static string GetCatalogCacheFileName(string method)
        {
            return Path.Combine(Path.GetTempPath(), string.Format("NIUpdateServiceCache{0}.xml", method));
        }

        #region Helpers
        private static string GetRegistryKey(bool isAllUsers, string subkey, string ifNullValue)
        {
            IRegistryUtils regUtils = ObjectFactory.GetInstance<IRegistryUtils>();
            return regUtils.GetRegistryKey(isAllUsers, subkey, ifNullValue);
        }

        private static string GetRegistryKey(bool isAllUsers, RegistryUtils.USRegKeys key, string subkey, string ifNullValue)
        {
            IRegistryUtils regUtils = ObjectFactory.GetInstance<IRegistryUtils>();
            return regUtils.GetRegistryKey(isAllUsers, key, subkey, ifNullValue);
        }

        private static bool GetRegistryKey(bool isAllUsers, string subkey, bool ifNullValue)
        {
            IRegistryUtils regUtils = ObjectFactory.GetInstance<IRegistryUtils>();
            return regUtils.GetRegistryKeyAsBool(isAllUsers, subkey, ifNullValue);
        }

        private static bool GetRegistryKey(bool isAllUsers, RegistryUtils.USRegKeys key, string subKey, bool ifNullValue)
        {
            IRegistryUtils regUtils = ObjectFactory.GetInstance<IRegistryUtils>();
            return regUtils.GetRegistryKeyAsBool(isAllUsers, key, subKey, ifNullValue);
        }

        private static void SetRegistryKey(bool isAllUsers, string subkey, object value)
        {
            IRegistryUtils regUtils = ObjectFactory.GetInstance<IRegistryUtils>();
            regUtils.SetRegistryKey(isAllUsers, subkey, value);
        }

        private static void SetRegistryKey(bool isAllUsers, RegistryUtils.USRegKeys key, string subKey, object value)
        {
            IRegistryUtils regUtils = ObjectFactory.GetInstance<IRegistryUtils>();
            regUtils.SetRegistryKey(isAllUsers, key, subKey, value);
        }
        #endregion

    }
}
