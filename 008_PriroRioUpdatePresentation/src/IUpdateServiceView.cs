/*
 * Contract for the main window: it shows one page view at a time, enables UIElements flags, shows
 * the status label, help, options and privacy policy, and can hide or show itself.
 */
using StructureMap;
using PriroRio.Common;

namespace PriroRio.UpdatePresentation
{
	[PluginFamily("Default", IsSingleton = true)]
	public interface IUpdateServiceView : IView
	{
		void DisplayPrivacyPolicy();
          
		void DisplayPage(IPageView page);
          
		void Close();
          
		void EnableUIElements(UIElements elements);
		
		void SetStatusLabel(int count, ulong size);
		
		void DisplayHelp(string page);
		
	    void DisplayOptionsDialog();
	    
	    IUpdateServicePresenter Presenter {get;}

        void HideUpdateService();

        void ShowUpdateService();
    }
}
