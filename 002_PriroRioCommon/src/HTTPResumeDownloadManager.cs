/*
 * Downloads a queue of files one after another, skipping any that already exist locally with the
 * expected MD5 checksum. StartDownload takes the first entry from the dictionary's value
 * enumerator. Download either marks that entry as previously downloaded or starts an
 * HTTPSingleFileDownloader on a thread-pool thread. OnDownloadComplete then validates the file,
 * and FinishDownload advances the shared enumerator and counter, so each item is started from the
 * previous item's completion callback. Progress and statistics events update the shared
 * DownloadInformation object and each item's statistics, and an error or cancel stops the chain,
 * leaving status flags for callers to poll.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Security.Cryptography;
using StructureMap;

namespace PriroRio.Common
{
    [Pluggable("Default")]
    public class HTTPResumeDownloadManager : IDownloadManager
    {
        /// <summary>
        /// Keyed by URL so the statistics callbacks, which carry only a URL, can find their item.
        /// </summary>
        Dictionary<string, DownloadItem> m_downloads = null;
        bool m_finished = false;
        bool m_error = false;
        bool m_errorFatal = false;
        bool m_canceled = false;
        /// <summary>
        /// Zero-based position of the current item, kept beside the enumerator because
        /// FinishDownload compares it with the item count to decide whether another item remains.
        /// </summary>
        int m_currentDownload = 0;
        IEnumerator<DownloadItem> m_enumerator;
        HTTPSingleFileDownloader m_downloader;
        DownloadInformation m_downloadInformation = null;

        public HTTPResumeDownloadManager()
        {
            m_downloads = new Dictionary<string, DownloadItem>();
            m_downloadInformation = new DownloadInformation();
            m_downloadInformation.TotalNumber = 0;
            m_downloadInformation.CurrentNumber = 0;
            m_downloadInformation.IsProgressKnown = false;

        }

        public void AddDownload(string name, string url, string local, string checksum)
        {
            DownloadItem item = new DownloadItem(name, url, local, checksum);
            // Dictionary.Add throws when the same URL is added twice.
            m_downloads.Add(url, item);
        }

        public void StartDownload()
        {
            if (m_downloads.Count > 0)
            {
                m_currentDownload = 0;
                m_enumerator = m_downloads.Values.GetEnumerator();
                m_enumerator.MoveNext();
                Download(m_enumerator.Current);
            }
        }

        public DownloadInformation GetDownloadInformation()
        {
            // CurrentNumber is one-based: while the second of three items downloads, CurrentNumber
            // is 2 and TotalNumber is 3.
            m_downloadInformation.CurrentName = m_enumerator.Current.Name;
            m_downloadInformation.CurrentNumber = m_currentDownload + 1;
            m_downloadInformation.TotalNumber = m_downloads.Count;
            return m_downloadInformation;
        }

        /// <summary>
        /// Checksums are compared in lower case on both sides, so the letter case of the expected
        /// checksum text does not matter.
        /// </summary>
        void Download(DownloadItem item)
        {
            // check that the file doesn't already exist
            if (File.Exists(item.Local))
            {
                //  check the checksums
                if (item.Checksum.ToLower() == FileUtils.GetMD5ChecksumForFile(item.Local).ToLower())
                {
                    // file is already downloaded and has matching MD5 checksum
                    // continue downloading next item
                    DownloadStatistics stats = new DownloadStatistics();
                    stats.PreviouslyDownloaded = true;
                    m_downloads[item.Url].Statistics = stats;
                    // Chains straight to the next item without starting a downloader, so a run
                    // where every file is already present completes synchronously inside
                    // StartDownload.
                    FinishDownload();
                    return;
                }
            }

            // start download
            m_downloader = new HTTPSingleFileDownloader();
            // A fresh downloader per item, so its error and cancel flags start clear; its events,
            // including DownloadComplete, fire on the thread-pool thread that AsyncDownload uses.
            m_downloader.DownloadComplete += this.OnDownloadComplete;
            m_downloader.ProgressChanged += this.OnDownloadProgress;
            m_downloader.StateChanged += this.OnStateChanged;
            m_downloader.DownloadStatisticsEvent += this.OnDownloadStatistics;
            m_downloader.AsyncDownload(item.Url, item.Local);
        }

        void OnStateChanged(object sender, DownloadEventArgs e)
        {
        }

        public DownloadStatistics GetDownloadStatistics(string url)
        {
            if (m_downloads.ContainsKey(url))
                return m_downloads[url].Statistics;
            else
                return null;
        }

        void OnDownloadStatistics(object sender, DownloadStatisticsEventArgs e)
        {
            m_downloads[e.Url].Statistics = e.Statistics;
        }

        void OnDownloadProgress(object sender, DownloadEventArgs e)
        {
            m_downloadInformation.IsProgressKnown = e.IsProgressKnown;
            m_downloadInformation.CurrentSize = (ulong)e.CompleteFileSize;
            // Bytes still to fetch: a 1000-byte file with 250 bytes read gives 750.
            m_downloadInformation.CurrentSizeLeft = (ulong)e.CompleteFileSize - (ulong)e.DownloadedSize;
            m_downloadInformation.TotalTime = e.TimeRemaining;
        }

        void OnDownloadComplete(object sender, EventArgs e)
        {
            // Returns without calling FinishDownload, so the chain stops on the current item and
            // Finished stays false; the flags copy the downloader's own classification.
            if (m_downloader.IsError() || m_downloader.IsCanceled())
            {
                m_error = m_downloader.IsError();
                m_canceled = m_downloader.IsCanceled();
                m_errorFatal = m_downloader.IsErrorFatal();
                return;
            }
            else if (!File.Exists(m_enumerator.Current.Local))
            {
                m_error = true;
                m_errorFatal = true;
                ObjectFactory.GetInstance<IReport>().LogError("File does not exist after downloading.", "File: {0}", m_enumerator.Current.Name);
                return;
            } else if( new FileInfo(m_enumerator.Current.Local).Length == 0)
            {
                // Empty and mismatched files are deleted, with any delete failure ignored; the
                // fatal error is recorded either way.
                try
                {
                    File.Delete(m_enumerator.Current.Local);
                }
                catch { }
                m_error = true;
                m_errorFatal = true;
                ObjectFactory.GetInstance<IReport>().LogError("File is empty after downloading.", "File: {0}", m_enumerator.Current.Name);
                return;
            } else  if (m_enumerator.Current.Checksum.ToLower() != FileUtils.GetMD5ChecksumForFile(m_enumerator.Current.Local).ToLower())
            {
                try
                {
                    File.Delete(m_enumerator.Current.Local);
                }
                catch { }
                m_error = true;
                m_errorFatal = true;
                // Statistics was stored by OnDownloadStatistics, which the downloader raises
                // before DownloadComplete whenever the download ended without an exception.
                m_enumerator.Current.Statistics.Success = false;
                ObjectFactory.GetInstance<IReport>().LogError("Checksum match failed.", "File: {0}", m_enumerator.Current.Name);
                return;
            }
            FinishDownload();
        }

        void FinishDownload()
        {
            // Example: with three items and m_currentDownload at 2, 3 > 3 is false, so the chain
            // ends here.
            if (m_downloads.Count > m_currentDownload + 1)
            {
                m_currentDownload++;
                m_enumerator.MoveNext();
                Download(m_enumerator.Current);
            }
            else
            {
                // Error paths return before reaching FinishDownload, so this branch is where
                // Finished becomes true.
                m_finished = !m_error;
            }
        }

        public void CancelDownload()
        {
            // Only sets the active downloader's cancel flag; it stops after its current chunk, and
            // the DownloadComplete that follows records IsCanceled.
            m_downloader.Cancel();
        }

        #region IDownloadManager Members

        

        public bool Finished
        {
            get { return m_finished; }
        }

        public bool IsError
        {
            get { return m_error; }
        }

        public bool IsErrorFatal
        {
            get { return m_errorFatal; }
        }

        public bool IsCanceled
        {
            get { return m_canceled; }
        }

        #endregion
    }
}
