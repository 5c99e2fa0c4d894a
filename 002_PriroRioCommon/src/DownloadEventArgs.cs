/*
 * Carries download progress to event handlers in one of three forms: byte counts with a per-byte
 * time rate, a bare marker meaning progress is unknown, or a state string. Only the byte-count
 * constructor sets IsProgressKnown to true, and only that form gives TimeRemaining a meaningful
 * value.
 */
using System;

namespace PriroRio.Common {
    public class DownloadEventArgs : EventArgs {
        string _downloadState;
        long _completeFileSize;
        long _ticksPerByte;
        long _downloadedSize;
        bool _isProgressKnown;

        public long CompleteFileSize {
            get {
                return _completeFileSize;
            }
            set {
                _completeFileSize = value;
            }
        }

        public long DownloadedSize {
            get {
                return _downloadedSize;
            }
            set {
                _downloadedSize = value;
            }
        }

        public DownloadEventArgs( long completeFileSize, long downloadedSize, long ticksPerByte ) {
            _completeFileSize = completeFileSize;
            _downloadedSize = downloadedSize;
            _ticksPerByte = ticksPerByte;
            _isProgressKnown = true;
        }

        public DownloadEventArgs() {
            _isProgressKnown = false;
        }

        /// <summary>
        /// The progress flag keeps its default of false here, and the sizes and rate stay 0.
        /// </summary>
        public DownloadEventArgs( string state ) {
            _downloadState = state;
        }

        public TimeSpan TimeRemaining {
            // Remaining bytes are multiplied by ticks per byte. For example, 1,000 bytes left at
            // 10,000 ticks per byte gives 10,000,000 ticks, which is one second.
            get { return new TimeSpan( ( _completeFileSize - _downloadedSize ) * _ticksPerByte ); }
        }

        public string DownloadState {
            get { return _downloadState; }
        }

        public bool IsProgressKnown {
            get { return _isProgressKnown; }
        }
    }
}
