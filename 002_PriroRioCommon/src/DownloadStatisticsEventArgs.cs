/*
 * Carries the URL of an attempted download together with its DownloadStatistics record to event
 * handlers. Both values are stored as given, with no null check, and stay writable after
 * construction, so a handler can replace either one.
 */
using System;

namespace PriroRio.Common
{
    public class DownloadStatisticsEventArgs : EventArgs
    {
        
        private string _url = null;
        private DownloadStatistics _statistics = null;
        
        public DownloadStatisticsEventArgs(string url, DownloadStatistics statistics)
        {
            _url = url;
            _statistics = statistics;
        }

        /// <summary>
        /// URL of attempted download
        /// </summary>
        public string Url
        {
            get
            {
                return _url;
            }
            set
            {
                _url = value;
            }
        }

        /// <summary>
        /// Statistics on the download
        /// </summary>
        public DownloadStatistics Statistics
        {
            get
            {
                return _statistics;
            }
            set
            {
                _statistics = value;
            }
        }
    }
}
