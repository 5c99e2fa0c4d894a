/*
 * Assembles a MetaSuiteConfig from a list of cached MSI updates. The constructor reads each
 * update's info XML from its CacheLocation, turns its install directories and license groups into
 * suite directories and EULAs, adds a serial group when one is required, and records one
 * distribution that refers to these by Id. Directories and EULAs shared by several updates are
 * merged by Id. The constructor then sets the dialog switches, the support module path and
 * per-language window-title text for the codes in metaSuiteLanguages. The license helper also
 * copies files into the installer cache as a side effect.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using PriroRio.Common;

namespace PriroRio.UpdatePluginMSI
{
    public class MetaSuiteConfigCreator
    {
        private MetaSuiteConfig config;

        public MetaSuiteConfig Config
        {
            get { return config; }
            set { config = value; }
        }

        /// <summary>
        /// Every distribution name, serial group name, directory description and custom text entry
        /// is produced once per code in this array, so adding a code widens all of them.
        /// </summary>
        private static string[] metaSuiteLanguages = new string[]{"0007", "0009", "0012", "0017", "0018", "2052"};

        public MetaSuiteConfigCreator(List<MSIUpdate> updates, bool interactive)
        {
            config = new MetaSuiteConfig();
            foreach (MSIUpdate update in updates)
            {
                // Read the XML off the disk
                XmlDocument doc = new XmlDocument();
                // Each update must already be present at CacheLocation; an info file that cannot
                // be loaded makes doc.Load throw and stops the whole build.
                doc.Load(InstallerInformation.GetUpdateInfoXml(update.CacheLocation));
                UpdateInfo info = new UpdateInfo(doc["updateInfo"]);
                List<MetaSuiteDirectory> directories = ConvertUpdateInfoDirsToMetaSuiteDirs(info.InstallDirectories, update.Name, metaSuiteLanguages);
                List<MetaSuiteEula> eulas = ConvertUpdateInfoLicenseFileGroupToMetaSuiteEula(info.LicenseGroups, update.CacheLocation);
                // When no serial number is required, this placeholder group is still passed to
                // CreateDistribution, but it is not added to SerialGroups.
                MetaSuiteSerialGroup serial = new MetaSuiteSerialGroup();
                if (info.RequiresSerialNumber)
                {
                    serial = GetSerialGroup(update.Name, metaSuiteLanguages);
                    config.SerialGroups.Add(serial);
                }
                config.Distributions.Add(CreateDistribution(update, serial, directories, eulas, interactive));

                // The merge by Id keeps the first entry seen, so two updates that install into the
                // same directory key share one directory element, while each distribution still
                // lists that Id.
                foreach (MetaSuiteDirectory directory in directories)
                {
                    // Check against the directories already added, don't add a duplicate
                    bool found = false;
                    foreach (MetaSuiteDirectory existingDirectory in config.Directories)
                    {
                        if (existingDirectory.Id == directory.Id)
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        config.Directories.Add(directory);
                    }
                }

                // Applies the same first-wins merge to EULAs, keyed by the license group Id taken
                // from the update info.
                foreach (MetaSuiteEula license in eulas)
                {
                    bool found = false;
                    foreach (MetaSuiteEula existingLicense in config.Eulas)
                    {
                        if (existingLicense.Id == license.Id)
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        config.Eulas.Add(license);
                    }
                }
            }
            // The Directory and ConfirmStart dialogs appear only in interactive mode; the License,
            // FeatureInfo and End dialogs are always enabled.
            config.Dialogs.Directory.Enabled = interactive;
            config.Dialogs.License.Enabled = true;
            config.Dialogs.ConfirmStart.Enabled = interactive;
            config.Dialogs.FeatureInfo.Enabled = true;
            config.Dialogs.End.Enabled = true;
            config.SupportFiles.MetautilsMsm = LaunchConditionEvaluationMSI.MSIPath;

            // One custom string object sets the window title to UpdateServicePipelineName and is
            // shared by the custom text of every language.
            MetaSuiteCustomTextString strings = new MetaSuiteCustomTextString(UpdateConstants.UpdateServicePipelineName, "STR_GLOBAL_WINDOWTITLE");
            foreach (string language in metaSuiteLanguages)
            {
                config.Localization.SupportedLanguages.Add(language);
                MetaSuiteCustomText text = new MetaSuiteCustomText(language);
                text.Strings.Add(strings);
                config.CustomText.Add(text);
            }
        }

        public static MetaSuiteDistribution CreateDistribution(MSIUpdate update, MetaSuiteSerialGroup serialGroup, List<MetaSuiteDirectory> directories, List<MetaSuiteEula> eulas, bool interactive)
        {
            MetaSuiteDistribution distribution = new MetaSuiteDistribution();
            // The update's cache folder is its single input root.
            distribution.InputRoots.Add(update.CacheLocation);
            // This check always passes when the method is called from the constructor, which
            // passes a group even when no serial number is needed.
            if (serialGroup != null)
            {
                distribution.SerialGroupId = serialGroup.Id;
            }
            foreach (MetaSuiteDirectory directory in directories)
            {
                distribution.DirectoryIds.Add(directory.Id);
            }
            foreach (MetaSuiteEula eula in eulas)
            {
                distribution.EulaIds.Add(eula.Id);
            }
            distribution.DistributionType = MetaSuiteConfig.SoftwareTypeToDistributionType(update.SoftwareType);
            foreach (string language in metaSuiteLanguages)
            {
                distribution.Names.Add(new MetaSuiteLanguageString(language, update.Name));
                distribution.Descriptions.Add(new MetaSuiteLanguageString(language, update.Description));
            }
            // Interactive installs default to the Custom install state, and non-interactive
            // installs default to Default.
            if (interactive)
            {
                distribution.InstallState = MetaSuiteDistribution.DefaultInstallState.Custom;
            }
            else
            {
                distribution.InstallState = MetaSuiteDistribution.DefaultInstallState.Default;
            }
            return distribution;
        }

        public static MetaSuiteSerialGroup GetSerialGroup(string name, string[] languages)
        {
            MetaSuiteSerialGroup group = new MetaSuiteSerialGroup();
            // Each call creates a fresh GUID, so two updates with the same name still get distinct
            // serial group Ids; for example, name "Foo" gives the title "Foo Serial Number" in
            // each language.
            group.Id = System.Guid.NewGuid().ToString();
            foreach (string language in languages)
            {
                group.Names.Add(new MetaSuiteLanguageString(language, string.Format("{0} Serial Number", name)));
            }
            return group;
        }

        public static List<MetaSuiteDirectory> ConvertUpdateInfoDirsToMetaSuiteDirs(List<string> installDirectories, string name, string[] languages)
        {
            List<MetaSuiteDirectory> result = new List<MetaSuiteDirectory>();
            // Creates one directory per install path, each with one description per language; the
            // description text is the same English wording in every language.
            foreach (string directory in installDirectories)
            {
                MetaSuiteDirectory dir = new MetaSuiteDirectory(directory);
                foreach (string language in languages)
                {
                    dir.Descriptions.Add(GetDescriptionForNiPath(directory, name, language));
                }
                result.Add(dir);
            }
            return result;
        }

        public static MetaSuiteLanguageString GetDescriptionForNiPath(string path, string name, string language)
        {
            // Two known directory keys get fixed wording, and any other key falls back to the
            // product name, for example "Directory for Foo".
            switch (path)
            {
                case "NIDIR":
                    return new MetaSuiteLanguageString(language, "Directory for all National Instruments Products");
                case "LVDIR":
                    return new MetaSuiteLanguageString(language, "Directory for LabVIEW");
                default:
                    return new MetaSuiteLanguageString(language, string.Format("Directory for {0}", name));
            }
        }

        public static List<MetaSuiteEula> ConvertUpdateInfoLicenseFileGroupToMetaSuiteEula(List<UpdateInfoLicenseFileGroup> licenseGroups, string distributionPath)
        {
            List<MetaSuiteEula> result = new List<MetaSuiteEula>();
            foreach (UpdateInfoLicenseFileGroup licenseGroup in licenseGroups)
            {
                MetaSuiteEula eula = new MetaSuiteEula();
                // The EULA Id copies the group Id, which the constructor later uses to drop
                // duplicates across updates.
                eula.Id = licenseGroup.Id;
                foreach (UpdateInfoLicenseFile licenseFile in licenseGroup.LicenseFiles)
                {
                    // UpdateInfo stores a path relative to the distribution directory for the license files. Copy them all to one
                    // directory, in a folder per distribution, group and file, so that files of the same name stay apart.
                    string licenseFolder = Path.Combine("Licenses", Path.GetFileName(distributionPath), result.Count.ToString(), eula.Files.Count.ToString());
                    string tempLocation = Path.Combine(UpdateConstants.InstallerCacheDir, licenseFolder);
                    // CreateDirectory does nothing if the folder already exists, and CopyTo with
                    // overwrite set to true replaces a file left by an earlier run.
                    Directory.CreateDirectory(tempLocation);
                    FileInfo info = new FileInfo(Path.Combine(distributionPath, licenseFile.Path));
                    info.CopyTo(Path.Combine(tempLocation, info.Name), true);
                    // The stored path is relative to InstallerCacheDir, where the copy was made,
                    // and carries the license file's own language.
                    eula.Files.Add(new MetaSuiteLanguageString(licenseFile.Language, Path.Combine(licenseFolder, info.Name)));
                }
                result.Add(eula);
            }
            return result;
        }
    }
}
