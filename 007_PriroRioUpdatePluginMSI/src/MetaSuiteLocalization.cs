using System.Collections.Generic;
using System.Xml.Serialization;

namespace PriroRio.UpdatePluginMSI
{
    /// <summary>
    /// The languages the suite's installer offers.
    /// </summary>
    public class MetaSuiteLocalization
    {
        private List<string> supportedLangauges = new List<string>();

        [XmlElement("language")]
        public List<string> SupportedLangauges
        {
            get { return supportedLangauges; }
            set { supportedLangauges = value; }
        }
    }
}
