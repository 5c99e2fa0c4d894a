using System.Xml.Serialization;

namespace PriroRio.UpdatePluginMSI
{
    /// <summary>
    /// One replaced installer text: the text, and the id of the installer string it replaces.
    /// </summary>
    public class MetaSuiteCustomTextString
    {
        private string text;
        private string id;

        public MetaSuiteCustomTextString() { }

        public MetaSuiteCustomTextString(string text, string id)
        {
            this.text = text;
            this.id = id;
        }

        [XmlAttribute("id")]
        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        [XmlText]
        public string Text
        {
            get { return text; }
            set { text = value; }
        }
    }
}
