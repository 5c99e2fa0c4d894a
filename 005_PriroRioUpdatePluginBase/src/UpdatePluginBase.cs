using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.ComponentModel;
using System.ComponentModel.Design;

using PriroRio.Common;
using StructureMap;



namespace PriroRio.UpdatePluginBase
{
    public class UpdatePluginBase : IUpdatePlugin
    {
        // Provides report object for all of IUpdatePlugin's methods
        protected static readonly IReport report = StructureMap.ObjectFactory.GetInstance<IReport>();
 
        protected ArrayList updates;                    // holds available updates
        protected List<int> updatesToDownload;
        protected List<int> updatesToInstall;

        protected bool isFinishedInstalling = true;    // set to false while an update is being installed
        protected bool isFinishedDownloading = true;    // set to false while an update is being downloaded
        protected bool isFinishedUncompressing = true;  // set to false while an update is being decompressed
        protected bool isErrorDownloading;              // set when an error happens during downloading
        protected bool isErrorUncompressing;            // set when an error happens during uncompression
        protected bool isErrorDownloadingFatal;         // set when an error occurs where the app cannot continue
        protected bool forceDownloadStatisticLogging;   // set when we want to report downloads even if previously downloaded

        protected IDownloadManager downloader;
        protected string catalog;

        /// <summary>
        /// Resets the catalog.  Creates a new updates ArrayList.
        /// </summary>
        public virtual void ResetCatalog()
        {
            updates = new ArrayList();
        }

        /// <summary>
        /// Reinitializes all class variables for downloading and installing. Clears out errors, lists of actions and the like.
        /// </summary>
        /// <param name="resetLists"></param>
        public virtual void ResetDownloading(bool resetLists)
        {
            if (resetLists)
            {
                updatesToDownload = new List<int>();
                updatesToInstall = new List<int>();
            }
            isFinishedDownloading = updatesToDownload.Count == 0;
            isFinishedInstalling = (isFinishedDownloading && updatesToInstall.Count == 0);
            isErrorDownloading = false;
            isErrorUncompressing = false;
            isErrorDownloadingFatal = false;
            forceDownloadStatisticLogging = false;
        }
        /// <summary>
        /// Returns the String that represents this plugin's name
        /// </summary>
        /// <returns></returns>
        public virtual string GetUpdateMethod()
        {
            return "Base";
        }
        /// <summary>
        /// Returns the number that determines the priority of this plugin
        /// </summary>
        /// <returns></returns>
        public virtual int GetInstallOrder()
        {
            return 50;
        }
        /// <summary>
        /// Contacts the info source and fills this.Catalog with the XML string it gets
        /// </summary>
        public virtual bool DownloadCatalog()
        {
            return false;
        }
        public void SetForceDownloadStatisticsLogging(bool forceDownloadStatisticLogging)
        {
            this.forceDownloadStatisticLogging = forceDownloadStatisticLogging;
        }

        public string Catalog
        {
            get
            {
                return this.catalog; 
            }
            set
            {
                catalog = value;
            }
        }

        /// <summary>
        /// Pulls the update out of the catalog and downloads it. Returns the full path
        /// of the downloaded catalog.
        /// </summary>
        /// <param name="id">The ID number of the requested catalog</param>
        /// <returns>empty string</returns>
        public virtual string DownloadCatalogForUpdate(string id)
        {
            return string.Empty;
        }
        /// <summary>
        /// Takes the XML of an update and pulls out the information the update needs. Then it creates an update
        /// out of that information and stores in in the update List
        /// </summary>
        /// <param name="xml">The string of XML used to create the update object</param>
        public virtual int ParseXml(string xml, UpdateFieldDelegate updateInfo)
        {
            return updates.Add(BaseUpdate.FromXML(xml, updateInfo));
        }
        /// <summary>
        /// Checks an update to see if it is needed. Base always returns true.
        /// </summary>
        /// <param name="update">The update to check</param>
        /// <returns>returns true</returns>
        public virtual bool NeedUpdate(int update)
        {
            return ((BaseUpdate)this.updates[update]).NeedUpdate();
        }
        /// set an update to be downloaded
        public virtual void SetInstall(int update)
        {
            if (update < updates.Count)
            {
                isFinishedDownloading = false;
                isFinishedUncompressing = false;
                isFinishedInstalling = false;
                updatesToDownload.Add(update);
            }
            else
            {
                throw new ArgumentException("Update " + update + " does not exist");
            }
        }
        /// <summary>
        /// Uncompress all the updates that needed to be downloaded
        /// </summary>
        public virtual void Uncompress(UncompressFinished uncompressFinished)
        {
            if (isFinishedDownloading && updatesToInstall.Count > 0)
            {
                if (uncompressFinished != null) uncompressFinished();
            }
            else
            {
                throw new Exception("No updates set to uncompress");
            }
        }

