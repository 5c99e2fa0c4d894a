/*
 * Contract for the single main-window presenter that page presenters call back into. It switches
 * pages, enables UIElements flags, sets the status label, holds an UpdateServiceException, and
 * receives the button and link presses from the view.
 */
using System;
using StructureMap;
using PriroRio.Common;

namespace PriroRio.UpdatePresentation
{
	[PluginFamily("Default", IsSingleton = true)]
	public interface IUpdateServicePresenter : IPresenter
	{
		void DisplayPrivacyPolicy();
        void ChangePage(Type page, bool push);
        void EnableUIElements(UIElements elements);
		void Close();

		void SetStatusLabel(int updatesCount, ulong updatesSize);
		
		UpdateServiceException Exception {get; set;}

	    bool CanGoBack();
        
	    void GoBack();
        void DisplayOptionsDialog();

        void CancelPressed();

        void InstallPressed();

        void SaveUpdatesPressed();

        void BackPressed();

        void FinishPressed();

        void HelpPressed();

        void CheckForUpdatesPressed();

        void SelectAllPressed();

        void SelectNonePressed();

	    void InstallUpdates();

	    bool LoadCachedCatalogs();
	}
}
