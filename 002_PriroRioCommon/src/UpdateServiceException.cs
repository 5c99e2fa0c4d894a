/*
 * An exception that carries an ErrorType and a fatal flag alongside the usual message and inner
 * exception, both fixed at construction. The three constructors cover an explicit message with a
 * cause, a cause whose own message is reused, and a message with no cause.
 */
using System;

namespace PriroRio.Common
{
    /// <summary>
    /// This is the thrown by the UpdateService
    /// </summary>
    public class UpdateServiceException : Exception
    {
        private readonly ErrorType _errorType;
        private readonly bool _fatal;
        public UpdateServiceException(ErrorType type, string message, Exception innerException, bool fatal)
            : base(message, innerException)
        {
            _fatal = fatal;
            _errorType = type;
        }

        /// <summary>
        /// innerException must not be null, because its Message is read while the base constructor
        /// is called.
        /// </summary>
        public UpdateServiceException(ErrorType type, Exception innerException, bool fatal)
            : base(innerException.Message, innerException)
        {
            _fatal = fatal;
            _errorType = type;
        }

        public UpdateServiceException(ErrorType type, string internalMessage, bool fatal)
            : base(internalMessage)
        {
            _fatal = fatal;
            _errorType = type;
        }

        /// <summary>
        /// Get the error type - all persisted errors have a type
        /// </summary>
        public ErrorType GetErrorType
        {
            get
            {
                return _errorType;
            }
        }

        public bool Fatal
        {
            get
            {
                return _fatal;
            }
        }
    }
}
