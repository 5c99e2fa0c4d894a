/*
 * Object model for the suite definition XML, written with XmlSerializer under a suiteDefinition
 * root. Each list property is written as repeated sibling elements named by its XmlElement
 * attribute, with no wrapping element. The constructor creates every collection and child object,
 * so a new instance can be filled and serialized without null checks.
 * SoftwareTypeToDistributionType turns update software types into the distribution type strings
 * this format uses.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using PriroRio.Common;

namespace PriroRio.UpdatePluginMSI
{
    [XmlRoot("suiteDefinition")]
    public class MetaSuiteConfig
    {
        private List<MetaSuiteDistribution> distributions;
        /// <summary>
        /// XmlElement on a List makes each item its own distribution element directly under the
        /// root instead of nesting the items in a container element.
        /// </summary>
        [XmlElement("distribution")]
        public List<MetaSuiteDistribution> Distributions
        {
            get { return distributions; }
            set { distributions = value; }
        }

        private List<MetaSuiteSerialGroup> serialGroups;
        [XmlElement("serialGroup")]
        public List<MetaSuiteSerialGroup> SerialGroups
        {
            get { return serialGroups; }
            set { serialGroups = value; }
        }

        private List<MetaSuiteDirectory> directories;
        [XmlElement("directory")]
        public List<MetaSuiteDirectory> Directories
        {
            get { return directories; }
            set { directories = value; }
        }

        private List<MetaSuiteEula> eulas;
        [XmlElement("EULA")]
        public List<MetaSuiteEula> Eulas
        {
            get { return eulas; }
            set { eulas = value; }
        }

        private MetaSuiteDialogs dialogs;
        [XmlElement("dialogs")]
        public MetaSuiteDialogs Dialogs
        {
            get { return dialogs; }
            set { dialogs = value; }
        }

        private MetaSuiteSupportFiles supportFiles;
        [XmlElement("supportFiles")]
        public MetaSuiteSupportFiles SupportFiles
        {
            get { return supportFiles; }
            set { supportFiles = value; }
        }

        private MetaSuiteLocalization localization;
        [XmlElement("localization")]
        public MetaSuiteLocalization Localization
        {
            get { return localization; }
            set { localization = value; }
        }

        private List<MetaSuiteCustomText> customText;
        [XmlElement("customText")]
        public List<MetaSuiteCustomText> CustomText
        {
            get { return customText; }
            set { customText = value; }
        }

        /// <summary>
        /// Every member is created here so that callers can Add to the lists and set Dialogs,
        /// SupportFiles and Localization fields straight away.
        /// </summary>
        public MetaSuiteConfig()
        {
            distributions = new List<MetaSuiteDistribution>();
            serialGroups = new List<MetaSuiteSerialGroup>();
            directories = new List<MetaSuiteDirectory>();
            eulas = new List<MetaSuiteEula>();
            dialogs = new MetaSuiteDialogs();
            customText = new List<MetaSuiteCustomText>();
            supportFiles = new MetaSuiteSupportFiles();
            localization = new MetaSuiteLocalization();
        }

        /// <summary>
        /// Maps each named software type to its text; RunTime is the only value whose text differs
        /// from its enum name, becoming "Run-Time", and Other or any unlisted value yields "Other".
        /// </summary>
        public static string SoftwareTypeToDistributionType(UpdateSoftwareType type)
        {
            switch (type)
            {
                case UpdateSoftwareType.ADE:
                    return "ADE";
                case UpdateSoftwareType.Application:
                    return "Application";
                case UpdateSoftwareType.Module:
                    return "Module";
                case UpdateSoftwareType.Toolkit:
                    return "Toolkit";
                case UpdateSoftwareType.Driver:
                    return "Driver";
                case UpdateSoftwareType.RunTime:
                    return "Run-Time";
                case UpdateSoftwareType.Utility:
                    return "Utility";
                case UpdateSoftwareType.API:
                    return "API";
                case UpdateSoftwareType.Firmware:
                    return "Firmware";
                case UpdateSoftwareType.Reference:
                    return "Reference";
                case UpdateSoftwareType.Other:
                default:
                    return "Other";
            }
        }
    }
}
