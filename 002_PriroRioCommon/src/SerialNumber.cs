/*
 * Models a serial number with its product name, Ssp status and expiration, registration flag, and
 * the licensed products it covers, and decides whether it entitles a given update. New instances
 * start with an empty product list, status NotActive and an expiration of DateTime.MinValue.
 * IsSerialNumberForProduct checks the update's licensed products against this number's list.
 */
using System;
using System.Collections.Generic;

namespace PriroRio.Common
{
    public class SerialNumber
    {
        #region Constructor
        public SerialNumber(string serialNumber, string productName)
        {
            m_serialNumber = serialNumber;
            m_productName = productName;
            m_products = new List<LicensedProduct>();
        }

        #endregion Constructor

        #region Private Members
        private string m_serialNumber;
        private string m_productName;
        private SerialNumberSSPStatus m_ssp = SerialNumberSSPStatus.NotActive;
        private bool m_registered;
        private List<LicensedProduct> m_products;
        private DateTime m_sspExpiration = DateTime.MinValue;

        #endregion Private Members

        #region Public Properties

        public string Number
        {
            get { return m_serialNumber; }
            set { m_serialNumber = value; }
        }

        public string ProductName
        {
            get { return m_productName; }
            set { m_productName = value; }
        }

        public SerialNumberSSPStatus Ssp
        {
            get { return m_ssp; }
            set { m_ssp = value; }
        }

        public DateTime SspExpires
        {
            get { return m_sspExpiration; }
            set { m_sspExpiration = value; }
        }

        public List<LicensedProduct> Products
        {
            get { return m_products; }
            set { m_products = value; }
        }
        public bool Registered
        {
            get { return m_registered; }
            set { m_registered = value; }
        }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Nested loops return true on the first package match, and when checkVersion is set, the
        /// serial's version must also be at least the update's. Example: the serial holds package P
        /// at 2.0; an update listing P at 1.5 gives true, while one listing P at 3.0 gives false
        /// unless another pair matches. A null or empty update list, or no package in common,
        /// returns false.
        /// </summary>
        public bool IsSerialNumberForProduct(UpdateBase update, bool checkVersion)
        {
            if (update.LicensedProducts != null)
            {
                foreach (LicensedProduct updateProduct in update.LicensedProducts)
                {
                    foreach (LicensedProduct snProduct in m_products)
                    {
                        if (snProduct.Package == updateProduct.Package)
                        {
                            // A package match that fails the version test does not end the search,
                            // so later pairs can still return true.
                            if (checkVersion == true)
                            {
                                if (snProduct.Version >= updateProduct.Version)
                                {
                                    return true;
                                }
                            }
                            else
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }
        #endregion Public Methods
    }
}
