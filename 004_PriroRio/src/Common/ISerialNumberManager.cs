/*
 * Contract for reading serial numbers, starting and polling their update, and checking whether the
 * user is entitled to an update or its product; StructureMap hands out one shared instance.
 */
namespace PriroRio.Common
{
    using System.Collections.Generic;
    using Microsoft.Win32.SafeHandles;
    using StructureMap;

    [PluginFamilyAttribute("Default", IsSingleton = true)]
    public interface ISerialNumberManager
    {
        Dictionary<string,SerialNumber> GetSerialNumbers();
        void StartSerialNumberUpdate(bool updateFromWeb);
        bool IsSerialNumberCheckInProgress();
        SerialNumberUpdateStatus UpdateStatus();
        SerialNumber GetBestSerialNumberForUpdate(UpdateBase update);
        bool IsUserEntitledToProduct(UpdateBase update);
        bool IsUserEntitledToUpdate(UpdateBase update);
    }
}
