/*
 * Describes one installer of the suite definition as XmlSerializer reads and writes it. Each list
 * property has an XmlElement attribute and no wrapper, so its items come out as sibling elements;
 * for example, two input roots give two inputRoot elements in a row. The id lists hold plain
 * strings, and nothing here checks them against the directory, serial group or licence entries.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PriroRio.UpdatePluginMSI
{
    /// <summary>
    /// One installer of the suite: where it lies (its input roots) and how it is shown.
    /// </summary>
    public class MetaSuiteDistribution
    {
        /// <summary>
        /// Serialized by member name, so installState reads Custom or Default.
        /// </summary>
        public enum DefaultInstallState
        {
            Custom,
            Default
        }

        private List<string> inputRoots = new List<string>();
        private string serialGroupId;
        /// <summary>
        /// An empty list writes no directoryId element at all, rather than an empty one.
        /// </summary>
        private List<string> directoryIds = new List<string>();
        private List<string> eulaIds = new List<string>();
        private string distributionType;
        private List<MetaSuiteLanguageString> names = new List<MetaSuiteLanguageString>();
        private List<MetaSuiteLanguageString> descriptions = new List<MetaSuiteLanguageString>();
        /// <summary>
        /// Left unset, this is Custom, the enum's first and zero member.
        /// </summary>
        private DefaultInstallState installState;

        [XmlElement("inputRoot")]
        public List<string> InputRoots
        {
            get { return inputRoots; }
            set { inputRoots = value; }
        }

        [XmlElement("serialGroupId")]
        public string SerialGroupId
        {
            get { return serialGroupId; }
            set { serialGroupId = value; }
        }

        [XmlElement("directoryId")]
        public List<string> DirectoryIds
        {
            get { return directoryIds; }
            set { directoryIds = value; }
        }

        [XmlElement("eulaId")]
        public List<string> EulaIds
        {
            get { return eulaIds; }
            set { eulaIds = value; }
        }

        [XmlElement("type")]
        public string DistributionType
        {
            get { return distributionType; }
            set { distributionType = value; }
        }

        [XmlElement("name")]
        public List<MetaSuiteLanguageString> Names
        {
            get { return names; }
            set { names = value; }
        }

        [XmlElement("description")]
        public List<MetaSuiteLanguageString> Descriptions
        {
            get { return descriptions; }
            set { descriptions = value; }
        }

        [XmlElement("installState")]
        public DefaultInstallState InstallState
        {
            get { return installState; }
            set { installState = value; }
        }
    }
}
