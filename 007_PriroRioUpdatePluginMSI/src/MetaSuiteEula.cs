using System.Collections.Generic;
using System.Xml.Serialization;

namespace PriroRio.UpdatePluginMSI
{
    /// <summary>
    /// A licence agreement the suite shows, with its file in each language.
    /// </summary>
    public class MetaSuiteEula
    {
        private string id;
        private List<MetaSuiteLanguageString> files = new List<MetaSuiteLanguageString>();

        [XmlAttribute("id")]
        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        [XmlElement("file")]
        public List<MetaSuiteLanguageString> Files
        {
            get { return files; }
            set { files = value; }
        }
    }
}
