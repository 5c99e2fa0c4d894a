using System;

namespace PriroRio.Common
{
    public class DownloadStatistics
    {
        #region Instance Variables
        /// <summary>
        /// Duration in seconds
        /// </summary>
        private long _duration;

        /// <summary>
        /// Time of event
        /// </summary>
        private DateTime _time;

        /// <summary>
        /// Size of download in bytes
        /// </summary>
        private long _size;

        /// <summary>
        /// Was the download a success
        /// </summary>
        private bool _success;

        /// <summary>
        /// Was the download canceled
        /// </summary>
        private bool _canceled;

        /// <summary>
        /// Previously Downloaded Already
        /// </summary>
        private bool _previouslyDownloaded;
        #endregion

        #region Properties
        /// <summary>
        /// Duration in seconds
        /// </summary>
        public long Duration
        {
            get
            {
                return _duration;
            }
            set
            {
                _duration = value;
            }
        }

        /// <summary>
        /// Time of event
        /// </summary>
        public DateTime Time
        {
            get
            {
                return _time;
            }
            set
            {
                _time = value;
            }
        }

        /// <summary>
        /// Size of download in bytes
        /// </summary>
        public long Size
        {
            get
            {
                return _size;
            }
            set
            {
                _size = value;
            }
        }

        /// <summary>
        /// Was the download a success
        /// </summary>
        public bool Success
        {
            get
            {
                return _success;
            }
            set
            {
                _success = value;
            }
        }

        /// <summary>
        /// Was the download canceled
        /// </summary>
        public bool Canceled
        {
            get
            {
                return _canceled;
            }
            set
            {
                _canceled = value;
            }
        }

        /// <summary>
        /// Previously Downloaded Already
        /// </summary>
        public bool PreviouslyDownloaded
        {
            get
            {
                return _previouslyDownloaded;
            }
            set
            {
                _previouslyDownloaded = value;
            }
        }
        #endregion
    }
}
