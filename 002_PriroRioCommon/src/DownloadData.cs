using System;
using System.IO;
using System.Net;

namespace PriroRio.Common
{
    /// <summary>
    /// The HTTP response for one download. When part of the file is already on disk, the request
    /// asks for the rest only, so the download resumes at StartPoint.
    /// </summary>
    public class DownloadData
    {
        private WebResponse response;
        private Stream stream;
        private string downloadLocation;
        private long startPoint;
        private long fileSize;

        private DownloadData() { }

        /// <summary>
        /// Starts the request. An empty destination downloads into the temp folder under the
        /// file name of the URL.
        /// </summary>
        public static DownloadData Create(string url, string dest)
        {
            DownloadData data = new DownloadData();
            data.downloadLocation = String.IsNullOrEmpty(dest)
                ? Path.Combine(Path.GetTempPath(), Path.GetFileName(new Uri(url).LocalPath))
                : dest;

            if (File.Exists(data.downloadLocation))
                data.startPoint = new FileInfo(data.downloadLocation).Length;

            try
            {
                data.response = Request(url, data.startPoint);
            }
            catch (WebException ex)
            {
                // The part on disk is not a part of this file (it is as long or longer): start over.
                HttpWebResponse failed = ex.Response as HttpWebResponse;
                if (data.startPoint == 0 || failed == null || failed.StatusCode != HttpStatusCode.RequestedRangeNotSatisfiable)
                    throw;
                failed.Close();
                data.startPoint = 0;
                data.response = Request(url, 0);
            }

            HttpWebResponse http = data.response as HttpWebResponse;
            if (data.startPoint > 0 && (http == null || http.StatusCode != HttpStatusCode.PartialContent))
            {
                // The server sends the whole file: drop the part on disk.
                File.Delete(data.downloadLocation);
                data.startPoint = 0;
            }

            data.fileSize = data.response.ContentLength < 0 ? -1 : data.startPoint + data.response.ContentLength;
            data.stream = data.response.GetResponseStream();
            return data;
        }

        private static WebResponse Request(string url, long startPoint)
        {
            WebRequest request = WebRequest.Create(url);
            HttpWebRequest http = request as HttpWebRequest;
            if (http != null && startPoint > 0)
                http.AddRange(startPoint);
            return request.GetResponse();
        }

        public string DownloadLocation
        {
            get { return downloadLocation; }
        }

        public string DownloadState
        {
            get { return startPoint > 0 ? "Resuming" : "Downloading"; }
        }

        public long StartPoint
        {
            get { return startPoint; }
        }

        public Stream DownloadStream
        {
            get { return stream; }
        }

        public bool IsProgressKnown
        {
            get { return fileSize > 0; }
        }

        public long FileSize
        {
            get { return fileSize; }
        }

        public void Close()
        {
            if (stream != null)
                stream.Close();
            if (response != null)
                response.Close();
        }
    }
}
