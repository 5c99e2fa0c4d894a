using System;
using System.Text;
using PriroRio.Common;
using System.Runtime.InteropServices;
using StructureMap;

namespace PriroRio.UpdateEngine
{
    /// <summary>
    /// The Serial Number Query API
    /// </summary>
    [Pluggable("Default")]
    public class SerialNumberApi : PipelineBase, ISerialNumberApiInterface
    {
        #region Constants

        /// <summary>
        /// Pipeline name
        /// </summary>
        private const string m_pipeLineName = "NiWsSerialNumber";

        /// <summary>
        /// Pipeline version
        /// </summary>
        private const string m_pipeLineVersion = "1.0";


        /// <summary>
        /// Buffer size for string fields
        /// </summary>
        private const int m_bufferSize = 255;

        /// <summary>
        /// Serial Number API dll name
        /// </summary>
        private const string M_DLLNAME = "niwssn.dll";

        /// <summary>
        /// Cdcel calling convention
        /// </summary>
        private const System.Runtime.InteropServices.CallingConvention m_callingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl;

        /// <summary>
        /// Return code for "cache is not yet ready"
        /// </summary>
        private const int m_cacheNotReadyCode = 1073750017;
        #endregion

        #region Members
        /// <summary>
        /// The handle to the connection to the cache
        /// </summary>
        private int m_pipelineSessionHandle;

        /// <summary>
        /// The logger used to log any problems the update engine finds
        /// </summary>
        private static readonly IReport m_logger = ObjectFactory.GetInstance<IReport>();
        #endregion

        #region DLL Imports

        [DllImport(M_DLLNAME, EntryPoint = "WsSnOpen", CallingConvention = m_callingConvention)]
        private static extern int WsSnOpen(string pipelineName, string engineVersion, string windowsServicesPipelineName, string windowsServicesVersion, string GConstantsLocale, out int sessionHandle);

        [DllImport(M_DLLNAME, EntryPoint = "WsSnClose", CallingConvention = m_callingConvention)]
        private static extern int WsSnClose(int sessionHandle);

        [DllImport(M_DLLNAME, EntryPoint = "WsSnSyncWithNilm", CallingConvention = m_callingConvention)]
        private static extern int WsSnSyncWithNilm(int sessionHandle);

        [DllImport(M_DLLNAME, EntryPoint = "WsSnClearCache", CallingConvention = m_callingConvention)]
        private static extern int WsSnClearCache(int sessionHandle);

        [DllImport(M_DLLNAME, EntryPoint = "WsSnQuerySubmit", CallingConvention = m_callingConvention)]
        private static extern int WsSnQuerySubmit(int sessionHandle, uint dwTimeoutMSec);

        [DllImport(M_DLLNAME, EntryPoint = "WsSnQueryCheck", CallingConvention = m_callingConvention)]
        private static extern int WsSnQueryCheck(int sessionHandle, uint dwMaxHits);

        [DllImport(M_DLLNAME, EntryPoint = "WsSnQueryCancel", CallingConvention = m_callingConvention)]
        private static extern int WsSnQueryCancel(int sessionHandle);

        [DllImport(M_DLLNAME, EntryPoint = "WsSnGetSerialNumberCount", CallingConvention = m_callingConvention)]
        private static extern int WsSnGetSerialNumberCount(int sessionHandle, out uint count);

        [DllImport(M_DLLNAME, EntryPoint = "WsSnGetSerialNumber", CallingConvention = m_callingConvention)]
        private static extern int WsSnGetSerialNumber(int sessionHandle, int index, StringBuilder sn);

        [DllImport(M_DLLNAME, EntryPoint = "WsSnGetProductName", CallingConvention = m_callingConvention)]
        private static extern int WsSnGetProductName(int sessionHandle, string serialNumber, StringBuilder productName);

