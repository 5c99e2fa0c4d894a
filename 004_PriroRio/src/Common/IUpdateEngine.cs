namespace PriroRio.Common
{
    using System;
    using System.Collections.Generic;
    using StructureMap;

    /// <summary>
    /// Asynchronous, thread safe, UpdateEngine type.
    /// </summary>
    [PluginFamilyAttribute("Default", IsSingleton = true)]
    public interface IUpdateEngine
    {
        /// <summary>
        /// Collects and Exports the information used by the updater down to the sub scripts.
        /// </summary>
        void CollectSystemInformation();

        /// <summary>
        /// Checks for updates and stores list of available updates.
        /// This method is supposed to only be called synchronously.
        /// </summary>
        /// <returns>Returns true if update engine is implemented, returns false otherwise.
        /// ***At present, this should always return true.***</returns>
        bool CheckForUpdates();

        /// <summary>
        /// Evaluates the downloaded updates.
        /// </summary>
        /// <param name="ignoreGating">Whether to evaluate gating.</param>
        void EvaluateUpdates(bool ignoreGating);


        /// <summary>
        /// Loads the catalogs that were downloaded to the cache for updates on previous check for updates.
        /// </summary>
        /// <param name="ignoreGating">Whether to evaluate gating.</param>
        /// <returns>Whether the operation was successful (both the loading and evaluation of updates).</returns>
        bool LoadCachedCatalogs(bool ignoreGating);

        /// <summary>
        /// Gets number of available updates.
        /// </summary>
        /// <returns>The number of available updates.</returns>
        int GetUpdateCount();

        /// <summary>
        /// Gets the update according to the index provided.
        /// </summary>
        /// <param name="update">The specific update to get.</param>
        /// <returns>The update the index corresponds to if an update is available, otherwise null.</returns>
        UpdateBase GetUpdate(int update);

        /// <summary>
        /// Set to true if the update was displayed on screen.
        /// </summary>
        /// <param name="displayedInUI">true if the update was displayed, false otherwise.</param>
        void SetDisplayed(bool displayedInUI);

        /// <summary>
        /// Sets the update at a particular index to be download list.
        /// </summary>
        /// <param name="update">Index of the update to be set to the Install Handler.</param>
        void SetInstall(int update);

        /// <summary>
        /// Starts downloading all updates having had their install bit set.
        /// </summary>
        void Download();

        /// <summary>
        /// Gets information about the total downloaded size, total size, and current downloading file.
        /// </summary>
        /// <returns>Structure containing information about what is installed and what is being installed.</returns>
        DownloadInformation GetDownloadInformation();

        /// <summary>
        /// Installs all updates that are in the install list.
        /// </summary>
        /// <param name="interactive">true if allowing the user to interact, false otherwise.</param>
        void Install(bool interactive);

        /// <summary>
        /// Activates any parts of the installation which require it.
        /// </summary>
        void Activate();

        /// <summary>
        /// Gets the date of the last time updates were checked for.
        /// </summary>
        /// <returns>Date of last update check for all to see.</returns>
        DateTime GetLastCheckDate();

        /// <summary>
        /// Gets the date of the last install.
        /// </summary>
        /// <returns>Date of last install for all to see.</returns>
        DateTime GetLastUpdateDate();

        /// <summary>
        /// Resets downloads, resetting install bits and cleaning up downloaded files.
        /// </summary>
        /// <param name="resetLists">True if we should reset the avail/error lists, false if not.</param>
        void ResetDownloads(bool resetLists);

        /// <summary>
        /// Cancels downloads and cleans up downloaded files.
        /// </summary>
        void CancelDownload();

        /// <summary>
        /// Cancels updates check.
        /// </summary>
        void CancelCheck();

        /// <summary>
        /// Indicates whether the update engine has finished downloading and uncompressing the files received in
        /// the update catalog.
        /// </summary>
        /// <returns>True if finished downloading and uncompressing.</returns>
        bool IsFinishedDownloadingAndUncompressing();

        /// <summary>
        /// Indicates whether an error was encountered while downloading or uncompressing.
        /// </summary>
        /// <returns>True if an error was encountered while downloading or uncompressing.</returns>
        bool IsErrorDownloadingOrUncompressing();

        /// <summary>
        /// Indicates whether any fatal error was encountered while downloading.
        /// </summary>
        /// <returns>True if a fatal error was encountered while downloading.</returns>
        bool IsErrorDownloadingFatal();

        /// <summary>
        /// Returns the results from an install.
        /// </summary>
        /// <returns>A list of information about the installed software..</returns>
        List<InstallHistoryEntry> GetInstallHistory();

        /// <summary>
        /// Finds out whether an update is available for the Update Service (this application).
        /// </summary>
        /// <returns>Whether an update is available for the Update Service (this application).</returns>
        bool IsUpdateServiceUpdateAvailable();

        /// <summary>
        /// Sets the engine to log download statistics.
        /// </summary>
        /// <param name="forceDownloadStatisticLogging">Forces download statistics logging.</param>
        void SetForceDownloadStatisticsLogging(bool forceDownloadStatisticLogging);
    }
}
