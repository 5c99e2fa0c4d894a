/*
 * Names one serial number entry of the suite definition: the id is an XML attribute, and each
 * localized name is a repeated name element with no wrapper.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PriroRio.UpdatePluginMSI
{
    /// <summary>
    /// A serial number the suite asks for.
    /// </summary>
    public class MetaSuiteSerialGroup
    {
        private string id;
        private List<MetaSuiteLanguageString> names = new List<MetaSuiteLanguageString>();

        [XmlAttribute("id")]
        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        [XmlElement("name")]
        public List<MetaSuiteLanguageString> Names
        {
            get { return names; }
            set { names = value; }
        }
    }
}
