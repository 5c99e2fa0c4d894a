/*
 * A mutable snapshot of download progress that one part of the program fills in and another reads.
 * It covers the file in progress (number, name, bytes done and left, time) and the whole batch
 * (count, size, time), plus flags for whether progress can be measured and whether extraction is
 * under way. Every property is a plain get/set over its own field, so no value is derived from
 * another, and nothing keeps related values in step.
 */
using System;

namespace PriroRio.Common
{
    /// <summary>
    /// Class for holding information about downloads
    /// </summary>
    public class DownloadInformation
    {
        /// <summary>
        /// Is progress known
        /// </summary>
        public bool IsProgressKnown
        {
            get
            {
                // IsProgressKnown reads and writes _sizeKnown; no other field records this, so a
                // reader relies on this flag alone to know whether the size values carry meaning.
                return _sizeKnown;
            }
            set
            {
                _sizeKnown = value;
            }
        }

        /// <summary>
        /// Current File Number
        /// </summary>
        public int CurrentNumber
        {
            get
            {
                return _currentNumber;
            }
            set
            {
                _currentNumber = value;
            }
        }

        /// <summary>
        /// Current File Name
        /// </summary>
        public string CurrentName
        {
            get
            {
                return _currentName;
            }
            set
            {
                _currentName = value;
            }
        }

        /// <summary>
        /// Current Time Remaining
        /// </summary>
        public TimeSpan CurrentTime
        {
            get
            {
                return _currentTime;
            }
            set
            {
                _currentTime = value;
            }
        }

        /// <summary>
        /// Download Progress
        /// </summary>
        public ulong CurrentSize
        {
            get
            {
                return _currentSize;
            }
            set
            {
                _currentSize = value;
            }
        }

        /// <summary>
        /// Current File Size Remaining to Download
        /// </summary>
        public ulong CurrentSizeLeft
        {
            get
            {
                // Kept apart from CurrentSize: for a 100-byte file with 40 bytes done, the caller
                // stores 40 and 60 in two separate sets, and nothing here checks that they add up.
                return _currentSizeLeft;
            }
            set
            {
                _currentSizeLeft = value;
            }
        }

        /// <summary>
        /// Time for Total Download
        /// </summary>
        public TimeSpan TotalTime
        {
            get
            {
                return _totalTime;
            }
            set
            {
                _totalTime = value;
            }
        }

        /// <summary>
        /// Total Downloaded Files
        /// </summary>
        public int TotalNumber
        {
            get
            {
                return _totalNumber;
            }
            set
            {
                _totalNumber = value;
            }
        }

        /// <summary>
        /// Total Size of Downloaded Files
        /// </summary>
        public ulong TotalSize
        {
            get
            {
                return _totalSize;
            }
            set
            {
                _totalSize = value;
            }
        }

        /// <summary>
        /// Are we uncompressing files
        /// </summary>
        public bool Uncompressing
        {
            get
            {
                return _uncompressing;
            }
            set
            {
                _uncompressing = value;
            }
        }

        #region Instance Variables
        private bool _sizeKnown = false;
        private int _currentNumber = 0;
        /// <summary>
        /// _currentName has no initializer, so CurrentName returns null until set, unlike the
        /// numeric and time fields, which start at zero.
        /// </summary>
        private string _currentName;
        private TimeSpan _currentTime = TimeSpan.FromSeconds(0);
        private ulong _currentSize = 0;
        private ulong _currentSizeLeft = 0;
        private TimeSpan _totalTime = TimeSpan.FromSeconds(0);
        private int _totalNumber = 0;
        /// <summary>
        /// Sizes are ulong and cannot go below zero; in C#'s default unchecked context, subtracting
        /// a larger value from a smaller one before assigning wraps to a huge number instead of a
        /// negative.
        /// </summary>
        private ulong _totalSize = 0;
        private bool _uncompressing = false;
        #endregion
    }
}
