/*
 * Drives one update run through steps that build on each other. DownloadCatalog fetches the
 * server's listing, ParseXml adds each update to the base updates list, Download and Uncompress
 * fetch and unpack what is missing, and Install hands everything to the installer engine at once.
 * Update numbers are indexes into that list. updatesToDownload, updatesToInstall and the finished
 * and error flags are the state the steps share. Download's callback runs on a pool thread, while
 * Uncompress and Install do their work on the calling thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using PriroRio.Common;
using PriroRio.UpdatePluginBase;
using StructureMap;

namespace PriroRio.UpdatePluginMSI
{
    /// <summary>
    /// Finds, downloads, unpacks and installs the updates of the installed products: the update
    /// server lists the live MSI updates of the installed products, each downloads as a zip that
    /// unpacks into the update's cache folder, and the installer engine (MetaSuite) installs them
    /// together from a suite definition.
    /// </summary>
    public class UpdatePluginMSI : UpdatePluginBase.UpdatePluginBase, IUpdatePlugin
    {
        /// <summary>
        /// True only while Uncompress runs; it switches GetDownloadInformation to unpacking
        /// progress.
        /// </summary>
        private bool isUncompressing;
        /// <summary>
        /// Count of updates unpacked so far in the current Uncompress call.
        /// </summary>
        private int uncompressed;
        /// <summary>
        /// ResetDownloading(true) replaces this list rather than clearing it, so a list returned
        /// earlier by GetInstallHistory keeps its entries.
        /// </summary>
        private List<InstallHistoryEntry> history = new List<InstallHistoryEntry>();

        public UpdatePluginMSI()
        {
            // Calls the base version directly, not this class's override; the fields here already
            // start from their initializers.
            base.ResetDownloading(true);
        }

        public override string GetUpdateMethod()
        {
            return "MSI";
        }

        private MSIUpdate Update(int update)
        {
            // Indexes the base updates list by the number ParseXml returned; the cast expects
            // every entry to be an MSIUpdate.
            return (MSIUpdate)updates[update];
        }

        public override bool DownloadCatalog()
        {
            XmlDocument response = new XmlDocument();
            response.LoadXml(QueryPipeline());
            // A response missing any of packet, header, server or status throws rather than
            // returning false, and any nonzero code throws as well.
            if (Int32.Parse(response["packet"]["header"]["server"]["status"].GetAttribute("code")) != 0)
            {
                throw new Exception("Invalid status returned from server");
            }

            // Only the body element, tag included, is kept as the catalog.
            catalog = response["packet"]["body"].OuterXml;
            return true;
        }

        /// <summary>
        /// Asks for the live MSI updates of every installed product newer than the installed version.
        /// </summary>
        private static string QueryPipeline()
        {
            IWebPipeline pipeline = ObjectFactory.GetInstance<IWebPipeline>();
            pipeline.ResetPipeline();
            // The query is AND(contentType UPDATE, status live unless internal testing, pluginType
            // MSI, OR over products of AND(product code, version greater than installed)); with
            // two installed products, the OR group holds two AND groups.
            pipeline.QueryOpenGroup(WsContentQueryType.WsContentQuery_And);
            pipeline.QueryAddTerm("contentType", "UPDATE");
            if (!UpdateConstants.InternalTesting)
            {
                pipeline.QueryAddTerm("status", "live");
            }
            pipeline.QueryAddTerm("pluginType", "MSI");
            pipeline.QueryOpenGroup(WsContentQueryType.WsContentQuery_Or);
            foreach (Product product in ObjectFactory.GetInstance<IMSIFramework>().GetInstalledProducts())
            {
                pipeline.QueryOpenGroup(WsContentQueryType.WsContentQuery_And);
                pipeline.QueryAddTerm("updateProductCode", product.Code);
                pipeline.QueryAddText("updateProductVersion", product.Version.ToString(), false, WsCompareType.WsCompareType_GreaterThan);
                pipeline.QueryCloseGroup();
            }
            pipeline.QueryCloseGroup();
            pipeline.QueryCloseGroup();
            pipeline.QuerySubmit(100, 0);
            // Spins until QueryCheck reports the result ready, so this method blocks its caller.
            while (!pipeline.QueryCheck(100))
            {
            }
            return pipeline.QueryResult();
        }

        public override int ParseXml(string xml, UpdateFieldDelegate updateInfo)
        {
            // The index Add returns becomes this update's number for every other method here.
            return updates.Add(MSIUpdate.FromXML(xml, updateInfo));
        }

        public override bool NeedUpdate(int update)
        {
            return Update(update).NeedUpdate();
        }

        public override bool IsSameProduct(int productOne, int productTwo)
        {
            // Updates count as the same product when their UpdateProductCode values are equal,
            // whatever their versions.
            return Update(productOne).UpdateProductCode == Update(productTwo).UpdateProductCode;
        }

        public override bool IsVersionGreater(int updateOne, int updateTwo)
        {
            // Strictly greater, so two updates of equal version give false both ways.
            return Update(updateOne).UpdateProductVersion > Update(updateTwo).UpdateProductVersion;
        }

        /// <summary>
        /// An update is downloaded when its cache folder holds its unpacked installer.
        /// </summary>
        public override bool IsDownloaded(int update)
        {
            // Only the presence of nidist.id is checked, not the rest of the unpacked files.
            return File.Exists(Path.Combine(Update(update).CacheLocation, "nidist.id"));
        }

        public override void ResetDownloading(bool resetLists)
        {
            base.ResetDownloading(resetLists);
            downloader = null;
            isUncompressing = false;
            if (resetLists)
                history = new List<InstallHistoryEntry>();
        }

        /// <summary>
        /// Downloads the updates set to install that are not downloaded yet, on a worker thread, and
        /// calls downloadFinished when done or failed.
        /// </summary>
        public override void Download(DownloadFinished downloadFinished)
        {
            base.Download(null);

            List<string> files = new List<string>();
            // Iterating a snapshot lets the loop move already unpacked updates from
            // updatesToDownload to updatesToInstall.
            foreach (int update in updatesToDownload.ToArray())
            {
                if (IsDownloaded(update))
                {
                    updatesToDownload.Remove(update);
                    updatesToInstall.Add(update);
                }
                else
                {
                    files.Add(Update(update).DownloadLocation);
                }
            }
            TemporaryDownloadCache.RemoveOldDownloadCacheItems(files, GetUpdateMethod());

            // With nothing to fetch, both finished flags are set and the callback runs at once on
            // the caller's thread.
            if (updatesToDownload.Count == 0)
            {
                isFinishedDownloading = true;
                isFinishedUncompressing = true;
                downloadFinished();
                return;
            }

            downloader = ObjectFactory.GetInstance<IDownloadManager>();
            foreach (int update in updatesToDownload)
            {
                MSIUpdate msi = Update(update);
                downloader.AddDownload(msi.Name, msi.DownloadUrl, msi.DownloadLocation, msi.DownloadChecksum);
                // Each download is recorded in the temporary cache by checksum and location before
                // the transfer starts; Uncompress removes the record once it unpacks the file.
                TemporaryDownloadCache.RecordDownloadCache(msi.DownloadChecksum, msi.DownloadLocation, GetUpdateMethod());
            }
            downloader.StartDownload();

            ThreadPool.QueueUserWorkItem(delegate
            {
                // Polls every 100 ms until the manager finishes, fails or is canceled.
                while (!downloader.Finished && !downloader.IsError && !downloader.IsCanceled)
                {
                    Thread.Sleep(100);
                }
                // A cancel counts as a download error.
                isErrorDownloading = downloader.IsError || downloader.IsCanceled;
                isErrorDownloadingFatal = downloader.IsErrorFatal;
                // Statistics are logged after a success, and after a failure only when forced.
                if (forceDownloadStatisticLogging || !isErrorDownloading)
                {
                    LogDownloadStatistics();
                }
                isFinishedDownloading = !isErrorDownloading;
                // Runs on the pool thread, not the thread that called Download.
                downloadFinished();
            });
        }

        /// <summary>
        /// Unpacks each download into its update's cache folder, recorded in the unzipped cache.
        /// </summary>
        public override void Uncompress(UncompressFinished uncompressFinished)
        {
            isUncompressing = true;
            uncompressed = 0;
            try
            {
                IFileCompression compression = ObjectFactory.GetNamedInstance<IFileCompression>("ZIP");
                // Walks updatesToDownload, which Download trimmed to the updates it fetched; the
                // list is not emptied here, so its Count stays the total for progress.
                foreach (int update in updatesToDownload)
                {
                    MSIUpdate msi = Update(update);
                    compression.Uncompress(msi.DownloadLocation, msi.CacheLocation);
                    // Records the unpacked folder under the update's id in the unzipped cache
                    // section.
                    ObjectFactory.GetInstance<IUpdateConfig>().SetObject(UpdateConfig.UnzippedCacheSection, msi.CacheLocation, msi.Id);
                    TemporaryDownloadCache.RemoveDownloadCache(msi.DownloadLocation, GetUpdateMethod());
                    updatesToInstall.Add(update);
                    uncompressed++;
                }
                isFinishedUncompressing = true;
            }
            catch (Exception e)
            {
                // The first failing update stops the loop; updates already unpacked stay in
                // updatesToInstall.
                report.LogError("UpdatePluginMSI:Uncompress", "Error uncompressing update", e);
                // The engine reads the errors of a plug-in that has not finished downloading.
                isFinishedDownloading = false;
                isErrorUncompressing = true;
                isErrorDownloadingFatal = true;
            }
            // On both the success and the failure path, the flag is cleared before the callback.
            isUncompressing = false;
            uncompressFinished();
        }

        public override DownloadInformation GetDownloadInformation()
        {
            if (!isUncompressing)
                return base.GetDownloadInformation();

            // During unpacking, the counts come from this class; with two of five unpacked,
            // CurrentNumber is 2 and TotalNumber is 5.
            DownloadInformation information = new DownloadInformation();
            information.Uncompressing = true;
            information.CurrentNumber = uncompressed;
            information.TotalNumber = updatesToDownload.Count;
            return information;
        }

        /// <summary>
        /// Writes the suite definition of the updates to install, runs the installer engine on it
        /// and records the result of each update from the engine's exit code.
        /// </summary>
        public override void Install(bool interactive, InstallFinished installFinished)
        {
            List<MSIUpdate> toInstall = new List<MSIUpdate>();
            foreach (int update in updatesToInstall)
            {
                toInstall.Add(Update(update));
            }

            int exitCode;
            try
            {
                // All updates go into one suite definition and one engine run, so they share a
                // single exit code.
                MetaSuiteConfigCreator creator = new MetaSuiteConfigCreator(toInstall, interactive);
                // The file lives in the temp folder under a fixed name and is overwritten on each
                // install.
                string suiteFile = Path.Combine(Path.GetTempPath(), "UpdateServiceSuite.xml");
                using (StreamWriter writer = new StreamWriter(suiteFile))
                {
                    new XmlSerializer(typeof(MetaSuiteConfig)).Serialize(writer, creator.Config);
                }

                ILaunchProcess launcher = ObjectFactory.GetInstance<ILaunchProcess>();
                // The arguments are the quoted suite path plus /quiet when not interactive, e.g.
                // "<temp>\UpdateServiceSuite.xml" /quiet.
                exitCode = launcher.Launch(UpdateConstants.MetaSuiteExe, String.Format("\"{0}\"{1}", suiteFile, interactive ? "" : " /quiet"), true);
            }
            catch (Exception e)
            {
                report.LogError("UpdatePluginMSI:Install", "Error installing updates", e);
                // -1 marks a failure before or during the launch, so every update is recorded as
                // failed.
                exitCode = -1;
            }

            // 3010: installed, a reboot is required.
            bool success = exitCode == 0 || exitCode == 3010;
            foreach (MSIUpdate update in toInstall)
            {
                // Each update gets a history entry carrying the shared result and exit code.
                history.Add(new InstallHistoryEntry(update.Name, update.Id, success, exitCode));
            }
            updatesToInstall.Clear();
            isFinishedInstalling = true;
            installFinished(interactive);
        }

        public override IEnumerable<InstallHistoryEntry> GetInstallHistory()
        {
            // Returns the live list, not a copy.
            return history;
        }
    }
}
