using System;

namespace PriroRio.Common
{
    /// <summary>
    /// Description of a product installed on the User's machine.
    /// </summary>
    public class Product
    {
        private string _code;
        private Version _version;

        /// <summary>
        /// Constructor to Product class
        /// </summary>
        public Product(string code, Version version)
        {
            _code = code;
            _version = version;
        }

        /// <summary>
        /// MSI Product code.
        /// </summary>
        public string Code
        {
            get
            {
                return _code;
            }
            set
            {
                _code = value;
            }
        }

        /// <summary>
        /// Version of the software
        /// </summary>
        public Version Version
        {
            get
            {
                return _version;
            }
            set
            {
                _version = value;
            }
        }

        /// <summary>
        /// Determines whether or not a particular object
        /// is the same product as this one.  Verifies Product
        /// Codes match and Versions match.
        /// </summary>
        /// <param name="obj">Object to compare to</param>
        /// <returns>True if they match exactly,  false otherwise.</returns>
        public override bool Equals(object obj)
        {
            if(obj==null)
                return false;
            if(obj is Product)
            {
                Product toCompare = (Product)obj;
                if (_code == toCompare.Code && _version == toCompare.Version)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Hash the Product object.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            return _code.GetHashCode()^_version.GetHashCode();
        }
    }
}
