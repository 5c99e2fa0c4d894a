/*
 * Drives the wizard's page navigation and sends every shared button press to the page currently
 * shown. Pages are resolved from the StructureMap container by interface type and shown through
 * the single wizard view. A back stack records the pages left behind on forward moves. The
 * Exception property is the one error slot the page presenters share: worker threads fill it, and
 * the completion handlers read it to decide whether to move to the error page. Install and
 * cached-catalog loading go straight to the update engine.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using PriroRio.Common;
using StructureMap;

namespace PriroRio.UpdatePresentation
{
    [Pluggable("Default")]
    public class UpdateServicePresenter : IUpdateServicePresenter
    {
        IUpdateServiceView updateServiceView;
        /// <summary>
        /// Holds the pages left by a ChangePage call with push set; the top entry is the page
        /// GoBack returns to.
        /// </summary>
        Stack<IPageView> backStackOfPages;
        IPageView currentPage;
        /// <summary>
        /// A null value means no failure has been recorded; page presenters set it from background
        /// threads and clear it before a retry.
        /// </summary>
        UpdateServiceException exception;
        IUpdateEngine engine;

        public UpdateServicePresenter(IUpdateEngine engine)
        {
            backStackOfPages = new Stack<IPageView>();
            this.engine = engine;
        }

        #region IUpdateServicePresenter Members

        public IView View
        {
            get { return updateServiceView; }
            set { updateServiceView = (IUpdateServiceView)value; }
        }

        public void DisplayPrivacyPolicy()
        {
            updateServiceView.DisplayPrivacyPolicy();
        }

        public void ChangePage(Type page, bool push)
        {
            // The type must resolve to an IPageView, for example typeof(IErrorPageView), or the
            // cast throws.
            IPageView nextPage = (IPageView) ObjectFactory.GetInstance(page);
            ChangePage(nextPage, push);
        }

        void ChangePage(IPageView nextPage, bool push)
        {
            // Only a push keeps the outgoing page for Back; a replacing move, as used for error
            // and result pages, leaves no way back to the page it replaced.
            if (push)
            {
                backStackOfPages.Push(currentPage);
            }
            currentPage = nextPage;

            // The view shows the page first, and then the page's Display fills it in and sets
            // which buttons are enabled.
            updateServiceView.DisplayPage(currentPage);
            currentPage.Display();
        }

        public void EnableUIElements(UIElements elements)
        {
            updateServiceView.EnableUIElements(elements);
        }

        public void Close()
        {
            updateServiceView.Close();
        }

        public void SetStatusLabel(int updatesCount, ulong updatesSize)
        {
            updateServiceView.SetStatusLabel(updatesCount, updatesSize);
        }

        public bool CanGoBack()
        {
            // One stacked page is enough to go back, for example after the welcome page pushed the
            // checking page.
            return (backStackOfPages.Count >= 1);
        }

        public UpdateServiceException Exception
        {
            get
            {
                return exception;
            }
            set
            {
                exception = value;
            }
        }

        public void GoBack()
        {
            if (CanGoBack())
            {
                // The leaving page's Back runs while it is still current, so it can cancel its
                // background workers before the popped page is shown again without a new push.
                currentPage.Presenter.Back();
                ChangePage(backStackOfPages.Pop(), false);
            }
        }

        #endregion

        #region Calls from the presenter
        public void DisplayOptionsDialog()
        {
            updateServiceView.DisplayOptionsDialog();
        }

        public void CancelPressed()
        {
            currentPage.Presenter.Cancel();
        }

        public void InstallPressed()
        {
            currentPage.Presenter.Install();
        }

        public void SaveUpdatesPressed()
        {
            currentPage.Presenter.SaveUpdatesList();
        }

        public void BackPressed()
        {
            GoBack();
        }

        public void FinishPressed()
        {
            updateServiceView.Close();
        }

        public void HelpPressed()
        {
            updateServiceView.DisplayHelp(currentPage.Presenter.HelpPage);
        }

        public void CheckForUpdatesPressed()
        {
            currentPage.Presenter.CheckForUpdates();
        }

        public void SelectAllPressed()
        {
            currentPage.Presenter.SelectAll();
        }

        public void SelectNonePressed()
        {
            currentPage.Presenter.SelectNone();
        }
        #endregion

        public void InstallUpdates()
        {
            // The wizard window is hidden while the engine installs, and it is closed once Install
            // returns.
            updateServiceView.HideUpdateService();
            engine.Install(false);
            updateServiceView.Close();
        }

        public bool LoadCachedCatalogs()
        {
            return engine.LoadCachedCatalogs(false);
        }
    }
}
