namespace PriroRio.Common
{
    /// <summary>
    /// Description of a file to be downloaded, the local name on the computer and checksum.
    /// </summary>
    public class DownloadItem
    {
        private string name;
        private string url;
        private string local;
        private string checksum;
        private DownloadStatistics statistics;

        /// <summary>
        /// Constructor to DownloadItem class.
        /// </summary>
        /// <param name="name">Friendly name of the download</param>
        /// <param name="url">URL of the file</param>
        /// <param name="local">Local filename to download to.</param>
        /// <param name="checksum">Checksum the file must match after download.</param>
        public DownloadItem(string name, string url, string local, string checksum)
        {
            this.name = name;
            this.url = url;
            this.local = local;
            this.checksum = checksum;
            statistics = new DownloadStatistics();
        }

        /// <summary>
        /// Friendly name of the download
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }
        }

        /// <summary>
        /// URL of the download
        /// </summary>
        public string Url
        {
            get
            {
                return url;
            }
        }

        /// <summary>
        /// Local filename to download to.
        /// </summary>
        public string Local
        {
            get
            {
                return local;
            }
        }

        /// <summary>
        /// Checksum the file must match after download.
        /// </summary>
        public string Checksum
        {
            get
            {
                return checksum;
            }
            set
            {
                checksum = value;
            }
        }

        /// <summary>
        /// Statistics about the download,  such as percentage complete current
        /// status etc.
        /// </summary>
        public DownloadStatistics Statistics
        {
            get
            {
                return statistics;
            }
            set
            {
                statistics = value;
            }
        }
    }
}
