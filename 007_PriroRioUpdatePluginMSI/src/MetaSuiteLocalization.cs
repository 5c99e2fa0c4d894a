/*
 * Lists the installer's languages; each serializes as its own element, so two languages give two
 * sibling language elements with no wrapper.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PriroRio.UpdatePluginMSI
{
    /// <summary>
    /// The languages the suite's installer offers.
    /// </summary>
    public class MetaSuiteLocalization
    {
        private List<string> supportedLanguages = new List<string>();

        [XmlElement("language")]
        public List<string> SupportedLanguages
        {
            get { return supportedLanguages; }
            set { supportedLanguages = value; }
        }
    }
}
