using System;
using StructureMap;
using PriroRio.Common;
using PriroRio.UpdatePluginBase;
using PriroRio.UpdateEngine;
using System.Xml;
using System.IO;
using System.Threading;

namespace PriroRio.UpdatePluginLaunchConditions
{
    public class UpdatePluginLaunchConditions : UpdatePluginBase.UpdatePluginBase, IUpdatePlugin
    {
        // The constructor.
        public UpdatePluginLaunchConditions()
        {
            base.ResetDownloading(true);
        }

        public override String GetUpdateMethod()
        {
            return "LaunchConditions";
        }

        public override int GetInstallOrder()
        {
            return 10;
        }

        public override bool NeedUpdate(int update)
        {
            // Never showed to the user, so don't ever show it as needed.
            return false;
        }

        // Pull from pipeline a list of launch condition updates and download and execute the installer if the installed version
        // is less than any of the versions pulled from the pipeline.
        public override bool DownloadCatalog()
        {
            string launchConditionsDownloadUrl = string.Empty;
            string launchConditionsDownloadChecksum = string.Empty;
            Version currentVersion = new Version(0, 0);

            // Invoke pipeline.
            XmlDocument response = new XmlDocument();
            response.LoadXml(QueryPipeline());
            if (Int32.Parse(response["packet"]["header"]["server"]["status"].GetAttribute("code")) != 0)
            {
                throw new Exception("Invalid status returned from server");
            }

            // The catalog stores the body of the pipeline response, not the whole packet.
            catalog = response["packet"]["body"].OuterXml;

            // Read the pipeline.
            if (response["packet"]["body"].ChildNodes.Count > 0)
            {
                foreach (EngineUpdate update in UpdateCatalog.FromXML(catalog).Updates)
                {
                    if (update.IsDisplayVersionGreaterThan(LaunchConditionEvaluationMSI.Version.ToString()) && update.IsDisplayVersionGreaterThan(currentVersion.ToString()))
                    {
                        try
                        {
                            XmlDocument pluginXml = new XmlDocument();
                            pluginXml.LoadXml(update.PluginXml);
                            if (pluginXml["plugin"]["updateProductCode"].InnerText == UpdateConstants.LaunchConditionsUPC)
                            {
                                launchConditionsDownloadUrl = pluginXml["plugin"]["downloadUrl"].InnerText;
                                launchConditionsDownloadChecksum = pluginXml["plugin"]["downloadChecksum"].InnerText;
                                currentVersion = update.ConvertDisplayVersionToVersion(update.DisplayVersion);
                            }
                        }
                        catch (Exception ex)
                        {
                            throw new Exception("Unable to parse pipeline XML", ex);
                        }
                    }
                }
            }

            if (launchConditionsDownloadUrl != string.Empty)
            {
                DownloadAndInstall(launchConditionsDownloadUrl, launchConditionsDownloadChecksum);
                LaunchConditionEvaluationMSI.Version = currentVersion;
            }
            return true;
        }

        private void DownloadAndInstall(string downloadUrl, string downloadChecksum)
        {
            string downloadFile = Path.GetTempFileName();
            downloader = ObjectFactory.GetInstance<IDownloadManager>();
            try
            {
                downloader.AddDownload("LaunchConditionEvaluation", downloadUrl, downloadFile, downloadChecksum);
                downloader.StartDownload();

                while (!downloader.IsError && !downloader.Finished)
                {
                    Thread.Sleep(100);
                }

                if (!downloader.IsError)
                {
                    IFileCompression fileCompression = ObjectFactory.GetNamedInstance<IFileCompression>("ZIP");
                    fileCompression.Uncompress(downloadFile, LaunchConditionEvaluationMSI.WritePath);
                }
                else
                {
                    throw new UpdateServiceException(ErrorType.NoErrorMessage, "Errror updating Launch Condition Evaluator", true);
                }
            }
            finally
            {
                File.Delete(downloadFile);
            }
        }

        private static string QueryPipeline()
        {
            // Invoke pipeline.
            IWebPipeline pipeline = ObjectFactory.GetInstance<IWebPipeline>();
            pipeline.ResetPipeline();
            pipeline.QueryOpenGroup(WsContentQueryType.WsContentQuery_And);
            // Make sure this is an update content type.
            pipeline.QueryAddTerm("contentType", "UPDATE");
            // Are we in the don't care condition?
            if (!UpdateConstants.InternalTesting)
            {
                pipeline.QueryAddTerm("status", "live");
            }
            string installedVersion = LaunchConditionEvaluationMSI.Version.ToString();
            // Get all MSI plugin updates.
            pipeline.QueryAddTerm("pluginType", "MSI");
            // Get all launch condition updates.
            pipeline.QueryAddTerm("updateProductCode", UpdateConstants.LaunchConditionsUPC);
            // Which new updates to the installed UPC is greater than the installed version?
            pipeline.QueryAddText("updateProductVersion", installedVersion, false, WsCompareType.WsCompareType_GreaterThan);
            // Look for any launch condition updates specifying a minimum version less than or equal to the installed version.
            pipeline.QueryAddText("minimumVersionTheUpdateWillUpdate", installedVersion, false, WsCompareType.WsCompareType_LessThanEqual);
            // Close the AND group.
            pipeline.QueryCloseGroup();
            // Submit the query to the server.
            pipeline.QuerySubmit(100, 0);
            do
            {
                // Wait until the result is obtained.
            }
            while (!pipeline.QueryCheck(100));

            // Set the pipeline shipment response for processing.
            return pipeline.QueryResult();
        }
    }
}
