using System;
using System.Collections.Generic;
using PriroRio.Common;
using StructureMap;

namespace PriroRio.Common
{
    public enum UpdateStrings
    {
        Name,
        Version,
        Description,
        PluginType,
        GoLive,
        RelatedId,
        MoreInfoUrl,
        Size
    }

    public enum UpdateInts
    {
        GatingDays,
        SoftwareType,
        UpdateType
    }

    public enum UpdateBools
    {
        Critical,
        Downloaded,
        Displayed,
        Toasted,
        SSPRequired,
        SSPValid,
        Patch
    }

    public enum UpdateHistoryStrings
    {
        Title,
        InstallDate,
        UpdateId,
        CacheSize,
        MoreInfoUrl,
        Description
    }

    public enum UpdateHistoryBools
    {
        Critical,
        Success,
        CanModify,
        Visible,
        Cached
    }

    public enum UpdateSoftwareType
    {
        ADE = 0,
        Application = 1,
        Module = 2,
        Toolkit = 3,
        Driver = 4,
        RunTime = 5,
        Utility = 6,
        API = 7,
        Firmware = 8,
        Reference = 9,
        Other = 10
    }

    public delegate void UncompressFinished();
    public delegate void InstallFinished(bool interactive);

    public delegate object UpdateFieldDelegate(AllUpdateFields field);

	public interface IUpdatePlugin
	{
        void ResetCatalog();
        
        // reset the download for the given id
        void ResetDownloading(bool resetLists);

		string GetUpdateMethod();

        int GetInstallOrder();

        bool DownloadCatalog();                       

        string DownloadCatalogForUpdate(string id);

        int ParseXml(string xml, UpdateFieldDelegate updateInfo);

        bool NeedUpdate(int update);

        void SetInstall(int update);

        void Download(DownloadFinished downloadFinished);

        void Uncompress(UncompressFinished uncompressFinished);

        void Install(bool interactive, InstallFinished installFinished);

        bool IsDownloaded(int update);

        void CancelDownload();

        void CancelCatalog();

        string Catalog { set; get; }

        bool IsFinishedDownloading();
        
        bool IsErrorDownloading();

        bool IsErrorUncompressing();

        bool IsErrorDownloadingFatal();

        bool IsFinishedUncompressing();

        DownloadInformation GetDownloadInformation();
		
		bool IsFinishedInstalling();
		
		string GetServerDateTime();
		
		bool IsHiddenUpdates();
		
		bool InstalledFilesChanged();
		
		// There are instances when two different ids can refer to the same product
		// this method will return if the two ids passed are the same product.
		bool IsSameProduct(int productOne, int productTwo);

        // Return a list of installation history entries for the plugin.
        IEnumerable<InstallHistoryEntry> GetInstallHistory();

        // Collect variable information about the system that could affect future downloads
        void CollectSystemInformation();

        // Check which update has higher version number _two is higher possibility true
        bool IsVersionGreater(int updateOne, int updateTwo);

        // Force download statistics to be logged, even if statistics reporting is disabled
        void SetForceDownloadStatisticsLogging(bool forceDownloadStatisticLogging);
	}
}