        [DllImport(M_DLLNAME, EntryPoint = "WsSnGetSSPStatus", CallingConvention = m_callingConvention)]
        private static extern int WsSnGetSSPStatus(int sessionHandle, string serialNumber, out bool sspStatus);

        [DllImport(M_DLLNAME, EntryPoint = "WsSnGetSSPExpired", CallingConvention = m_callingConvention)]
        private static extern int WsSnGetSSPExpired(int sessionHandle, string serialNumber, out bool sspExpired);

        [DllImport(M_DLLNAME, EntryPoint = "WsSnGetSSPBlocked", CallingConvention = m_callingConvention)]
        private static extern int WsSnGetSSPBlocked(int sessionHandle, string serialNumber, out bool sspBlocked);

        [DllImport(M_DLLNAME, EntryPoint = "WsSnGetSSPExpiration", CallingConvention = m_callingConvention)]
        private static extern int WsSnGetSSPExpiration(int sessionHandle, string serialNumber, StringBuilder sspExpires);

        [DllImport(M_DLLNAME, EntryPoint = "WsSnGetRegistrationStatus", CallingConvention = m_callingConvention)]
        private static extern int WsSnGetRegistrationStatus(int sessionHandle, string serialNumber, out bool registered);

        [DllImport(M_DLLNAME, EntryPoint = "WsSnGetIsHardware", CallingConvention = m_callingConvention)]
        private static extern int WsSnGetIsHardware(int sessionHandle, string serialNumber, out bool hardware);

        [DllImport(M_DLLNAME, EntryPoint = "WsSnGetEntitledProductsCount", CallingConvention = m_callingConvention)]
        private static extern int WsSnGetEntitledProductsCount(int sessionHandle, string serialNumber, out uint count);

        [DllImport(M_DLLNAME, EntryPoint = "WsSnGetEntitledProductName", CallingConvention = m_callingConvention)]
        private static extern int WsSnGetEntitledProductName(int sessionHandle, string serialNumber, int productIndex, StringBuilder productName);

        [DllImport(M_DLLNAME, EntryPoint = "WsSnGetEntitledProductVersion", CallingConvention = m_callingConvention)]
        private static extern int WsSnGetEntitledProductVersion(int sessionHandle, string serialNumber, int productIndex, StringBuilder productVersion);

        [DllImport(M_DLLNAME, EntryPoint = "WsSnSetSerialNumber", CallingConvention = m_callingConvention)]
        private static extern int WsSnSetSerialNumber(int sessionHandle, string serialNumber, string productName, bool hardware);
        #endregion

        #region Public Methods
        /// <summary>
        /// Constructor, initializes the query api
        /// </summary>
        public SerialNumberApi()
        {
            try
            {
                // Open a pipeline
                this.CheckResult(WsSnOpen(UpdateConstants.UpdateServicePipelineName,
                                        UpdateConstants.UpdateServiceVersion.ToString(),
                                        m_pipeLineName,
                                        m_pipeLineVersion,
                                        UpdateConstants.Locale,
                                        out m_pipelineSessionHandle));

                // Clear the cache
                this.CheckResult(WsSnClearCache(this.m_pipelineSessionHandle));

                // Sync with the license manager
                this.CheckResult(WsSnSyncWithNilm(m_pipelineSessionHandle));
            }
            catch (System.Exception ex)
            {
                m_logger.LogError("SerialNumberAPI:SerialNumberAPI", "Failed to open pipeline connection", ex);
            }
        }

        /// <summary>
        /// Destructor, shuts down the api and closes the connection to the pipeline
        /// </summary>
        ~SerialNumberApi()
        {
            try
            {
                WsSnClose(this.m_pipelineSessionHandle);
            }
            catch { }
        }

        /// <summary>
        /// Submit a optional QuerySubmit function.
        /// </summary>
        /// <param name="maxHits">The maximum number of queries handled</param>
        /// <param name="timeout">A timeout parameter</param>
        /// <returns>The return code of the Submit</returns>
        protected override int _Submit(uint maxHits, uint timeout)
        {
            return WsSnQuerySubmit(this.m_pipelineSessionHandle, timeout);
        }

