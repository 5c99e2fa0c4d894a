using System;

namespace PriroRio.Common
{
    /// <summary>
    /// Base class for accessing native CPipeline methods.  This object
    /// wraps up all native error codes and behaviors.
    /// </summary>
    /// <remarks>This is an abstract class for clients of this object.  Clients will
    /// work directly with implementers of this class.  This object
    /// should never be directly instantiated.
    /// </remarks>
    public abstract class PipelineBase
    {
        #region Pipeline Abstract Methods

        /// <summary>
        /// Pipeline submit wrapper.
        /// </summary>
        /// <param name="maxHits">Max number of entries to return.</param>
        /// <param name="timeout">Timeout.</param>
        /// <returns></returns>
        protected abstract Int32 _Submit(UInt32 maxHits, UInt32 timeout);

        /// <summary>
        /// Pipeline check wrapper.
        /// </summary>
        /// <param name="wait">Millisecond timeout to wait before giving
        /// up waiting on response.</param>
        /// <returns></returns>
        protected abstract Int32 _Check(UInt32 wait);

        /// <summary>
        /// Pipeline reset wrapper. 
        /// </summary>
        /// <returns></returns>
        protected abstract Int32 _Reset();

        /// <summary>
        /// Pipeline cancel wrapper.
        /// </summary>
        /// <returns></returns>
        protected abstract Int32 _Cancel();

        #endregion

        /// <summary>
        /// Constructor to base Pipeline class.
        /// </summary>
        public PipelineBase()
        {

        }

        #region QueryX Methods - All wrapping up _X calls, converting returns into exceptions.

        /// <summary>
        /// Pipeline submit method.  Capable of throwing an Exception when
        /// an error return is received from the DLL.
        /// </summary>
        /// <param name="maxHits">Maximum feed entries to return.</param>
        /// <param name="timeout">Maximum amount of time to wait.</param>
        /// <returns>On true,  we have results,  on false we do not.</returns>
        /// <remarks>Clients call this method to submit a pipeline request,  and then
        /// call QueryCheck() to see when results are available.</remarks>
        public virtual bool QuerySubmit(UInt32 maxHits, UInt32 timeout)
        {
            return PipelineErrorToBool(_Submit(maxHits, timeout));
        }

        /// <summary>
        /// Pipeline check method for checking on a request.  This method
        /// is capable of throwing an Exception through _X method calls.
        /// </summary>
        /// <param name="wait">A "Magic" number of milliseconds to wait,  
        /// constructed from GetPipelineTimeout() - _timeoutUsed. </param>
        /// <returns>True when a response to a QueryCheck is available,
        /// false otherwise.</returns>
        public virtual bool QueryCheck(UInt32 wait)
        {
            return PipelineErrorToBool(_Check(wait));
        }

        /// <summary>
        /// Private method to the class for processing the error codes.
        /// </summary>
        /// <param name="error">Native return code.</param>
        /// <returns>Value to return to the client.</returns>
        private bool PipelineErrorToBool(Int32 error)
        {
             PipelineReturnCode pipelineError = (PipelineReturnCode) error;
            switch (pipelineError)
            {
                case PipelineReturnCode.Success:
                    {
                        return true;
                    }
                case PipelineReturnCode.RequestActive:
                    {
                        return false;
                    }
                default:
                    {
                        // If a unknown return is received,  then
                        // try the Stage Result routine.
                        CheckResult(error);
                        return false;
                    }
            }
        }

        /// <summary>
        /// Pipeline cancel method.  Capable of throwing an Exception.
        /// </summary>
        /// <remarks>When a Cancel request is successfully submitted,  clients will 
        /// need to call QueryCheck again.  When the check times out,  cancel only has been
        /// successful if QueryCheck continues to return False.</remarks>
        public virtual void QueryCancel()
        {
            CheckResult(_Cancel());
        }

        /// <summary>
        /// Pipeline reset method.  Capable of throwing an Exception.
        /// </summary>
        public virtual void QueryReset()
        {
            CheckResult(_Reset());
        }

        /// <summary>
        /// Check the result to see if it was successful.
        /// </summary>
        /// <param name="returnValue">Return code value to check.</param>
        /// <remarks>Will throw an exception
        /// due to a native return.  An implementer can override to support additional
        /// messages,  however,  changes must still call this base method.</remarks>
        protected virtual void CheckResult(Int32 returnValue)
        {
            if ((PipelineReturnCode) returnValue != PipelineReturnCode.RequestInactive &&
                returnValue != (Int32) PipelineReturnCode.Success)
            {
                throw new Exception("Pipeline Error: " + returnValue);
            }
        }
        #endregion
    }
}
