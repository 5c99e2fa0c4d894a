/*
 * Pairs a language with a text: the language becomes an attribute and the text becomes the
 * element's content, e.g. <name language="en">Tools</name>, where the property holding it sets the
 * element name.
 */
using System.Xml.Serialization;

namespace PriroRio.UpdatePluginMSI
{
    /// <summary>
    /// A text of the suite definition in one language.
    /// </summary>
    public class MetaSuiteLanguageString
    {
        private string language;
        private string text;

        public MetaSuiteLanguageString() { }

        public MetaSuiteLanguageString(string language, string text)
        {
            this.language = language;
            this.text = text;
        }

        [XmlAttribute("language")]
        public string Language
        {
            get { return language; }
            set { language = value; }
        }

        [XmlText]
        public string Text
        {
            get { return text; }
            set { text = value; }
        }
    }
}
