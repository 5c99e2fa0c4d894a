/*
 * Welcome page: stacks introduction text, two date lines that start as "never", and two links that
 * pass their clicks to the presenter for options and the privacy policy. The presenter fills in
 * the dates through write-only properties, or replaces them with one error line, and asks through
 * DisplayDisabledMessage whether to go on.
 */
using System;
using System.Windows.Forms;
using StructureMap;

namespace PriroRio.UpdatePresentation
{
    [Pluggable("Default")]
    public class WelcomePageView : PageView, IWelcomePageView
    {
        private readonly Label lastCheckLabel, lastUpdateLabel;

        public WelcomePageView(IWelcomePagePresenter presenter)
            : base(presenter, "Welcome to the Update Service")
        {
            AddLabel("The Update Service finds updates for the software installed on this computer.");
            AddLabel("Click Check for updates to look for them now.");
            lastCheckLabel = AddLabel("Last check for updates: never");
            lastUpdateLabel = AddLabel("Last update installed: never");
            LinkLabel options = Add(new LinkLabel(), 22);
            options.Name = "welcomeOptionsLink";
            options.Text = "Change when to check for updates";
            options.LinkClicked += delegate { presenter.UpdateOptionsClicked(); };
            LinkLabel privacy = Add(new LinkLabel(), 22);
            privacy.Name = "privacyLink";
            privacy.Text = "Privacy policy";
            privacy.LinkClicked += delegate { presenter.PrivacyPolicyClicked(); };
        }

        public void ErrorGettingLastDates()
        {
            lastCheckLabel.Text = "The dates of the last check and update could not be read.";
            // Left empty, so the single error line above covers both dates.
            lastUpdateLabel.Text = String.Empty;
        }

        public DateTime LastCheckDate
        {
            // "g" gives the current culture's short date followed by its short time.
            set { lastCheckLabel.Text = "Last check for updates: " + value.ToString("g"); }
        }

        public DateTime LastUpdateDate
        {
            set { lastUpdateLabel.Text = "Last update installed: " + value.ToString("g"); }
        }

        public bool DisplayDisabledMessage()
        {
            // Returns true only when Yes is chosen.
            return Ask("The Update Service is disabled on this computer. Do you want to go on anyway?", MessageBoxButtons.YesNo) == DialogResult.Yes;
        }
    }
}
