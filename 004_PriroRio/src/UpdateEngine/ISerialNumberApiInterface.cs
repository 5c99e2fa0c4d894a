namespace PriroRio.UpdateEngine
{
        using System;
        using StructureMap;        
    using PriroRio.Common;

        [PluginFamilyAttribute("Default", IsSingleton = true)]
        public interface ISerialNumberApiInterface
        {
            /// <summary>
            /// Gets the count of serial numbers.
            /// </summary>
            /// <returns>The number of serial numbers.</returns>
            int GetSerialNumberCount();

            /// <summary>
            /// Gets a serial number string.
            /// </summary>
            /// <param name="index">The index for which serial number to get.</param>
            /// <returns>The serial number string.</returns>
            string GetSerialNumber(int index);

            /// <summary>
            /// Gets the product of a particular serial number.
            /// </summary>
            /// <param name="serialNumber">The serial number for which to get
            /// the product.</param>
            /// <returns>The product associated with the inputted serial number.
            /// </returns>
            string GetSerialNumberProduct(string serialNumber);

            /// <summary>
            /// Gets the SSP status of a particular serial number.
            /// </summary>
            /// <param name="serialNumber">The serial number for which to get
            /// the SSP status.</param>
            /// <returns>The SSP status for the associated serial number.</returns>
            SerialNumberSSPStatus GetSerialNumberSSPStatus(string serialNumber);

            /// <summary>
            /// Gets the expiration date of a serial number.
            /// </summary>
            /// <param name="serialNumber">The serial number for which to get the SSP expiration date.</param>
            /// <returns>The date the SSP expires for the associated serial number.</returns>
            DateTime GetSerialNumberSSPExpires(string serialNumber);
        
            /// <summary>
            /// Gets the serial number's registration status.
            /// </summary>
            /// <param name="serialNumber">The serial number to check.</param>
            /// <returns>Whether or not the serial number is registered.</returns>
            bool GetSerialNumberRegistrationStatus(string serialNumber);
        
            /// <summary>
            /// Determines whether a serial is hardware or software
            /// </summary>
            /// <param name="serialNumber">The serial number to check.</param>
            /// <returns>True if is hardware, false if it is software</returns>
            bool GetSerialNumberIsHardware(string serialNumber);

            /// <summary>
            /// Gets the count of products a serial number is entitled to use.
            /// </summary>
            /// <param name="serialNumber">The serial number for which to
            /// get the count of entitled products.</param>
            /// <returns>The number of products the serial number is entitled to use.</returns>
            int GetSerialNumberEntitledProductsCount(string serialNumber);
        
            /// <summary>
            /// Gets the product name of an entitled product.
            /// </summary>
            /// <param name="serialNumber">The serial number for which to get
            /// the product name.</param>
            /// <param name="productIndex">The index of the product for which
            /// to get the name.</param>
            /// <returns>The entitled product for the given serial number at the product index.</returns>
            string GetSerialNumberEntitledProductName(string serialNumber, int productIndex);

            /// <summary>
            /// Gets the product version of an entitled product.
            /// </summary>
            /// <param name="serialNumber">The serial number for which to get
            /// the product version.</param>
            /// <param name="productIndex">The index of the product for which
            /// to get the version.</param>
            /// <returns>The entitled product version for thegiven serial number at the product index.</returns>
            string GetSerialNumberEntitledProductVersion(string serialNumber, int productIndex);

            /// <summary>
            /// Sets a serial number in the serial number manager.
            /// </summary>
            /// <param name="serialNumber">The serial number to set.</param>
            /// <param name="productName">The product to associate with the given serial number.</param>
            /// <param name="isHardware">Whether or not the serial number is hardware or not.</param>
            /// <returns>True if the serial number was set successfully, false otherwise.</returns>
            bool SetSerialNumber(string serialNumber, string productName, bool isHardware);

        
            /// <summary>
            /// Starts updating the serial number cache.
            /// </summary>
            /// <param name="timeout">The amount of time in minutes to allow a timeout
            /// when communicating with the serial number cache website in minutes.</param>
            /// <returns>Whether the start cache update was successful.</returns>
            bool UpdateCache(uint timeout);
            
            /// <summary>
            /// Gets the status of the serial number caching update.  A true return value
            /// indicates that the caching has completed or that caching started without starting.
            /// Therefore, checking the return value of UpdateCache() should be done although calling
            /// UpdateCacheFinished() beforehand is not necessary since the behavior is the same
            /// </summary>
            /// <returns>Whether or not the caching update has finished.</returns>
            bool UpdateCacheFinished();
            
            /// <summary>
            /// Cancels the current caching update.
            /// </summary>
            void CancelUpdateCache();

        }
}
