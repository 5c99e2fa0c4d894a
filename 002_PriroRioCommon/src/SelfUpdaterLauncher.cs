using StructureMap;

namespace PriroRio.Common
{
    [StructureMap.PluggableAttribute("Default")]
    public class SelfUpdaterLauncher: ISelfUpdaterLauncher
    {
        #region Constructor

        public SelfUpdaterLauncher(ILaunchProcess proc)
        {
            m_proc = proc;
        }
        #endregion Constructor

        #region Private Members

        ILaunchProcess m_proc;

        #endregion Private Members

        #region Public Methods

        /// <summary>
        /// Launch the self update service
        /// </summary>
        /// <param name="silentLaunch">
        /// Whether or not IxleRel is being launched silently - if true,
        /// /updateUpdateServiceSilent is passed instead of /updateUpdateService
        /// </param>
        public void LaunchSelfUpdater(bool silentLaunch)
        {
            if (silentLaunch)
            {
                m_proc.Launch(UpdateConstants.UpdateUpdaterExe, 
                    "/updateUpdateServiceSilent",
                    false);
            }
            else
            {
                m_proc.Launch(UpdateConstants.UpdateUpdaterExe,
                    "/updateUpdateService",
                    false);
            }
        }
        #endregion Public Methods
    }
}
