/*
 * Coordinates a set of update plugins through the update cycle: collecting system information,
 * downloading catalogs, choosing the updates that apply, and then downloading, uncompressing and
 * installing them. Plugins are loaded lazily on first use and visited in the plugin manager's
 * order. Catalogs are either downloaded (CheckForUpdates) or reloaded from a disk cache
 * (LoadCachedCatalogs); EvaluateUpdates then builds one shared update list that GetUpdate,
 * SetInstall, SetDisplayed and Activate read by index. Download and Install advance one plugin per
 * call and hand themselves to that plugin as the continuation, while error, cancel and
 * current-download state is kept in fields between calls.
 */
using System;
using System.IO;
using System.Text;
using PriroRio.Common;
using System.Collections.Generic;

namespace PriroRio.UpdateEngine
{
    /// <summary>
    /// This class implements IUpdateEngine and provides a layer on top of
    /// the update plugins which allows the service to easily support multiple
    /// plugins and multiple type of item updates.
    /// </summary>
    [StructureMap.Pluggable("Default")]
    public class UpdateEngine : IUpdateEngine
    {
        #region IUpdateEngine Methods

        /// <summary>
        /// The update list starts empty, so nothing can be read by index until EvaluateUpdates or
        /// LoadCachedCatalogs has filled it.
        /// </summary>
        public UpdateEngine(IPluginManager plugins, ISerialNumberManager serial, IReport report, IUpdateConfig config)
        {
            m_UpdateList = new ListDelayRemove<EngineUpdate>();
            m_Config = config;
            m_Plugins = plugins;
            m_SerialNumbers = serial;
            m_Report = report;
        }

        /// <summary>
        /// Collects all of the information on the system that
        /// is needed to perform updates.
        /// </summary>
        public void CollectSystemInformation()
        {
            // Per plugin work
            foreach (IUpdatePlugin plugin in AllPlugins())
            {
                // Collect system information
                plugin.CollectSystemInformation();
            }
        }

