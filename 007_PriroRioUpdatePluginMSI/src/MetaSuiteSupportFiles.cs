using System.Xml.Serialization;

namespace PriroRio.UpdatePluginMSI
{
    /// <summary>
    /// Files the suite's installer needs beside the distributions.
    /// </summary>
    public class MetaSuiteSupportFiles
    {
        private string metautilsMsm;

        [XmlElement("metautilsMsm")]
        public string MetautilsMsm
        {
            get { return metautilsMsm; }
            set { metautilsMsm = value; }
        }
    }
}
