using System;

namespace PriroRio.Common
{
    /// <summary>
    /// Class for caching display strings
    /// </summary>
    public class DisplayStatistics
    {
        /// <summary>
        /// Create the statistic
        /// </summary>
        /// <param name="shown"></param>
        /// <param name="serviceRequired"></param>
        /// <param name="error"></param>
        /// <param name="warning"></param>
        public DisplayStatistics(bool shown, bool serviceRequired, bool error, bool warning)
        {
            _shown = shown;
            _serviceRequired = serviceRequired;
            _error = error;
            _warning = warning;
        }

        public DisplayStatistics(bool shown, bool serviceRequired, bool error, bool warning, string message)
        {
            _shown = shown;
            _serviceRequired = serviceRequired;
            _error = error;
            _warning = warning;
            _message = message;
        }

        /// <summary>
        /// Should the item be shown
        /// </summary>
        public bool Shown
        {
            get
            {
                return _shown;
            }
            set
            {
                _shown = value;
            }
        }

        /// <summary>
        /// Service Required
        /// </summary>
        public bool ServiceRequired
        {
            get
            {
                return _serviceRequired;
            }
            set
            {
                _serviceRequired = value;
            }
        }

        /// <summary>
        /// There is an error
        /// </summary>
        public bool Error
        {
            get
            {
                return _error;
            }
            set
            {
                _error = value;
            }
        }

        /// <summary>
        /// There is a warning
        /// </summary>
        public bool Warning
        {
            get
            {
                return _warning;
            }
            set
            {
                _warning = value;
            }
        }

        /// <summary>
        /// Message about the problem on a warning or error
        /// </summary>
        public string Message
        {
            get
            {
                return _message;
            }
            set
            {
                _message = value;
            }
        }

        #region Instance Variables
        private bool _shown;
        private bool _serviceRequired;
        private bool _error;
        private bool _warning;
        private string _message = String.Empty;
        #endregion
    }
}
