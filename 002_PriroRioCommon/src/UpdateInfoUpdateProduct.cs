/*
 * Describes one product to update by its code and an optional version. It is built either from two
 * strings or from an XML element whose inner text becomes the code and whose version attribute
 * becomes the version.
 */
using System;
using System.Xml;

namespace PriroRio.Common {
    /// <summary>
    /// Provides information about a product to be updated
    /// </summary>
    public class UpdateInfoUpdateProduct {
        private string _version;
        private string _code;

        /// <summary>
        /// If applicable, provides the version of the product to be updated
        /// 
        /// This is approximmated using its msi version. If the msi version of a product is not 
        /// available, it is estimated using the registry.
        /// </summary>
        public string Version {
            get { return _version; }
            set { _version = value; }
        }
        /// <summary>
        /// Provides the unique ID for the individual product
        /// </summary>
        public string Code {
            get { return _code; }
            set { _code = value; }
        }

        /// <summary>
        /// Constructs a new instance of UpdateInfoUpdateProduct
        /// </summary>
        /// <param name="version">If applicable, provides the version of the product to be updated</param>
        /// <param name="code">Provides the unique ID for the individual product</param>
        public UpdateInfoUpdateProduct( string version, string code ) {
            _version = version;
            _code = code;
        }

        /// <summary>
        /// Constructs a new instance of UpdateInfoUpdateProduct
        /// </summary>
        /// <param name="node">Provide an XML representation of UpdateInfoUpdateProduct</param>
        public UpdateInfoUpdateProduct( XmlNode node ) {
            // The attribute is optional, and without it Version stays null. Code always takes the
            // element's inner text, so an element with version "1.2" and text "ABC" gives Version
            // "1.2" and Code "ABC".
            if( node.Attributes["version"] != null ) {
                _version = node.Attributes["version"].InnerText;
            }
            _code = node.InnerText;
        }
    }
}
