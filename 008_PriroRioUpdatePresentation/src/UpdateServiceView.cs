/*
 * Main wizard form: a fill panel that holds one page at a time, a row of links with a selection
 * status label, and a row of buttons beneath it. Each link and button only forwards to a
 * parameterless presenter method bound when the form is built. The presenter answers through
 * DisplayPage, EnableUIElements and SetStatusLabel to swap pages, enable controls and show the
 * selection total. Help and privacy requests open files under the service's Help folder, and
 * options open a modal dialog.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using PriroRio.Common;
using StructureMap;

namespace PriroRio.UpdatePresentation
{
    /// <summary>
    /// The wizard window: a page area, the buttons and links that the pages enable, and the status
    /// label. Each button and link calls its presenter's *Pressed method.
    /// </summary>
    [Pluggable("Default")]
    public class UpdateServiceView : Form, IUpdateServiceView
    {
        private readonly IUpdateServicePresenter presenter;
        private readonly IUrlLauncher urlLauncher;
        private readonly Panel pagePanel = new Panel();
        private readonly Label statusLabel = new Label();
        private readonly LinkLabel selectAllLink, selectNoneLink, saveLink, optionsLink;
        private readonly Button helpButton, backButton, checkForUpdatesButton, installButton, finishButton, cancelButton;

        public UpdateServiceView(IUpdateServicePresenter presenter, IUrlLauncher urlLauncher)
        {
            this.presenter = presenter;
            this.urlLauncher = urlLauncher;
            // The presenter holds this form before any of its controls exist.
            presenter.View = this;

            Text = "Update Service";
            ClientSize = new Size(640, 460);
            StartPosition = FormStartPosition.CenterScreen;
            pagePanel.Name = "pagePanel";
            pagePanel.Dock = DockStyle.Fill;

            FlowLayoutPanel links = Row(FlowDirection.LeftToRight);
            selectAllLink = Link(links, "selectAllLink", "Select all", presenter.SelectAllPressed);
            selectNoneLink = Link(links, "selectNoneLink", "Select none", presenter.SelectNonePressed);
            saveLink = Link(links, "saveLink", "Save list", presenter.SaveUpdatesPressed);
            optionsLink = Link(links, "optionsLink", "Options", presenter.DisplayOptionsDialog);
            statusLabel.Name = "statusLabel";
            statusLabel.AutoSize = true;
            statusLabel.Margin = new Padding(20, 3, 3, 3);
            links.Controls.Add(statusLabel);

            // Right-to-left flow puts Cancel, added first, at the far right, so from the left the
            // buttons read Help, Back, Check for updates, Install, Finish, Cancel.
            FlowLayoutPanel buttons = Row(FlowDirection.RightToLeft);
            cancelButton = Button(buttons, "cancelButton", "Cancel", presenter.CancelPressed);
            finishButton = Button(buttons, "finishButton", "Finish", presenter.FinishPressed);
            installButton = Button(buttons, "installButton", "Install", presenter.InstallPressed);
            checkForUpdatesButton = Button(buttons, "checkForUpdatesButton", "Check for updates", presenter.CheckForUpdatesPressed);
            backButton = Button(buttons, "backButton", "Back", presenter.BackPressed);
            helpButton = Button(buttons, "helpButton", "Help", presenter.HelpPressed);
            checkForUpdatesButton.Width = 130;

            // Docking runs in reverse of the add order: the buttons row takes the bottom edge
            // first, the links row sits above it, and the fill panel takes what is left.
            Controls.Add(pagePanel);
            Controls.Add(links);
            Controls.Add(buttons);
            // Runs only after every field is assigned. It leaves every link and button except Help
            // disabled, and the status label hidden, until a page enables them.
            EnableUIElements(UIElements.None);
        }

        private static FlowLayoutPanel Row(FlowDirection direction)
        {
            FlowLayoutPanel row = new FlowLayoutPanel();
            row.FlowDirection = direction;
            row.Dock = DockStyle.Bottom;
            row.Height = 34;
            row.Padding = new Padding(6, 4, 6, 0);
            return row;
        }

        private static LinkLabel Link(Control row, string name, string text, Action pressed)
        {
            LinkLabel link = new LinkLabel();
            link.Name = name;
            link.Text = text;
            link.AutoSize = true;
            // The presenter method is captured when the form is built, so each click calls that
            // same method and passes no event arguments.
            link.LinkClicked += delegate { pressed(); };
            row.Controls.Add(link);
            return link;
        }

        private static Button Button(Control row, string name, string text, Action pressed)
        {
            Button button = new Button();
            button.Name = name;
            button.Text = text;
            button.Click += delegate { pressed(); };
            row.Controls.Add(button);
            return button;
        }

        public IUpdateServicePresenter Presenter
        {
            get { return presenter; }
        }

        public void DisplayPage(IPageView page)
        {
            // Page changes may arrive from another thread; Invoke reruns this call on the form's
            // thread and waits for it to finish.
            if (InvokeRequired)
            {
                Invoke(new Action<IPageView>(DisplayPage), page);
                return;
            }
            Control control = (Control)page;
            control.Dock = DockStyle.Fill;
            // Only one page is shown at a time; Clear takes the previous page out of the panel
            // without disposing it.
            pagePanel.Controls.Clear();
            pagePanel.Controls.Add(control);
        }

        public void EnableUIElements(UIElements elements)
        {
            // Each control is enabled only when its flag is in the mask; Help is not part of the
            // mask and keeps its initial state.
            installButton.Enabled = (elements & UIElements.InstallButton) != 0;
            checkForUpdatesButton.Enabled = (elements & UIElements.CheckForUpdatesButton) != 0;
            backButton.Enabled = (elements & UIElements.BackButton) != 0;
            finishButton.Enabled = (elements & UIElements.FinishButton) != 0;
            cancelButton.Enabled = (elements & UIElements.CancelButton) != 0;
            selectAllLink.Enabled = (elements & UIElements.SelectAllLink) != 0;
            selectNoneLink.Enabled = (elements & UIElements.SelectNoneLink) != 0;
            saveLink.Enabled = (elements & UIElements.SaveLink) != 0;
            optionsLink.Enabled = (elements & UIElements.OptionsLink) != 0;
            statusLabel.Visible = (elements & UIElements.SelectedItemStatusLabel) != 0;
        }

        public void SetStatusLabel(int count, ulong size)
        {
            // The byte count is divided as a double and shown with one decimal, so 5,242,880 bytes
            // reads 5.0 MB.
            statusLabel.Text = String.Format("{0} selected, {1:0.0} MB to download", count, size / (1024.0 * 1024.0));
        }

        private void OpenPage(string page)
        {
            // The path is built as UpdateServicePath, then Help, then the page file name, and is
            // handed to the URL launcher.
            urlLauncher.LaunchUrl(Path.Combine(Path.Combine(UpdateConstants.UpdateServicePath, "Help"), page));
        }

        public void DisplayHelp(string page)
        {
            // A null page opens nothing.
            if (page != null)
                OpenPage(page);
        }

        public void DisplayPrivacyPolicy()
        {
            OpenPage("US_PrivacyPolicy.html");
        }

        public void DisplayOptionsDialog()
        {
            // The dialog is modal and owned by this form; the using block disposes it once it
            // closes.
            using (OptionsDialog dialog = ObjectFactory.GetInstance<OptionsDialog>())
                dialog.ShowDialog(this);
        }

        public void HideUpdateService()
        {
            Hide();
        }

        public void ShowUpdateService()
        {
            Show();
        }
    }
}
