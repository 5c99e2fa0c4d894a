/*
 * Shaped for XmlSerializer: each of the five dialogs is a child element whose enabled attribute
 * says whether that dialog is shown. The fields start as fresh MetaSuiteDialog instances, so a
 * dialog element missing from the XML leaves a dialog whose Enabled is false instead of a null
 * property.
 */
using System.Xml.Serialization;

namespace PriroRio.UpdatePluginMSI
{
    /// <summary>
    /// Which dialogs the suite's installer shows.
    /// </summary>
    public class MetaSuiteDialogs
    {
        /// <summary>
        /// Because every field is initialized, the properties are non-null on a new instance and
        /// after deserializing a document that omits some dialogs.
        /// </summary>
        private MetaSuiteDialog directory = new MetaSuiteDialog();
        private MetaSuiteDialog license = new MetaSuiteDialog();
        private MetaSuiteDialog confirmStart = new MetaSuiteDialog();
        private MetaSuiteDialog featureInfo = new MetaSuiteDialog();
        private MetaSuiteDialog end = new MetaSuiteDialog();

        [XmlElement("directory")]
        public MetaSuiteDialog Directory
        {
            get { return directory; }
            set { directory = value; }
        }

        [XmlElement("license")]
        public MetaSuiteDialog License
        {
            get { return license; }
            set { license = value; }
        }

        [XmlElement("confirmStart")]
        public MetaSuiteDialog ConfirmStart
        {
            get { return confirmStart; }
            set { confirmStart = value; }
        }

        [XmlElement("featureInfo")]
        public MetaSuiteDialog FeatureInfo
        {
            get { return featureInfo; }
            set { featureInfo = value; }
        }

        [XmlElement("end")]
        public MetaSuiteDialog End
        {
            get { return end; }
            set { end = value; }
        }
    }

    /// <summary>
    /// One dialog's setting. Its only state is the enabled flag.
    /// </summary>
    public class MetaSuiteDialog
    {
        private bool enabled;

        /// <summary>
        /// XmlSerializer reads the attribute as an XML boolean, so true, false, 1 and 0 are
        /// accepted; when the attribute is absent, Enabled stays false.
        /// </summary>
        [XmlAttribute("enabled")]
        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }
    }
}
