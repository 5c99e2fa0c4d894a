/*
 * Describes a conflicting product, identified by an upgrade code and bounded by minimum and
 * maximum versions, with a localized message and URL. It is built either from plain values, which
 * leaves Message and Url null, or from an XML element whose required attributes are checked first.
 */
using System;
using System.Xml;

namespace PriroRio.Common
{
    public class ProductIncompatibility
    {
        private string _upgradeCode;
        private Version _minimumVersion;
        private Version _maximumVersion;
        private XmlLocalizedString _message;
        private XmlLocalizedString _url;

        public ProductIncompatibility(string upgradeCode, Version minimumVersion, Version maximumVersion)
        {
            _upgradeCode = upgradeCode;
            _minimumVersion = minimumVersion;
            _maximumVersion = maximumVersion;
        }

        public ProductIncompatibility(XmlNode node)
        {
            // All three attributes are checked before any parsing, so a missing one raises
            // ArgumentException before any field is set; a present but malformed version string
            // still makes the Version constructor throw.
            if (node.Attributes["upgradeCode"] == null || node.Attributes["minimumVersion"] == null || node.Attributes["maximumVersion"] == null)
                throw new ArgumentException("Required information missing");

            _minimumVersion = new Version(node.Attributes["minimumVersion"].InnerText);
            _upgradeCode = node.Attributes["upgradeCode"].InnerText;
            _maximumVersion = new Version(node.Attributes["maximumVersion"].InnerText);

            // Message and url are read from child elements, not attributes, and are not required:
            // SelectNodes returns an empty list when there are none, and that list is passed to
            // XmlLocalizedString unchanged.
            _message = new XmlLocalizedString(node.SelectNodes("message"));
            _url = new XmlLocalizedString(node.SelectNodes("url"));
        }

        public string UpgradeCode
        {
            get
            {
                return _upgradeCode;
            }
            set
            {
                _upgradeCode = value;
            }
        }

        public Version MinimumVersion
        {
            get
            {
                return _minimumVersion;
            }
            set
            {
                _minimumVersion = value;
            }
        }

        public Version MaximumVersion
        {
            get
            {
                return _maximumVersion;
            }
            set
            {
                _maximumVersion = value;
            }
        }

        public XmlLocalizedString Message
        {
            get
            {
                return _message;
            }
            set
            {
                _message = value;
            }
        }

        public XmlLocalizedString Url
        {
            get
            {
                return _url;
            }
            set
            {
                _url = value;
            }
        }
        
    }
}