        /// <summary>
        /// Contacts a set of external sources of updates to see if updates
        /// are available.  Each provider uses a specific catalog to store
        /// information about the updates it has available.
        /// </summary>
        /// <returns>false if a catalog could not be downloaded, otherwise true</returns>
        public bool CheckForUpdates()
        {
            // Reset the update list so that no duplicate entries get added
            m_UpdateList.Clear();

            // m_Canceled is only ever assigned false in this class, so the download loop below
            // runs on every call.
            if (m_Canceled == false)
            {
                // Per plugin work
                foreach (IUpdatePlugin plugin in AllPlugins())
                {
                    // Download an updated catalog from the provider
                    if (DownloadCatalog(plugin) == false)
                    {
                        // Stops at the first failing plugin, so later plugins keep whatever
                        // catalog they held before, and the list stays empty because it was
                        // cleared above.
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Looks at the update catalogs from the providers to determine what
        /// updates apply to this system.  Creates an ordered list of the
        /// necessary updates, and filters out updates that are not needed.
        /// </summary>
        public void EvaluateUpdates(bool ignoreGating)
        {
            // Per plugin work
            foreach (IUpdatePlugin plugin in AllPlugins())
            {
                // Caches each plugin's current catalog before parsing it, so that
                // LoadCachedCatalogs can later rebuild the list without a download.
                WriteCatalogToDisk(plugin);

                // Accumulate all of the catalog updates that this plugin
                // has available
                foreach (EngineUpdate update in AccumulatePluginUpdates(ignoreGating, plugin))
                {
                    // Positions are assigned in accumulation order across all plugins; for
                    // example, two updates from the first plugin and one from the second get 0, 1
                    // and 2. They are renumbered after filtering.
                    update.EnginePosition = this.m_UpdateList.Count;
                    this.m_UpdateList.Add(update);
                }
            }

            // The serial number cache is refreshed at most once, and only when some update needs
            // SSP, because ComputeRequirements asks the serial number manager about entitlement
            // for exactly those updates.
            foreach (EngineUpdate update in m_UpdateList)
            {
                if (update.SspRequired)
                {
                    try
                    {
                        // The call starts a refresh, and the loop below blocks until the manager
                        // reports that the check has finished.
                        m_SerialNumbers.StartSerialNumberUpdate(true);
                        while (m_SerialNumbers.IsSerialNumberCheckInProgress()) ;
                    }
                    catch (Exception e)
                    {
                        // A failed refresh is logged and evaluation continues with whatever
                        // entitlement data the manager already holds.
                        m_Report.LogError("UpdateEngine:EvaluateUpdates", "Error updating the serial number cache", e);
                    }
                    break;
                }
            }

            ComputeRequirements(m_UpdateList, m_SerialNumbers);
        }

        /// <summary>
        /// Given the uncategorized updates from all of the update providers, this
        /// method figures out which updates are required for this system and
        /// in what order.
        /// </summary>
        private static void ComputeRequirements(ListDelayRemove<EngineUpdate> m_UpdateList, ISerialNumberManager m_SerialNumbers)
        {
            // First loop through every update available
            foreach (EngineUpdate update in m_UpdateList)
            {
                // For every other update
                foreach (EngineUpdate other in OtherVersions(m_UpdateList, update))
                {
                    // Determine relative version information
                    bool updateIsGreaterVersion = update.IsVersionGreaterThan(other);

                    // Determine if license is valid for both update and other
                    bool updateLicenseValid = ((update.SspRequired == false) || m_SerialNumbers.IsUserEntitledToProduct(update));

                    // Neither update is greater than the other, so both are treated as the same
                    // version.
                    bool sameVersion = (updateIsGreaterVersion == false) && (other.IsVersionGreaterThan(update) == false);

                    // As with update, an update that does not need SSP counts as licensed without
                    // asking the serial number manager.
                    bool otherLicenseValid = ((other.SspRequired == false) || m_SerialNumbers.IsUserEntitledToProduct(other));

                    bool sameLicense = (updateLicenseValid == otherLicenseValid);

                    // Each of the four flags below only leads to other being queued for removal;
                    // update itself is never removed in this pass. Worked case: A at version 2
                    // with a valid license and B at version 1 of the same product. Taking A as
                    // update gives swapUpdates, so B is removed; taking B as update, B is not
                    // greater and the versions differ, so no flag is set and A stays.
                    bool swapUpdates = (updateIsGreaterVersion) && (updateLicenseValid); // update greater, update license valid
                    // When update is newer but neither update nor other is licensed, the older one
                    // is still dropped so that only the newest version remains.
                    bool removeOthers = (updateIsGreaterVersion) && (updateLicenseValid == false) && (otherLicenseValid == false); // update greater, neither license valid
                    bool removeSelf = (sameVersion) && (updateLicenseValid) && (otherLicenseValid == false); // same version, update license is good, but other not 
                    // When versions and license states match, other is dropped unless other is a
                    // patch and update is not.
                    bool removeSelfPatchConflict = (sameVersion) && (sameLicense) && ((other.Patch == false) || (other.Patch == update.Patch)); // same version, same license state, no patch or patch conflict
                    
                    if (swapUpdates || removeOthers || removeSelf || removeSelfPatchConflict)
                    {
                        // Removal is only queued here, because m_UpdateList is still being
                        // enumerated by both loops; PerformRemove applies the queue after they
                        // finish.
                        m_UpdateList.DelayRemove(other);
                    }
                }
            }

            m_UpdateList.PerformRemove();
            for (int i = 0; i < m_UpdateList.Count; i++)
            {
                // Renumbers the survivors so that EnginePosition matches the index used by
                // GetUpdate and SetInstall.
                m_UpdateList[i].EnginePosition = i;
            }
        }

        /// <summary>
        /// Returns all updates in the update list for the same product as update
        /// </summary>
        private static IEnumerable<EngineUpdate> OtherVersions(ListDelayRemove<EngineUpdate> updateList, EngineUpdate update)
        {
            // Compares references, so an update only skips its own instance; an equal copy from
            // another plugin still counts as another version.
            foreach (EngineUpdate other in updateList)
            {
                // Skip any pointer equality (e.g. same object)
                if (update != other && other.IsSameProduct(update))
                {
                    yield return other;
                }
            }
        }

        /// <summary>
        /// Asks every plugin to stop its catalog work; the update list is left as it is.
        /// </summary>
        public void CancelCheck()
        {
            // Per plugin work
            foreach (IUpdatePlugin plugin in AllPlugins())
            {
                // Stop the check for updates
                plugin.CancelCatalog();
            }
        }

        private static void WriteCatalogToDisk(IUpdatePlugin plugin)
        {
            try
            {
                string catalogFile = UpdateConstants.GetCatalogCacheFileName(plugin.GetUpdateMethod());
                // The cache file name is chosen by the plugin's update method, so plugins with the
                // same method share one file.
                File.WriteAllText(catalogFile, plugin.Catalog);
            }
            catch
            {
                // Ignore this error
            }
        }

        /// <summary>
        /// The iterator runs lazily, so the catalog is parsed only when a caller enumerates the
        /// result, and a parse exception surfaces there.
        /// </summary>
        private static IEnumerable<EngineUpdate> AccumulatePluginUpdates(bool ignoreGating, IUpdatePlugin plugin)
        {
            string catalog = plugin.Catalog;
            if (catalog != null)
            {
                // A null or empty catalog yields no updates and skips parsing.
                if (catalog != string.Empty)
                {
                    UpdateCatalog updates = UpdateCatalog.FromXML(catalog);

                    // Accumulate all needed updates
                    foreach (EngineUpdate update in updates.Updates)
                    {
                        // Every parsed update is tied to its plugin before the need checks run,
                        // including updates that are then filtered out.
                        update.Plugin = plugin;
                        // Only updates that are needed and pass gating reach the caller;
                        // ignoreGating is passed to the gating check.
                        if (update.NeedUpdate() && update.GetNeedFromGating(ignoreGating))
                        {
                            yield return update;
                        }
                    }
                }
            }
        }

        private static bool DownloadCatalog(IUpdatePlugin plugin)
        {
            plugin.ResetCatalog();
            // The old catalog is reset first, so a failed download leaves the plugin without the
            // previous catalog.
            return plugin.DownloadCatalog();
        }

        /// <summary>
        /// Returns true only when a cached catalog exists, is less than 23 hours old, and parses;
        /// any exception, such as an unreadable file or malformed XML, gives false.
        /// </summary>
        private static bool ReadyFileForUpdates(bool ignoreGating, IUpdatePlugin plugin)
        {
            try
            {
                string catalogFile = UpdateConstants.GetCatalogCacheFileName(plugin.GetUpdateMethod());

                // Cache the file for 23 hours
                bool catalogExpired = DateTime.Now > (File.GetLastWriteTime(catalogFile).AddHours(23));

                // For example, a file written at 08:00 is reused until 07:00 the next day. A
                // missing file fails the File.Exists test, whatever age is computed for it.
                if (File.Exists(catalogFile) && (catalogExpired == false))
                {
                    // Reload the update file from disk so that if the download times out
                    // we still have something to go on
                    plugin.ResetCatalog();
                    // The plugin's catalog is replaced with the cached text even when that text
                    // turns out not to parse.
                    plugin.Catalog = File.ReadAllText(catalogFile);

                    // Load the updates to see if we really
                    // have a valid catalog
                    foreach (EngineUpdate _ in AccumulatePluginUpdates(ignoreGating, plugin)) { }

                    // The empty loop above forces the lazy parse, so a bad catalog throws inside
                    // this try and is reported as false.
                    return true;
                }
            }
            catch
            {
                // No we don't
                return false;
            }

            return false;
        }

        public void CancelDownload()
        {
            // The flag makes later Download calls stop before starting another plugin, until
            // ResetDownloads clears it.
            m_DownloadCanceled = true;

            foreach (IUpdatePlugin plugin in AllPlugins())
            {
                plugin.CancelDownload();
            }
        }

        /// <summary>
        /// Current-item fields come from the plugin that Download last started, so Download must
        /// have run at least once; the totals are summed over all plugins.
        /// </summary>
        public DownloadInformation GetDownloadInformation()
        {
            DownloadInformation final = new DownloadInformation();

            DownloadInformation state = m_CurrentDownload.GetDownloadInformation();
            final.IsProgressKnown = state.IsProgressKnown;
            final.CurrentName = state.CurrentName;
            final.CurrentNumber = state.CurrentNumber;
            final.CurrentSize = state.CurrentSize;
            final.CurrentSizeLeft = state.CurrentSizeLeft;
            final.CurrentTime = state.CurrentTime;
            final.Uncompressing = state.Uncompressing;

            foreach (IUpdatePlugin plugin in AllPlugins())
            {
                DownloadInformation pluginState = plugin.GetDownloadInformation();
                final.TotalNumber += pluginState.TotalNumber;
                final.TotalSize += pluginState.TotalSize;
                final.TotalTime += pluginState.TotalTime;
            }

            return final;
        }

        /// <summary>
        /// Returns false as soon as any plugin is still downloading or uncompressing. With no
        /// plugins loaded, AllPlugins loads them first.
        /// </summary>
        public bool IsFinishedDownloadingAndUncompressing()
        {
            foreach (IUpdatePlugin plugin in AllPlugins())
            {
                if ((plugin.IsFinishedDownloading() == false) ||
                    (plugin.IsFinishedUncompressing() == false))
                {
                    return false;
                }
            }

            return true;
        }

        public bool IsErrorDownloadingOrUncompressing()
        {
            return m_DownloadingOrUncompressingError;
        }

        public bool IsErrorDownloadingFatal()
        {
            return m_DownloadingOrUncompressingFatalError;
        }

        /// <summary>
        /// Concatenates each plugin's history in plugin order; nothing is removed or sorted.
        /// </summary>
        public List<InstallHistoryEntry> GetInstallHistory()
        {
            List<InstallHistoryEntry> history = new List<InstallHistoryEntry>();
            foreach (IUpdatePlugin plugin in AllPlugins())
            {
                history.AddRange(plugin.GetInstallHistory());
            }

            return history;
        }

        /// <summary>
        /// Each warning text is followed by a newline, including the last one; updates without
        /// warnings are logged with Warning left at its constructor value.
        /// </summary>
        private static void LogStatistics(EngineUpdate update)
        {
            DisplayStatistics stats = new DisplayStatistics(true, update.SspRequired, false, false);
            if (update.WarningMessages.Count > 0)
            {
                StringBuilder sb = new StringBuilder();

                foreach (WarningMessage warning in update.WarningMessages)
                {
                    sb.Append(warning.Text + "\n");
                }

                stats.Warning = true;
                stats.Message = sb.ToString();
            }
            IUpdateStatistics serviceAccess = StructureMap.ObjectFactory.GetInstance<IUpdateStatistics>();
            serviceAccess.LogDisplayedUpdate(update.Id, stats);
        }

        private static void LogStatistics(InstallHistoryEntry entry)
        {
            IUpdateStatistics serviceAccess = StructureMap.ObjectFactory.GetInstance<IUpdateStatistics>();
            serviceAccess.LogInstalledUpdate(entry.UpdateId, new InstallStatistics(entry.Title, entry.Success, entry.ReturnCode));
        }

        public int GetUpdateCount()
        {
            return m_UpdateList.Count;
        }

        public UpdateBase GetUpdate(int update)
        {
            return m_UpdateList[update];
        }

        /// <summary>
        /// Passing true logs display statistics once for each update and marks it displayed;
        /// passing false marks every update as toasted. An exception stops the loop, so later
        /// updates stay unmarked.
        /// </summary>
        public void SetDisplayed(bool displayedInUI)
        {
            try
            {
                foreach (EngineUpdate update in m_UpdateList)
                {
                    if (displayedInUI)
                    {
                        if (update.Displayed == false)
                        {
                            LogStatistics(update);
                            update.Displayed = true;
                        }
                    }
                    else
                    {
                        update.Toasted = true;
                    }
                }
            }
            catch (Exception e)
            {
                m_Report.LogError("UpdateEngine:SetDisplayed", "Exception setting displayed", e);
            }
        }

        /// <summary>
        /// The index is a list position, which matches EnginePosition after evaluation.
        /// </summary>
        public void SetInstall(int update)
        {
            m_UpdateList[update].SetInstall();
        }

        /// <summary>
        /// Clears the engine's cancel and error flags before resetting each plugin, so a new
        /// Download pass starts clean.
        /// </summary>
        public void ResetDownloads(bool resetLists)
        {
            m_DownloadCanceled = false;
            m_DownloadingOrUncompressingError = false;
            m_DownloadingOrUncompressingFatalError = false;

            foreach (IUpdatePlugin plugin in AllPlugins())
            {
                plugin.ResetDownloading(resetLists);
            }
        }

        public void SetForceDownloadStatisticsLogging(bool forceDownloadStatisticLogging)
        {
            foreach (IUpdatePlugin plugin in AllPlugins())
            {
                plugin.SetForceDownloadStatisticsLogging(forceDownloadStatisticLogging);
            }
        }

        /// <summary>
        /// Acts on one plugin per call: the first plugin that is not yet downloaded is either
        /// reported as an error, skipped when it has nothing to fetch, or started; otherwise the
        /// first downloaded plugin that is still compressed is uncompressed.
        /// </summary>
        public void Download()
        {
            foreach (IUpdatePlugin plugin in AllPlugins())
            {
                if (plugin.IsFinishedDownloading() == false)
                {
                    if (m_DownloadCanceled)
                    {
                        break;
                    }

                    if (plugin.IsErrorDownloading() || plugin.IsErrorUncompressing())
                    {
                        m_DownloadingOrUncompressingError = true;
                        // The fatal flag comes only from the plugin that failed, since the loop
                        // stops here.
                        m_DownloadingOrUncompressingFatalError = plugin.IsErrorDownloadingFatal();
                        break;
                    }

                    if (plugin.GetDownloadInformation().TotalNumber <= 0)
                    {
                        continue;
                    }

                    m_CurrentDownload = plugin;
                    // This method is passed in as the argument, so the plugin can call back into
                    // Download to move on to the next step.
                    plugin.Download(Download);
                    break;
                }
                else
                {
                    if (plugin.IsFinishedUncompressing() == false)
                    {
                        m_CurrentDownload = plugin;
                        plugin.Uncompress(Download);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Throws when no plugins are loaded, without trying to load them. Otherwise it starts the
        /// first plugin that has not finished installing and passes this method so the plugin can
        /// continue the chain; once every plugin is finished, it logs the install history.
        /// </summary>
        public void Install(bool interactive)
        {
            if (m_Plugins.Plugins.Count == 0)
            {
                throw new UpdateServiceException(ErrorType.InstallError, "No plugins configured for installing", true);
            }
            else
            {
                foreach (IUpdatePlugin plugin in AllPlugins())
                {
                    if (plugin.IsFinishedInstalling() == false)
                    {
                        plugin.Install(interactive, Install);
                        return;
                    }
                }

                bool saveTicks = false;
                foreach (IUpdatePlugin plugin in AllPlugins())
                {
                    foreach (InstallHistoryEntry entry in plugin.GetInstallHistory())
                    {
                        LogStatistics(entry);

                        // LastUpdateDate is written at most once per call, and only when at least
                        // one history entry succeeded.
                        if (entry.Success && saveTicks == false)
                        {
                            m_Config.SetObject(UpdateConfig.ActionsHistorySection, "LastUpdateDate", DateTime.Now.Ticks);
                            saveTicks = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Serial numbers are taken from the manager resolved from the container, not from the one
        /// passed to the constructor. A number is added once for every activation-required update
        /// it matches, so it can appear more than once.
        /// </summary>
        public void Activate()
        {
            try
            {
                List<string> serialNumbers = new List<string>();
                ISerialNumberManager serials = StructureMap.ObjectFactory.GetInstance<ISerialNumberManager>();

                foreach (SerialNumber number in serials.GetSerialNumbers().Values)
                {
                    foreach (EngineUpdate update in m_UpdateList)
                    {
                        if (update.ActivationRequired && number.IsSerialNumberForProduct(update, true))
                        {
                            serialNumbers.Add(number.Number);
                        }
                    }
                }

                // The licensing library is only resolved and called when at least one number
                // matched.
                if (serialNumbers.Count > 0)
                {
                    ILicensingLibraries licensing = StructureMap.ObjectFactory.GetInstance<ILicensingLibraries>();
                    licensing.ActivateSerialNumbers(serialNumbers);
                }
            }
            catch (Exception e)
            {
                m_Report.LogError("UpdateEngine:Activate", "Exception activating", e);
            }
        }

        public DateTime GetLastCheckDate()
        {
            // DateTime.MinValue is returned when no check date has been stored.
            return m_Config.GetDateTime(UpdateConfig.ActionsHistorySection, "LastCheckDate", DateTime.MinValue, false);
        }

        public DateTime GetLastUpdateDate()
        {
            return m_Config.GetDateTime(UpdateConfig.ActionsHistorySection, "LastUpdateDate", DateTime.MinValue, false);
        }

        /// <summary>
        /// Iterates all the plugins
        /// </summary>
        private IEnumerable<IUpdatePlugin> AllPlugins()
        {
            // Plugins are loaded on first use only when the manager holds none; a failed load
            // throws a configuration error from the first enumeration.
            if (m_Plugins.Plugins.Count == 0)
            {
                if (!m_Plugins.LoadPlugins())
                {
                    throw new UpdateServiceException(ErrorType.ConfigError, "Error loading plugins", true);
                }
            }

            foreach (IUpdatePlugin plugin in m_Plugins.Plugins)
            {
                yield return plugin;
            }
        }

        /// <summary>
        /// Any plugin whose installed files changed, or whose cache cannot be used, clears the list
        /// and returns false, so the caller must download catalogs instead. Otherwise it evaluates
        /// the cached catalogs and returns true only if at least one update applies.
        /// </summary>
        public bool LoadCachedCatalogs(bool ignoreGating)
        {
            foreach (IUpdatePlugin plugin in AllPlugins())
            {
                if (plugin.InstalledFilesChanged() || (ReadyFileForUpdates(ignoreGating, plugin) == false))
                {
                    m_UpdateList.Clear();
                    m_Canceled = false;
                    return false;
                }
            }
            EvaluateUpdates(ignoreGating);
            return m_UpdateList.Count > 0;
        }

        public bool IsUpdateServiceUpdateAvailable()
        {
            ILaunchProcess launcher = StructureMap.ObjectFactory.GetInstance<ILaunchProcess>();
            // Any exit code other than 1, including failure codes, is read as no update being
            // available.
            int result = launcher.Launch(UpdateConstants.UpdateUpdaterExe, "/check", true);

            // A result of 1 indicates the Update Service needs to be updated.
            return (result == 1);
        }

        #endregion

        #region IUpdateEngine Member Variables

        /// <summary>
        /// Filled by EvaluateUpdates, cleared by CheckForUpdates and by LoadCachedCatalogs on
        /// failure, and read by index from the public accessors.
        /// </summary>
        private ListDelayRemove<EngineUpdate> m_UpdateList;
        private bool m_Canceled = false;
        private IPluginManager m_Plugins;
        /// <summary>
        /// Set by Download just before it hands control to a plugin; GetDownloadInformation reads
        /// the current item from it.
        /// </summary>
        private IUpdatePlugin m_CurrentDownload;
        private ISerialNumberManager m_SerialNumbers;
        private IReport m_Report;
        private IUpdateConfig m_Config;
        /// <summary>
        /// These flags are set only by Download and cleared only by ResetDownloads, so they last
        /// across calls.
        /// </summary>
        private bool m_DownloadingOrUncompressingError = false;
        private bool m_DownloadCanceled = false;
        private bool m_DownloadingOrUncompressingFatalError = false;
        #endregion
    }
}
