using System;
using System.Collections.Generic;
using PriroRio.Common;
using System.Threading;
using StructureMap;

namespace PriroRio.UpdateEngine
{
    [Pluggable("Default")]
    public class SerialNumberManager : ISerialNumberManager
    {
        #region Members

        /// <summary>
        /// The serial number query API
        /// </summary>
        private ISerialNumberApiInterface m_snApi;

        /// <summary>
        /// The logger.
        /// </summary>
        private IReport m_Logger = ObjectFactory.GetInstance<IReport>();

        /// <summary>
        /// The memory cache of serial numbers
        /// </summary>
        private Dictionary<string, SerialNumber> m_serialNumbers; 

        /// <summary>
        /// The status of the serial number query task
        /// </summary>
        private SerialNumberUpdateStatus m_queryStatus;

        /// <summary>
        /// The timeout used when updating the internal cache (in milleseconds)
        /// </summary>
        private uint m_cacheUpdateTimeout = 120000;

        /// <summary>
        /// The time between checks to see if the cache is up to date
        /// </summary>
        private int m_cacheUpdateCheckInterval = 500;
        #endregion

        #region Public Methods

        /// <summary>
        /// Constructor
        /// </summary>
        public SerialNumberManager()
        {
            m_snApi = ObjectFactory.GetInstance<ISerialNumberApiInterface>();
            m_serialNumbers = new Dictionary<string, SerialNumber>();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public SerialNumberManager(ISerialNumberApiInterface snApi) : this()
        {
            m_snApi = snApi;
        }

        /// <summary>
        /// Get the list of serial numbers the user has
        /// </summary>
        /// <returns>The cached serial numbers</returns>
        public Dictionary<string, SerialNumber> GetSerialNumbers()
        {
            return m_serialNumbers;
        }

        /// <summary>
        /// Updates the local cache with the values in the WebService Pipeline Cache
        /// updateFromWeb = true is the default for this call 
        /// </summary>
        /// <param name="updateFromWeb">If update from the updateFromWeb is desired</param>
        public void StartSerialNumberUpdate(bool updateFromWeb)
        {
            if (updateFromWeb)
            {
                this.UpdateFromWeb();
            }
            else
            {
                this.UpdateFromPipelineCache();
            }
        }

        /// <summary>
        /// Returns if the serial number update is in progress.
        /// </summary>
        /// <returns></returns>
        public bool IsSerialNumberCheckInProgress()
        {
            return (this.m_queryStatus == SerialNumberUpdateStatus.Checking);
        }

        /// <summary>
        /// Get the serial number update status
        /// </summary>
        /// <returns>The update status</returns>
        public SerialNumberUpdateStatus UpdateStatus()
        {
            return this.m_queryStatus;
        }

        /// <summary>
        /// Get the best serial number available for the given update
        /// </summary>
        /// <param name="update">the update</param>
        /// <returns>The best avaialble serial number for the query</returns>
        public SerialNumber GetBestSerialNumberForUpdate(UpdateBase update)
        {
            SerialNumber sn = null;

            foreach (SerialNumber loopSn in m_serialNumbers.Values)
            {
                // Find the serial number that matches both the product ID and the version information
                if (loopSn.IsSerialNumberForProduct(update, true))
                {
                    // Is this the first SN with this product ID and version, or the longest SSP for this product/version
                    if (sn == null)
                    {
                        sn = loopSn;
                        continue;
                    }

                    // Compare the expire dates
                    if (loopSn.SspExpires > sn.SspExpires)
                    {
                        sn = loopSn;
                        continue;
                    }

                    // Not a later expire time.  So is this one valid, and the last one not
                    if (sn.Ssp != SerialNumberSSPStatus.Active && loopSn.Ssp == SerialNumberSSPStatus.Active)
                    {
                        sn = loopSn;
                    }
                }
                // Find the serial number that just matches the product ID and save it for later
                else if (loopSn.IsSerialNumberForProduct(update, false) && sn == null)
                {
                    sn = loopSn;
                }
            }

            // No product matching SN was found
            if (sn == null)
            {
                sn = new SerialNumber(String.Empty, String.Empty);
                sn.Ssp = SerialNumberSSPStatus.NotActive;
                sn.SspExpires = DateTime.MinValue;
            }

            return sn;
        }

        /// <summary>
        /// Checks if the user is entitled to the given product.
        /// </summary>
        /// <param name="update">The update information</param>
        /// <returns><c>true</c> if the user is entitled to the product. 
        /// <c>false</c> if the user is not entitled to the product.</returns>
        public bool IsUserEntitledToProduct(UpdateBase update)
        {
            foreach (SerialNumber loopSn in m_serialNumbers.Values)
            {
                // Find the serial number that matches both the product ID and the version information
                if (loopSn.IsSerialNumberForProduct(update, true))
                {
                    return (loopSn.Ssp == SerialNumberSSPStatus.Active);
                }
            }
            return false;
        }

        /// <summary>
        /// Checks to see if the user is entitled to an update.  This checks the product ID 
        /// and version information for the product in the serial number and the update.  It
        /// also checks that the SSP on the serial number is valid.
        /// </summary>
        /// <param name="update">The update</param>
        /// <returns>If the user is entitled to the update</returns>
        public bool IsUserEntitledToUpdate(UpdateBase update)
        {
            if (update.SspRequired)
            {
                // Find the SN for this update
                SerialNumber sn = this.GetBestSerialNumberForUpdate(update);

                // Is the SN expired?
                switch (sn.Ssp)
                {
                    case SerialNumberSSPStatus.Expired:
                        return update.GoLive < sn.SspExpires;
                    case SerialNumberSSPStatus.Active:
                        return true;
                    case SerialNumberSSPStatus.NotActive:
                    default:
                        return false;
                }
            }

            return true;
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// Updates the serial numbers and clears the cache
        /// </summary>
        private void UpdateFromPipelineCache()
        {
            // Clear the in-memory cache and fill from API
            this.m_serialNumbers.Clear();
            for (int index = 0; index < m_snApi.GetSerialNumberCount(); index++)
            {
                String sn = m_snApi.GetSerialNumber(index);
                if (!m_serialNumbers.ContainsKey(sn))
                {
                    m_serialNumbers.Add(sn, new SerialNumber(sn, string.Empty));
                }
                this.LoadSerialNumberFromApi(sn);
            }
        }

        /// <summary>
        /// Loads the properties of the serial number from the API
        /// </summary>
        /// <param name="serialNumber">The serial number to load</param>
        private void LoadSerialNumberFromApi(String serialNumber)
        {
            m_serialNumbers[serialNumber].ProductName = m_snApi.GetSerialNumberProduct(serialNumber);
            m_serialNumbers[serialNumber].Registered = m_snApi.GetSerialNumberRegistrationStatus(serialNumber);
            m_serialNumbers[serialNumber].Ssp = m_snApi.GetSerialNumberSSPStatus(serialNumber);
            m_serialNumbers[serialNumber].SspExpires = m_snApi.GetSerialNumberSSPExpires(serialNumber);
            m_serialNumbers[serialNumber].Products = new List<LicensedProduct>();

            int productCount = m_snApi.GetSerialNumberEntitledProductsCount(serialNumber);
            for (int productIndex = 0; productIndex < productCount; productIndex++)
            {
                try
                {
                    String productName = m_snApi.GetSerialNumberEntitledProductName(serialNumber, productIndex);
                    Version productVersion = new Version(m_snApi.GetSerialNumberEntitledProductVersion(serialNumber, productIndex));
                    LicensedProduct licensedProduct = new LicensedProduct(productName, productVersion);
                    m_serialNumbers[serialNumber].Products.Add(licensedProduct);
                }
                catch (System.Exception ex)
                {
                    if (m_Logger.IsErrorReportingEnabled)
                    {
                        m_Logger.LogError("SerialNumberManager:LoadSerialNumberFromAPI", "Error parsing entitled product", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Function to update the serial numbers stored locally in the internal cache
        /// </summary>
        private void UpdateFromWeb()
        {
            try
            {
                // Call the API to update the cache
                m_snApi.UpdateCache(this.m_cacheUpdateTimeout);

                // Update the status and spawn the thread to check to see if the
                // cache is updated.
                this.m_queryStatus = SerialNumberUpdateStatus.Checking;
                ThreadStart threadStart = new ThreadStart(this.UpdateLoop);
                Thread thread = new Thread(threadStart);
                thread.Start();
            }
            catch (System.Exception ex)
            {
                this.m_queryStatus = SerialNumberUpdateStatus.Failed;
                if (m_Logger.IsErrorReportingEnabled)
                {
                    m_Logger.LogError("SerialNumberManager:UpdateFromWeb", "Error updating the serial number cache", ex);
                }
            }
        }

        /// <summary>
        /// A method that contains a loop that checks on the status of the update from the web
        /// service until the the update has finished running.
        /// </summary>
        private void UpdateLoop()
        {
            try
            {
                // While the cache is not up to date wait for half a second.  When 
                // the cache is up to date, load the serial numbers from the API.
                while (!this.m_snApi.UpdateCacheFinished())
                {
                    Thread.Sleep(this.m_cacheUpdateCheckInterval);
                }
                this.UpdateFromPipelineCache();
                this.m_queryStatus = SerialNumberUpdateStatus.Success;
            }
            catch (System.Exception ex)
            {
                if (m_Logger.IsErrorReportingEnabled)
                {
                    m_Logger.LogError("SerialNumberManager:UpdateFromWeb", "Error in thread that loads serial numbers from API", ex);
                }
            }
        }

        #endregion
    }
}