        public virtual void Download(DownloadFinished downloadFinished)
        {
            if (updatesToDownload.Count > 0)
            {
                if (downloadFinished != null) downloadFinished();
            }
            else
            {
                throw new Exception("No updates set to download");
            }
        }

        /// <summary>
        /// Don't use this!
        /// </summary>
        public virtual void Install(bool interactive, InstallFinished installFinished)
        {
            isFinishedInstalling = true;
            installFinished(interactive);
        }
        /// <summary>
        /// Returns true if the installer is done
        /// </summary>
        /// <returns></returns>
        public virtual bool IsFinishedInstalling()
        {
            return isFinishedInstalling;
        }
        /// <summary>
        /// return the current time on the server
        /// </summary>
        /// <returns></returns>
        public virtual string GetServerDateTime()
        {
            return DateTime.Now.ToString();
        }
        /// <summary>
        /// returns if this update has been downloaded
        /// </summary>
        /// <returns></returns>
        public virtual bool IsDownloaded(int update)
        {
            return false;
        }
        
        protected void LogDownloadStatistics()
        {
            if (updatesToDownload.Count > 0)
            {
                IUpdateStatistics stats = StructureMap.ObjectFactory.GetInstance<IUpdateStatistics>();
                foreach (int selectedUpdate in updatesToDownload)
                {
                    BaseUpdate update = (BaseUpdate)updates[selectedUpdate];
                    DownloadStatistics downloadStatistics = downloader.GetDownloadStatistics(update.DownloadUrl);
                    if (!downloadStatistics.PreviouslyDownloaded || forceDownloadStatisticLogging)
                    {
                        stats.LogDownloadedUpdate(update.Id, downloadStatistics);
                    }
                }
            }            
        }
        public virtual void CancelDownload()
        {
            if (downloader != null)
            {
                downloader.CancelDownload();
            }
        }
        public virtual void CancelCatalog()
        {
            // Does nothing for base
        }
        public virtual bool IsFinishedDownloading()
        {
            return isFinishedDownloading;
        }
        public bool IsErrorDownloading()
        {
            return isErrorDownloading;
        }
        public bool IsErrorUncompressing()
        {
            return isErrorUncompressing;
        }
        public bool IsErrorDownloadingFatal()
        {
            return isErrorDownloadingFatal;
        }
        public virtual bool IsFinishedUncompressing()
        {
            return isFinishedUncompressing;
        }
        public virtual DownloadInformation GetDownloadInformation()
        {
            if (downloader == null)
            {
                DownloadInformation downloadInfo = new DownloadInformation();
                downloadInfo.TotalNumber = updatesToDownload.Count;
                return downloadInfo;
            }
            else
            {
                return downloader.GetDownloadInformation();
            }
        }
        public virtual bool IsHiddenUpdates()
        {
            return false;
        }
        public virtual bool InstalledFilesChanged()
        {
            return false;
        }
        public virtual bool IsSameProduct(int productOne, int productTwo)
        {
            return false;
        }

        public virtual IEnumerable<InstallHistoryEntry> GetInstallHistory()
        {
            return new List<InstallHistoryEntry>();
        }
        public virtual void CollectSystemInformation()
        {
            // Default does nothing
        }

        public virtual bool IsVersionGreater(int updateOne, int updateTwo)
        {
            throw new NotSupportedException();
        }
    }

    public class BaseUpdate
    {
        // the location of the update after it is downloaded
        protected string downloadLocation;
        // the checksum that is used to determine if the catalog file has been created already
        protected string downloadChecksum;
        // the url where the update lives (can be a node's guid or a url)
        protected string downloadUrl;
        // is the downloadUrl a GUID or an actual url?
        protected DownloadSource downloadSource;  
        // Name of the update
        protected string name;
        protected string id;

