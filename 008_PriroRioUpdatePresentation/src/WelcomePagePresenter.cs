/*
 * Shows the first wizard page with the last check and update dates and offers to start a check.
 * Starting a check pushes the checking page, so Back returns here. When the update service is
 * disabled, the user sees a message and the wizard closes if the user does not choose to go on.
 */
using System;
using PriroRio.Common;
using StructureMap;

namespace PriroRio.UpdatePresentation
{
    [Pluggable("Default")]
    public class WelcomePagePresenter : UpdateServicePagePresenterBase, IWelcomePagePresenter
    {
        IWelcomePageView welcomePageView;

        #region Constructor
        public WelcomePagePresenter(IUpdateServicePresenter parentPresenter)
            : base(parentPresenter)
        {
        }
        #endregion

        #region IView Members

        public IView View
        {
            get
            {
                return welcomePageView;
            }
            set
            {
                welcomePageView = (IWelcomePageView)value;
            }
        }

        #endregion

        #region IPresenter Members

        public override string HelpPage
        {
            get
            {
                return "US_WelcomePage.html";
            }
        }

        #endregion

        #region IWelcomePagePresenter Members

        public override void CheckForUpdates()
        {
            // Pushed so the checking page can go back to this one.
            parentPresenter.ChangePage(typeof(ICheckingForUpdatesPageView), true);
        }

        public void UpdateOptionsClicked()
        {
            parentPresenter.DisplayOptionsDialog();
        }

        public void PrivacyPolicyClicked()
        {
            parentPresenter.DisplayPrivacyPolicy();
        }

        #endregion

        public override void Display()
        {
            try
            {
                // Resolved from the container here because this presenter takes no engine in its
                // constructor.
                IUpdateEngine engine = ObjectFactory.GetInstance<IUpdateEngine>();
                DateTime lastCheckDate = engine.GetLastCheckDate();
                DateTime lastUpdateDate = engine.GetLastUpdateDate();

                // DateTime.MinValue marks a date that was never recorded, so the view keeps its
                // default text for it.
                if (lastCheckDate != DateTime.MinValue)
                {
                    welcomePageView.LastCheckDate = lastCheckDate;
                }
                if (lastUpdateDate != DateTime.MinValue)
                {
                    welcomePageView.LastUpdateDate = lastUpdateDate;
                }
            }
            catch
            {
                // If we get any errors reading the dates, just continue on without setting
                // the dates.
                welcomePageView.ErrorGettingLastDates();
            }

            parentPresenter.EnableUIElements(UIElements.CheckForUpdatesButton | UIElements.CancelButton | UIElements.OptionsLink);

            IUpdateServiceAccessMode updateServiceAccessMode = ObjectFactory.GetInstance<IUpdateServiceAccessMode>();
            if (!updateServiceAccessMode.IsEnabled())
            {
                // A false answer from the disabled-service message closes the wizard; a true
                // one leaves the welcome page usable.
                if (!welcomePageView.DisplayDisabledMessage())
                {
                    parentPresenter.Close();
                }
            }
        }
    }
}
