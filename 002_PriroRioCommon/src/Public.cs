using PriroRio.Common.MIFSystemUtility;

namespace PriroRio.Common
{
    #region Enumerations
    public enum ErrorType
    {
        NoErrorMessage = 0,
        Unknown = 1,
        CheckingForUpdatesError = 2,
        InstallError = 3,
        DownloadError = 4,
        ConfigError = 5
    }

    /// <summary>
    /// Where a download is identified from
    /// </summary>
    public enum DownloadSource
    {
        GUID = 0,
        Url = 1
    }

    /// <summary>
    /// All the possible fields that can be specified in the config file for 
    /// an update
    /// </summary>
    public enum AllUpdateFields
    {
        Id = 0,
        Name = 1,
        DisplayVersion = 2,
        Description = 3,
        PluginType = 4,
        GoLive = 5,
        Critical = 6,
        Size = 7,
        GatingDays = 8,
        SoftwareType = 9,
        UpdateType = 10,
        SSPRequired = 11,
        SSPValid = 12,
        ActivationRequired = 13,
        Patch = 14
    }
    #endregion Enumerations

    #region Delegates
    public delegate void DownloadProgressHandler(object sender, DownloadEventArgs e);
    public delegate void DownloadFinished();
    public delegate void DownloadStatisticsHandler(object sender, DownloadStatisticsEventArgs e);
    #endregion Delegates
}