        /// <summary>
        /// Check a optional QueryCheck function.
        /// </summary>
        /// <param name="wait">A wait parameter</param>
        /// <returns>The return code</returns>
        protected override int _Check(uint wait)
        {
            return WsSnQueryCheck(this.m_pipelineSessionHandle, wait);
        }

        /// <summary>
        /// Reset a optional QueryReset function.
        /// </summary>
        /// <returns></returns>
        protected override int _Reset()
        {
            // This function is not supported
            throw new NotSupportedException();
        }

        /// <summary>
        /// Cancel a optional QueryCancel function.
        /// </summary>
        /// <returns></returns>
        protected override int _Cancel()
        {
            return WsSnQueryCancel(this.m_pipelineSessionHandle);
        }

        /// <summary>
        /// Check success of a pipeline function.
        /// <br />
        /// For serial number pipeline, the "cache is not yet ready"
        /// return code does NOT throw an exception.
        /// </summary>
        /// <param name="returnValue">The return value from the QuerySubmit, QueryCheck, QueryReset, or QueryCancel function</param>
        protected override void CheckResult(int returnValue)
        {
            try
            {
                base.CheckResult(returnValue);
            }
            catch (System.Exception)
            {
                // special case for "cache is not yet ready"!
                if (returnValue != m_cacheNotReadyCode)
                    throw;
            }
        }

        /// <summary>
        /// Get the number of serial numbers stored in the cache
        /// <param>None</param>
        /// </summary>
        /// <returns>The number of serial numbers the user has</returns>
        public int GetSerialNumberCount()
        {
            uint retVal = 0;
            try
            {
                this.CheckResult(WsSnGetSerialNumberCount(this.m_pipelineSessionHandle, out retVal));
            }
            catch (System.Exception ex)
            {
                m_logger.LogError("SerialNumberAPI:GetSerialNumberCount", "Failed to get the number of serial numbers", ex);
            }
            return Convert.ToInt32(retVal);
        }

        /// <summary>
        /// Get the serial number at the specificed index
        /// </summary>
        /// <param name="index">The index (0 to SerialNumberCount - 1)</param>
        /// <returns>The serial number for the given index</returns>
        public String GetSerialNumber(int index)
        {
            StringBuilder serialNumber = new StringBuilder(m_bufferSize);
            try
            {
                this.CheckResult(WsSnGetSerialNumber(this.m_pipelineSessionHandle, index, serialNumber));
            }
            catch (System.Exception ex)
            {
                m_logger.LogError("SerialNumberAPI:GetSerialNumber", "Failed to get the serial number", ex);
            }
            return serialNumber.ToString();
        }

        /// <summary>
        /// Get the prodict name for the product associated with a serial number
        /// <param name="serialNumber">The serial number</param>
        /// </summary>
        /// <returns>The product name for the given serial number</returns>
        public String GetSerialNumberProduct(String serialNumber)
        {
            StringBuilder product = new StringBuilder(m_bufferSize);
            try
            {
                this.CheckResult(WsSnGetProductName(this.m_pipelineSessionHandle, serialNumber, product));
            }
            catch (System.Exception ex)
            {
                m_logger.LogError("SerialNumberAPI:GetSerialNumberProduct", "Failed to get the product name", ex);
            }
            return product.ToString();
        }

