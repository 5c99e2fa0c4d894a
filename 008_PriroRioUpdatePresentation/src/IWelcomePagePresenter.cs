/*
 * Welcome page presenter that adds handlers for the options and privacy policy links.
 */
using StructureMap;

namespace PriroRio.UpdatePresentation
{
  [PluginFamily("Default", IsSingleton = true)]
    public interface IWelcomePagePresenter : IPagePresenter
    {
      void UpdateOptionsClicked();

      void PrivacyPolicyClicked();
    }
}
