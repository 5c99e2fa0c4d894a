/*
 * Pairs a package identifier with a Version to describe a product covered by a license;
 * SerialNumber holds lists of these and compares them against an update's list. Equality is
 * defined only against Product objects, while the hash combines the package and the version.
 */
using System;

namespace PriroRio.Common
{
    public class LicensedProduct
    {
        #region Constructor

        public LicensedProduct(string package, Version version)
        {
            m_Package = package;
            m_Version = version;
        }
        #endregion Constructor

        #region Private Members

        private string m_Package;
        private Version m_Version;

        #endregion Private Members

        #region Public Properties

        public string Package
        {
            set { m_Package = value; }
            get { return m_Package; }
        }

        public Version Version
        {
            set { m_Version = value; }
            get { return m_Version; }
        }
        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Compare this object with another
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            if (obj != null)
            {
                // Only a Product argument can compare equal; a second LicensedProduct with an
                // identical package and version returns false.
                if (obj is Product)
                {
                    Product pkg = (Product)obj;
                    // Package is matched against the product's Code with string equality, and only
                    // then is the version compared to the product's Version with ==.
                    if (m_Package == pkg.Code)
                    {
                        return m_Version == pkg.Version;
                    }
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Default hash function
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Combines the package and version hashes with XOR; calling it after either field was
            // set to null throws a NullReferenceException.
            return m_Package.GetHashCode() ^ m_Version.GetHashCode();
        }
        #endregion Public Methods

    }
}