        /// <summary>
        /// Get the SSP status for a serial number
        /// <param name="serialNumber">The serial number</param>
        /// </summary>
        /// <returns>The SSP status for the serial number</returns>
        public SerialNumberSSPStatus GetSerialNumberSSPStatus(string serialNumber)
        {
            try
            {
                bool sspStatus = false;
                this.CheckResult(WsSnGetSSPStatus(this.m_pipelineSessionHandle, serialNumber, out sspStatus));
                if (sspStatus)
                {
                    return SerialNumberSSPStatus.Active;
                }
                else
                {
                    // First check to see if the SSP is expired
                    bool sspExpired = true;
                    this.CheckResult(WsSnGetSSPExpired(this.m_pipelineSessionHandle, serialNumber, out sspExpired));

                    if (sspExpired)
                    {
                        return SerialNumberSSPStatus.Expired;
                    }
                    else
                    {
                        return SerialNumberSSPStatus.NotActive;
                    }
                }
            }
            catch (System.Exception ex)
            {
                m_logger.LogError("SerialNumberAPI:GetSerialNumberSSPStatus", "Failed to get the SSP status", ex);
                return SerialNumberSSPStatus.NotActive;
            }
        }

        /// <summary>
        /// Get the registration status for a serial number
        /// <param name="serialNumber">The serial number</param>
        /// </summary>
        /// <returns>The registration status for the serial number</returns>
        public bool GetSerialNumberRegistrationStatus(string serialNumber)
        {
            bool isRegistered = false;

            try
            {
                this.CheckResult(WsSnGetRegistrationStatus(this.m_pipelineSessionHandle, serialNumber, out isRegistered));
            }
            catch (System.Exception ex)
            {
                m_logger.LogError("SerialNumberAPI:GetSerialNumberRegistrationStatus", "Failed to get the registration status", ex);
            }
            return isRegistered;
        }

        /// <summary>
        /// Get the is hardware status
        /// </summary>
        /// <param name="serialNumber">The serial number</param>
        /// <returns>If the serial number is a hardware serial number</returns>
        public bool GetSerialNumberIsHardware(string serialNumber)
        {
            bool isHardware = false;

            try
            {
                this.CheckResult(WsSnGetIsHardware(this.m_pipelineSessionHandle, serialNumber, out isHardware));
            }
            catch (System.Exception ex)
            {
                m_logger.LogError("SerialNumberAPI:GetSerialNumberIsHardware", "Failed to get the hardware status", ex);
            }
            return isHardware;
        }

