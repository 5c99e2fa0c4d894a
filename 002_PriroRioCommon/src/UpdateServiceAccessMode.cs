/*
 * Decides whether the update service may run: it is off when the local disable is set or the site
 * mode is Disabled (AskServer passes this test), and only otherwise is the license client asked,
 * whose answer is final.
 */
using StructureMap;


namespace PriroRio.Common
{
    [Pluggable("Default")]
    public class UpdateServiceAccessMode : IUpdateServiceAccessMode
    {
        /// <summary>
        /// Checks if the Update Service has been disabled 
        /// </summary>
        /// <returns></returns>
        public bool IsEnabled()
        {
            bool isEnabled = (UpdateConstants.LocalAdminDisable == false) &&
                             (UpdateConstants.SiteAdminDisable != SiteAdminModes.Disabled);
            if (isEnabled == true)
            {
                INiLmClient niLM_Client = ObjectFactory.GetInstance<INiLmClient>();
                isEnabled = niLM_Client.IsUpdateServiceAllowed();
            }
            return isEnabled;
        }
    }
}
