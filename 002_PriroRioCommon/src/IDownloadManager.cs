/*
 * Declares the contract for a download component: callers queue files with AddDownload, begin with
 * StartDownload, then poll progress and the completion and error flags, or cancel.
 */
using StructureMap;

namespace PriroRio.Common
{
    [PluginFamily("Default")]
    public interface IDownloadManager
    {
        void AddDownload(string name, string url, string local, string checksum);
        void StartDownload();
        DownloadInformation GetDownloadInformation();
        void CancelDownload();

        bool Finished { get; }

        bool IsError { get; }
        bool IsErrorFatal { get; }
        bool IsCanceled { get; }

        DownloadStatistics GetDownloadStatistics(string url);
    }
}
