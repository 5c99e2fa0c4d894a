/*
 * Shaped for XmlSerializer: the language becomes an attribute, and every string becomes a string
 * element placed directly under this element, with no wrapper element.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PriroRio.UpdatePluginMSI
{
    /// <summary>
    /// The installer's own texts replaced in one language.
    /// </summary>
    public class MetaSuiteCustomText
    {
        private string language;
        private List<MetaSuiteCustomTextString> strings = new List<MetaSuiteCustomTextString>();

        /// <summary>
        /// XmlSerializer builds instances through this parameterless constructor and then sets the
        /// properties.
        /// </summary>
        public MetaSuiteCustomText() { }

        public MetaSuiteCustomText(string language)
        {
            this.language = language;
        }

        [XmlAttribute("language")]
        public string Language
        {
            get { return language; }
            set { language = value; }
        }

        [XmlElement("string")]
        public List<MetaSuiteCustomTextString> Strings
        {
            get { return strings; }
            set { strings = value; }
        }
    }
}
