/*
 * Builds a licence group from one XML element. It takes the id attribute of the element and makes
 * an UpdateInfoLicenseFile for each licenseFile child, keeping the children in document order.
 */
using System.Collections.Generic;
using System.Xml;

namespace PriroRio.Common
{
    /// <summary>
    /// A licence shown before install, from a licenseFiles element of updateinfo:
    /// &lt;licenseFiles id="..."&gt;&lt;licenseFile language="0009"&gt;path&lt;/licenseFile&gt;...
    /// </summary>
    public class UpdateInfoLicenseFileGroup
    {
        private readonly string id;
        private readonly List<UpdateInfoLicenseFile> licenseFiles = new List<UpdateInfoLicenseFile>();

        public UpdateInfoLicenseFileGroup(XmlNode node)
        {
            // Without an id attribute, Id stays null.
            if (node.Attributes["id"] != null)
                id = node.Attributes["id"].InnerText;

            foreach (XmlNode file in node.ChildNodes)
            {
                // Children with any other name, including whitespace or comment nodes, are skipped
                // rather than rejected.
                if (file.Name == "licenseFile")
                    licenseFiles.Add(new UpdateInfoLicenseFile(file));
            }
        }

        public string Id
        {
            get { return id; }
        }

        public List<UpdateInfoLicenseFile> LicenseFiles
        {
            get { return licenseFiles; }
        }
    }
}