        [Browsable(false)]
        public string DownloadLocation
        {
            set { downloadLocation = value; }
            get 
            { 
                if (downloadLocation == null)
                {
                    downloadLocation = Path.Combine(Path.GetTempPath(), FileUtils.RemoveIllegalFileChars(String.Format("{0}{1}.{2}", name, downloadChecksum, "tmp")));
                }
                return downloadLocation;
            }
        }

        [Description("Name of this update")]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string Id
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
            }
        }
   
        [Browsable(false)]
        public string DownloadChecksum
        {
            set { downloadChecksum = value; }
            get { return downloadChecksum; }
        }
        [Browsable(false)]
        public string DownloadUrl
        {
            set { downloadUrl = value; }
            get { return downloadUrl; }
        }
        [Browsable(false)]
        public DownloadSource DownloadSource
        {
            set { downloadSource = value; }
            get { return downloadSource; }
        }

        /// <summary>
        /// pulls out information from the xml to fill the class variables
        /// </summary>
        /// <param name="xml">the string of XML </param>
        public static BaseUpdate FromXML(string xml, UpdateFieldDelegate updateInfo)
        {
            BaseUpdate update = new BaseUpdate();
            XmlDocument catalog = new XmlDocument();
            int numOfArgumentsSet = 0;
            try
            {
                catalog.LoadXml(xml);
                if (catalog.ChildNodes[0].Name == "plugin")
                {
                    foreach (XmlNode info in catalog.ChildNodes[0].ChildNodes)
                    {
                        switch (info.Name)
                        {
                            case "downloadUrl":
                                if (info.Attributes["source"] != null)
                                {
                                    update.DownloadSource = StringToDownloadSource(info.Attributes["source"].InnerText);
                                }
                                else
                                {
                                    throw new Exception();
                                }
                                update.DownloadUrl = info.InnerText;
                                numOfArgumentsSet++;
                                break;
                            case "downloadChecksum":
                                update.DownloadChecksum = info.InnerText;
                                numOfArgumentsSet++;
                                break;
                        }
                    }
                    if (numOfArgumentsSet != 2)
                    {
                        throw new ArgumentException("Not all required information present");
                    }
                }
                else
                {
                    throw new ArgumentException("Failed to get update plugin node");
                }
            }
            catch (Exception e)
            {
                throw new ArgumentException("Failed to parse update plugin", e);
            }
            update.Id = (string)updateInfo(AllUpdateFields.Id);
            return update;
        }

        /// <summary>
        /// Checks whether this update needs to be installed. Base updates always do.
        /// </summary>
        /// <returns></returns>
        public bool NeedUpdate()
        {
            return true;
        }    
        public static DownloadSource StringToDownloadSource(string source)
        {
            switch (source)
            {
                case "GUID":
                    return DownloadSource.GUID;
                case "Url":
                    return DownloadSource.Url;
                default:
                    throw new ArgumentException("Source not found");
            }
        }
    }

    public class TemporaryDownloadCache
    {
        public static void RecordDownloadCache(string checksum, string localFile, string plugin)
        {
            ObjectFactory.GetInstance<IUpdateConfig>().SetObject(UpdateConfig.DownloadCacheSection + plugin, localFile, checksum);
        }

        public static void RemoveDownloadCache(string localFile, string plugin)
        {
            if (File.Exists(localFile))
            {
                try
                {
                    File.Delete(localFile);
                }
                catch (IOException)
                {
                    // Just eat it.  It doesn't care.
                }
            }
            if (!File.Exists(localFile))
            {
                ObjectFactory.GetInstance<IUpdateConfig>().RemoveObject(UpdateConfig.DownloadCacheSection + plugin, localFile);
            }
        }

        public static void RemoveOldDownloadCacheItems(List<string> currentFiles, string plugin)
        {
            string[] keys = ObjectFactory.GetInstance<IUpdateConfig>().GetKeys(UpdateConfig.DownloadCacheSection + plugin, false);
            List<string> oldFiles = new List<string>();
            foreach (string filePath in keys)
            {
                if (!currentFiles.Contains(filePath))
                {
                    oldFiles.Add(filePath);
                }

            }
            if (oldFiles.Count > 0)
            {
                foreach (string filePath in oldFiles)
                {
                    RemoveDownloadCache(filePath, plugin);
                }
            }
        }
    }
}
