/*
 * Holds the outcome of one install: a name, a success flag and a return code, all set in the
 * constructor and still changeable through the properties afterward.
 */
namespace PriroRio.Common
{
    public class InstallStatistics
    {
        #region Constructor

        public InstallStatistics(string name, bool success, int returnCode)
        {
            m_name = name;
            m_success = success;
            m_returnCode = returnCode;
        }

        #endregion Constructor

        #region Private Members

        private string m_name;
        private bool m_success;
        /// <summary>
        /// Stored apart from the success flag, so a caller can record a return code alongside
        /// either success value.
        /// </summary>
        private int m_returnCode;

        #endregion Private Members

        #region Public Properties

        public string Name
        {
            set { m_name = value; }
            get { return m_name; }
        }

        public bool Success
        {
            set { m_success = value; }
            get { return m_success; }
        }

        public int ReturnCode
        {
            set { m_returnCode = value; }
            get { return m_returnCode; }
        }

        #endregion Public Properties
    }
}
