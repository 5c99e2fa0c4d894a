/*
 * Builds an update description from an XML element by walking its direct children and dispatching
 * "server" and "client" sections to separate parsers; other children are ignored. The server
 * section fills the product, install-condition and hardware lists. The client section fills the
 * serial-number flag, the license groups and the install directories. The lists are created empty
 * in the constructor and keep growing across repeated sections.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Microsoft.Win32;

namespace PriroRio.Common
{
    public class UpdateInfo
    {
        List<UpdateInfoUpdateProduct> m_updateProducts;
        List<UpdateInfoInstallCondition> m_installConditions;
        List<UpdateInfoHardware> m_supportedHardware;
        bool m_requiresSerialNumber;
        List<string> m_installDirectories;
        List<UpdateInfoLicenseFileGroup> m_licenseFileGroups;

        public List<UpdateInfoUpdateProduct> UpdateProducts
        {
            get { return m_updateProducts; }
            set { m_updateProducts = value; }
        }

        public List<UpdateInfoInstallCondition> InstallConditions
        {
            get { return m_installConditions; }
            set { m_installConditions = value; }
        }

        public List<UpdateInfoHardware> SupportedHardware
        {
            get { return m_supportedHardware; }
            set { m_supportedHardware = value; }
        }

        public bool RequiresSerialNumber
        {
            get { return m_requiresSerialNumber; }
            set { m_requiresSerialNumber = value; }
        }

        public List<string> InstallDirectories
        {
            get { return m_installDirectories; }
            set { m_installDirectories = value; }
        }

        public List<UpdateInfoLicenseFileGroup> LicenseGroups
        {
            get { return m_licenseFileGroups; }
            set { m_licenseFileGroups = value; }
        }

        /// <summary>
        /// All lists start empty, so a node with neither section yields empty lists and
        /// RequiresSerialNumber false.
        /// </summary>
        public UpdateInfo(XmlNode node)
        {
            m_updateProducts = new List<UpdateInfoUpdateProduct>();
            m_installConditions = new List<UpdateInfoInstallCondition>();
            m_supportedHardware = new List<UpdateInfoHardware>();
            m_installDirectories = new List<string>();
            m_licenseFileGroups = new List<UpdateInfoLicenseFileGroup>();

            foreach (XmlNode unknownNode in node.ChildNodes)
            {
                switch (unknownNode.Name)
                {
                    case "server":
                        ParseServer(unknownNode);
                        break;
                    case "client":
                        ParseClient(unknownNode);
                        break;
                }
            }
        }

        void ParseClient(XmlNode node)
        {
            // Only sections with a version attribute below 2.0 are parsed: "1.5" passes, while
            // "2.0", a higher value or a missing attribute throws NotImplementedException; the
            // null-conditional keeps message building from failing when the attribute is absent.
            if (node.Attributes["version"] == null
                || new Version(node.Attributes["version"].InnerText) >= new Version(2, 0))
                throw new NotImplementedException("Unable to parse client version: " + node.Attributes["version"]?.InnerText);

            foreach (XmlNode child in node.ChildNodes)
            {
                switch (child.Name)
                {
                    case "requireSerialNumber":
                        // bool.Parse accepts "true" or "false" in any letter case and throws on
                        // anything else; a later element overwrites an earlier one.
                        m_requiresSerialNumber = bool.Parse(child.InnerText);
                        break;
                    case "licenseFiles":
                        // Each licenseFiles element becomes its own group.
                        m_licenseFileGroups.Add(new UpdateInfoLicenseFileGroup(child));
                        break;
                    case "installDirectory":
                        m_installDirectories.Add(child.InnerText);
                        break;
                }
            }
        }

        void ParseServer(XmlNode node)
        {
            // Same version gate as the client section.
            if (node.Attributes["version"] == null
                || new Version(node.Attributes["version"].InnerText) >= new Version(2, 0))
                throw new NotImplementedException("Unable to parse server version: " + node.Attributes["version"]?.InnerText);
                

            foreach (XmlNode child in node.ChildNodes)
            {
                switch (child.Name)
                {
                    case "UPC":
                        // Each UPC element is handed whole to UpdateInfoUpdateProduct.
                        m_updateProducts.Add(new UpdateInfoUpdateProduct(child));
                        break;
                    case "installConditions":
                        // Iterates the child's own children; the XmlElement check drops text,
                        // whitespace and comment nodes.
                        foreach (XmlNode installCondition in child)
                        {
                            if (installCondition is XmlElement)
                                m_installConditions.Add(new UpdateInfoInstallCondition(installCondition));
                        }
                        break;
                    case "supportedHardware":
                        foreach (XmlNode supportedHardware in child)
                        {
                            if (supportedHardware is XmlElement)
                                m_supportedHardware.Add(new UpdateInfoHardware(supportedHardware));
                        }
                        break;
                }
            } 
        }
    }
}
