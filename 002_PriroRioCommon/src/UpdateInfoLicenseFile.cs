using System.Xml;

namespace PriroRio.Common
{
    /// <summary>
    /// One licence file of an installer, in one language; the path is relative to the installer's
    /// root.
    /// </summary>
    public class UpdateInfoLicenseFile
    {
        private readonly string path;
        private readonly string language;

        public UpdateInfoLicenseFile(XmlNode node)
        {
            path = node.InnerText;
            if (node.Attributes["language"] != null)
                language = node.Attributes["language"].InnerText;
        }

        public string Path
        {
            get { return path; }
        }

        public string Language
        {
            get { return language; }
        }
    }
}
