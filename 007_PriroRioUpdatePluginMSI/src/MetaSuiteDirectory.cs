/*
 * Holds one directory entry of the suite definition for XmlSerializer: the id becomes an
 * attribute, and each description becomes a repeated description element in its own language.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PriroRio.UpdatePluginMSI
{
    /// <summary>
    /// An install directory the suite asks for, named by its installer property (NIDIR, ...).
    /// </summary>
    public class MetaSuiteDirectory
    {
        private string id;
        private List<MetaSuiteLanguageString> descriptions = new List<MetaSuiteLanguageString>();

        /// <summary>
        /// XmlSerializer needs this parameterless constructor; the other one only presets the id.
        /// </summary>
        public MetaSuiteDirectory() { }

        public MetaSuiteDirectory(string id)
        {
            this.id = id;
        }

        [XmlAttribute("id")]
        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        [XmlElement("description")]
        public List<MetaSuiteLanguageString> Descriptions
        {
            get { return descriptions; }
            set { descriptions = value; }
        }
    }
}
