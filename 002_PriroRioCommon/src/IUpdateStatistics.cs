using PriroRio.Common;
using StructureMap;

namespace PriroRio.Common
{
    public enum ServiceStates
    {
        Welcome,
        Checking,
        CheckingFinished,
        Downloading,
        DownloadingFinished,
        Uncompressing,
        UncompressingFinished,
        Installing,
        InstallingFinished
    }

    /// <summary>
    /// UpdateCheckInvokerType is an enum that is only meant to describe the circumstances
    /// in which an update check was initiated.
    /// </summary>
    public enum UpdateCheckInvokerType
    {
        UI = 0,
        Background = 1,
        Installer = 2
    }

    [PluginFamily("Default")]
    public interface IUpdateStatistics
    {
        /// <summary>
        /// Logs a the list of displayed updates with the status of each update item.
        /// </summary>
        /// <param name="updateId"></param>
        /// <param name="statistics"></param>
        void LogDisplayedUpdate(string updateId, DisplayStatistics statistics);


        void LogDownloadedUpdate(string updateId, DownloadStatistics statistics);

        /// <summary>
        /// Logs the result of an update installation.
        /// </summary>
        /// <param name="updateId"></param>
        /// <param name="statistics"></param>
        void LogInstalledUpdate(string updateId, InstallStatistics statistics);

        /// <summary>
        /// Logs which type of program invoked the update checking process.
        /// </summary>
        /// <param name="checkInvokerType"></param>
        void LogInitialCheckForUpdates(UpdateCheckInvokerType checkInvokerType);
    }
}
