namespace PriroRio.Common
{
	/// <summary>
	/// Information about an entry in the Install History.
	/// </summary>
	public class InstallHistoryEntry
	{
        private bool _success;
        private string _title;
	    private string _updateId;
        private int _returnCode;

        /// <summary>
        /// Blank constructor.
        /// </summary>
        public InstallHistoryEntry() {}

	    /// <summary>
	    /// Constructor to make it a ton simpler to initialize an install history entry
	    /// </summary>
	    /// <param name="title">Title of the update. (Hotfix title from VersionInfo)</param>
	    /// <param name="updateId">Internal Update Id from Product Updates server</param>
	    /// <param name="success">Did the install succeed</param>
	    /// <param name="returnCode">Windows Installer Return Code</param>
	    public InstallHistoryEntry(string title, string updateId, bool success, int returnCode)
	    {
	        _success = success;
	        _title = title;
	        _updateId = updateId;
	        _returnCode = returnCode;
	    }

		/// <summary>
		/// Whether or not the install was successful.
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
		/// Title of the update to display in the history.
		/// </summary>
		public string Title
		{
			get
			{
                return _title;    
			}
            set
            {
                _title = value; 
            }
		}

		/// <summary>
		/// Unique internal ID of the update.
		/// </summary>
		public string UpdateId
		{
			get
			{
                return _updateId;     
			}
            set
            {
                _updateId = value; 
            }
		}

        /// <summary>
        /// Return code from the Windows Installer
        /// </summary>
	    public int ReturnCode
	    {
	        get
	        {
	            return _returnCode;
	        }
            set
            {
                _returnCode = value;
            }
	    }
	}
}