        /// <summary>
        /// Get the expiration date for the serial number
        /// <param name="serialNumber">The serial number</param>
        /// </summary>
        /// <returns>The SSP expiration for the serial number</returns>
        public DateTime GetSerialNumberSSPExpires(string serialNumber)
        {
            StringBuilder sspExpires = new StringBuilder(m_bufferSize);
            try
            {
                this.CheckResult(WsSnGetSSPExpiration(this.m_pipelineSessionHandle, serialNumber, sspExpires));
                return Convert.ToDateTime(sspExpires.ToString());
            }
            catch (System.Exception ex)
            {
                // With products, the API will return a size of 0 and error so dont log ssp for products
                if (sspExpires.Length > 0)
                {
                    m_logger.LogError("SerialNumberAPI:GetSerialNumberSSPExipires", "Failed to get the SSP expiration", ex);
                }
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Get the number of entitled products that a serial number has
        /// <param name="serialNumber">The serial number</param>
        /// </summary>
        /// <returns>The number of entitled products the serial number has</returns>
        public int GetSerialNumberEntitledProductsCount(string serialNumber)
        {
            uint productCount = 0;

            try
            {
                this.CheckResult(WsSnGetEntitledProductsCount(this.m_pipelineSessionHandle, serialNumber, out productCount));
            }
            catch (System.Exception ex)
            {
                m_logger.LogError("SerialNumberAPI:GetSerialNumberEntitledProductsCount", "Failed to get the number of entitled products", ex);
            }
            return Convert.ToInt32(productCount);
        }

        /// <summary>
        /// Get the entitled product name for a serial number at the given index
        /// <param name="serialNumber">The serial number</param>
        /// <param name="productIndex">The index of the product (returned from UpdateWizardGetSerialNumberEntitledProductsCount)</param>
        /// </summary>
        /// <returns>The product name at the given index for the serial number</returns>
        public String GetSerialNumberEntitledProductName(String serialNumber, int productIndex)
        {
            StringBuilder product = new StringBuilder(m_bufferSize);
            try
            {
                this.CheckResult(WsSnGetEntitledProductName(this.m_pipelineSessionHandle,serialNumber, productIndex, product));
            }
            catch (System.Exception ex)
            {
                m_logger.LogError("SerialNumberAPI:GetSerialNumberEntitledProductName", "Failed to get the entitled product name", ex);
            }
            return product.ToString();
        }

        /// <summary>
        /// Get the entitled product version for a serial number at the given index
        /// <param name="serialNumber">The serial number</param>
        /// <param name="productIndex">The index of the product (returned from UpdateWizardGetSerialNumberEntitledProductsCount)</param>
        /// </summary>
        ///  <returns>The product version at the given index for the serial number</returns>
        public String GetSerialNumberEntitledProductVersion(String serialNumber, int productIndex)
        {
            StringBuilder version = new StringBuilder(m_bufferSize);
            try
            {
                this.CheckResult(WsSnGetEntitledProductVersion(this.m_pipelineSessionHandle, serialNumber, productIndex, version));
            }
            catch (System.Exception ex)
            {
                m_logger.LogError("SerialNumberAPI:GetSerialNumberEntitledProductVersion", "Failed to get the entitled product version", ex);
            }
            return version.ToString();
        }

        /// <summary>
        /// Set a serial number, this is used for testing only
        /// <para>This function can be used in conjunction with UpdateWizardClearCache to reset the in memory
        /// cache for serial numbers.  Setting the serial number to be the empty string "" (not NULL!)
        /// will cause all serial number data to be removed from the cache, requiring the next access to
        /// it to read it from the file.</para>
        /// </summary>
        /// <param name="serialNumber">The serial number</param>
        /// <param name="productName">The product name</param>
        /// <param name="isHardware">If the serial number is a hardware serial number</param>
        /// <returns>If setting the serial number was successful</returns>
        public bool SetSerialNumber(String serialNumber, String productName, bool isHardware)
        {
            try
            {
                this.CheckResult(WsSnSetSerialNumber(this.m_pipelineSessionHandle, serialNumber, productName, isHardware));
                return true;
            }
            catch (System.Exception ex)
            {
                m_logger.LogError("SerialNumberAPI:SetSerialNumber", "Failed to set the serial number", ex);
                return false;
            }
        }

        /// <summary>
        /// Update the serial numbers from the web
        /// </summary>
        /// <param name="timeout">The timeout in milleseconds</param>
        /// <returns>If the query was successful</returns>
        public bool UpdateCache(uint timeout)
        {
            // Call the internal query submit
            return base.QuerySubmit(0, timeout);
        }

        /// <summary>
        /// Gets if the UpdateCache function has completed
        /// </summary>
        /// <returns>If the UpdateCache function has completed</returns>
        public bool UpdateCacheFinished()
        {
            int retVal = this._Check(10);
            SerialNumberReturnCode returnCode = (SerialNumberReturnCode)retVal;
            switch (returnCode)
            {
                // No error, the API has finished the update
                case SerialNumberReturnCode.Success:
                case SerialNumberReturnCode.RequestInactive:
                    return true;

                // The API is not done yet, return not done
                case SerialNumberReturnCode.RequestActive:
                    return false;

                // Any other error, report it, and return not done
                default:
                    this.CheckResult(retVal);
                    return false;
            }
        }

        /// <summary>
        /// Cancel an attempt to update the serial numbers from the web
        /// </summary>
        public void CancelUpdateCache()
        {
            this.QueryCancel(); 
        }
        #endregion
    } // End of class SerialNumberApi

} // End of namespace PriroRio.UpdateEngine
