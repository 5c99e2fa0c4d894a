/*
 * Describes a dependency on a product by its upgrade code, with a minimum and a maximum version.
 * The values are read from XML attributes or passed in directly, and all three properties can be
 * set afterwards.
 */
using System;

namespace PriroRio.Common {
    public class ProductDependency {
        string _upgradeCode;
        Version _minimumVersion;
        Version _maximumVersion;
        
        public ProductDependency(System.Xml.XmlNode node) {
            // All three attributes must be present, or an ArgumentException is thrown. A version
            // string that is present but malformed, such as "1" or "abc", makes the Version
            // constructor throw instead.
            if(node.Attributes["upgradeCode"] != null && node.Attributes["minimumVersion"] != null && node.Attributes["maximumVersion"] != null) {
                _minimumVersion = new Version(node.Attributes["minimumVersion"].InnerText);
                _upgradeCode = node.Attributes["upgradeCode"].InnerText;
                _maximumVersion = new Version(node.Attributes["maximumVersion"].InnerText);
            } else {
                throw new ArgumentException("Required information missing");
            }
        }

        /// <summary>
        /// Nothing is checked here, so null values or a minimum above the maximum are kept as
        /// given.
        /// </summary>
        public ProductDependency(string upgradeCode, Version minimumVersion, Version maximumVersion) {
            _upgradeCode = upgradeCode;
            _minimumVersion = minimumVersion;
            _maximumVersion = maximumVersion;
        }

        public string UpgradeCode {
            get {
                return _upgradeCode;
            }
            set {
                _upgradeCode = value;
            }
        }

        public Version MinimumVersion {
            get {
                return _minimumVersion;
            }
            set {
                _minimumVersion = value;
            }
        }

        public Version MaximumVersion {
            get {
                return _maximumVersion;
            }
            set {
                _maximumVersion = value;
            }
        }
    }
}
