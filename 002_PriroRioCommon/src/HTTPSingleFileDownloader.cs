/*
 * Downloads one URL into a local file, appending to any existing partial file so a transfer can
 * continue from the start point DownloadData supplies. Download reads the response stream in
 * 2048-byte chunks, writes each chunk and raises a progress event per chunk. After the loop it
 * raises a statistics event, and on every path the finally block closes both streams and raises
 * DownloadComplete. AsyncDownload runs the same method on a thread-pool thread, so all events fire
 * there. Cancel only sets a flag the loop checks after each chunk; callers read the error, fatal
 * and cancel flags through the Is methods once DownloadComplete fires.
 */
using System;
using System.Net;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Security.Cryptography;
using StructureMap;

namespace PriroRio.Common
{

    public class HTTPSingleFileDownloader
    {
        private const int ResponseBufferSize = 2048;
        bool m_canceled = false;
        bool m_error = false;
        bool m_errorFatal = false;
        private FileStream m_outputStream;

        // Instance event
        // Raised for every read
        public event DownloadProgressHandler ProgressChanged;

        //Raised if the item download state changes
        public event DownloadProgressHandler StateChanged;

        // Raised at completion
        public event EventHandler DownloadComplete;

        // Raised at completeion of download
        public event DownloadStatisticsHandler DownloadStatisticsEvent;

        private string m_destination = string.Empty;

        public string DownloadingTo { get { return m_destination; } }

        public void Cancel()
        {
            m_canceled = true;
        }

        private void FireDownloadComplete()
        {
            if (DownloadComplete != null)
                DownloadComplete(this, new EventArgs());
        }

        private void FireDownloadStatistics(string url, DownloadStatistics stats)
        { 
            if (DownloadStatisticsEvent != null)
                DownloadStatisticsEvent(this, new DownloadStatisticsEventArgs(url, stats));
        }

        public void Download(string url)
        {
            Download(url, "");
        }

        public void Download(string url, string dest)
        {
            DownloadData dlData = null;
            try
            {
                dlData = DownloadData.Create(url, dest);
                m_destination = dlData.DownloadLocation;
                FileInfo fi = new FileInfo(m_destination);
                // Creates the destination's directory chain if it is missing; nothing changes when
                // it already exists.
                fi.Directory.Create();
                // Append mode keeps the bytes already on disk; the counter below starts at
                // StartPoint so progress covers the whole file, not just this session.
                m_outputStream = fi.Open(FileMode.Append, FileAccess.Write);

                // call state event to indicate we are starting this download.
                FireStateEvent(dlData.DownloadState);

                int bytesRead;
                byte[] buffer = new byte[ResponseBufferSize];
                long totalBytesRead = dlData.StartPoint;
                DateTime startTime = DateTime.Now;
                long currentStartBytes = totalBytesRead;
                long ticksPerByte = 0;
                while ((bytesRead = dlData.DownloadStream.Read(buffer, 0, ResponseBufferSize)) > 0)
                {
                    totalBytesRead += bytesRead;

                    SaveReadIntoDestination(buffer, bytesRead);

                    // The rate uses only this session's bytes and time: after 2048 new bytes in
                    // 1,000,000 ticks, integer division gives 488 ticks per byte.
                    ticksPerByte = (DateTime.Now.Ticks - startTime.Ticks) / (totalBytesRead - currentStartBytes);

                    if (dlData.IsProgressKnown)
                        FireProgressEvent(totalBytesRead, dlData.FileSize, ticksPerByte);
                    else
                        FireProgressEvent();

                    // Checked after the chunk is written, so at most one more chunk reaches disk
                    // after Cancel.
                    if (m_canceled)
                        break;
                }

                DownloadStatistics stats = new DownloadStatistics();
                stats.Canceled = m_canceled;
                // Whole seconds, truncated by the cast.
                stats.Duration = (long)(DateTime.Now - startTime).TotalSeconds;
                stats.Time = DateTime.Now;
                stats.Size = dlData.FileSize;
                // A zero read means the stream reached its end; leaving the loop through cancel
                // keeps bytesRead positive and records failure.
                stats.Success = bytesRead == 0;
                FireDownloadStatistics(url, stats);
            }
            // these exceptions we expect occasionally as the user may cancel any operation.
            catch (IOException)
            {
                // Marked as a non-fatal error, while protocol errors and unexpected exceptions
                // below are fatal and logged.
                m_error = true;
                m_errorFatal = false;
            }
            catch (WebException ex)
            {
                m_error = true;
                // Only an HTTP protocol error, a response carrying an error status code, is fatal;
                // timeouts, connection failures and other statuses are not.
                if (ex.Status == WebExceptionStatus.ProtocolError)
                {
                    m_errorFatal = true;

                    ObjectFactory.GetInstance<IReport>().LogError("HTTPSingleFileDownloader:Download", "Web exception while downloading.  Status code: {0}", ex, ((HttpWebResponse)ex.Response).StatusCode);
                }
                else
                {
                    m_errorFatal = false;
                }
            }
            catch (Exception bubbleEx)
            {
                // Also catches the ArgumentException rethrown by SaveReadIntoDestination, so a
                // failed write ends as a fatal error; no exception path raises the statistics
                // event.
                m_error = true;
                m_errorFatal = true;
                ObjectFactory.GetInstance<IReport>().LogError("HTTPSingleFileDownloader:Download", "Exception while downloading", bubbleEx);
                
            }
            finally
            {
                if (dlData != null)
                {
                    dlData.Close();
                }
                if (m_outputStream != null)
                {
                    m_outputStream.Close();
                }
                // Raised once per call on every path, success or failure, so a listener always
                // gets a completion to react to.
                FireDownloadComplete();
            }
        }       

        public void AsyncDownload(string url)
        {
            // URL and destination are packed into a string array because WaitCallback takes a
            // single object.
            ThreadPool.QueueUserWorkItem(new WaitCallback(AsyncDownloadThread), new string[] { url, ""});
        }

        public void AsyncDownload(string url, string destFolder)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(AsyncDownloadThread), new string[] { url, destFolder });
        }

        private void AsyncDownloadThread(object state)
        {
            if (state is string[])
            {
                string[] array = state as string[];
                this.Download(array[0], array[1]);
            }
        }

        void FireStateEvent(string state)
        {
            if (StateChanged != null)
                StateChanged(this, new DownloadEventArgs(state));
        }

        void SaveReadIntoDestination(byte[] buffer, int bytesRead)
        {
            try
            {
                m_outputStream.Write(buffer, 0, bytesRead);
            }
            catch (ArgumentException ex)
            {
                // If we can't write the file, stop the download
                m_error = true;
                // Wraps the failure with the output file's name and rethrows, which leaves the
                // read loop and reaches the general catch in Download.
                throw new ArgumentException(String.Format("Error trying to save file \"{0}\": {1}", m_outputStream.Name, ex.Message), ex);
            }
        }

        void FireProgressEvent(long readBytes, long bytesTotal, long ticksPerByte)
        {
            if (ProgressChanged != null)
                ProgressChanged(this, new DownloadEventArgs(bytesTotal, readBytes, ticksPerByte));
        }

        void FireProgressEvent()
        {
            if (ProgressChanged != null)
                ProgressChanged(this, new DownloadEventArgs());
        }

        public bool IsError()
        {
            return m_error;
        }

        public bool IsErrorFatal()
        {
            return m_errorFatal;
        }

        public bool IsCanceled()
        {
            return m_canceled;
        }
    }
}
