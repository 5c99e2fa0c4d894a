/*
 * Carries out the starter presenter's requests to the user: message boxes for information,
 * warnings, errors and the setup question, toasts through the injected toaster, a small modeless
 * cache-removal window and the main wizard window. The command line enters through
 * StartUpdateService and goes on to the presenter, which calls back into the methods here. The
 * cache-removal window keeps its form and bar in fields between the show, progress and hide calls.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using PriroRio.Common;
using StructureMap;

namespace PriroRio.UpdatePresentation
{
    /// <summary>
    /// The starter's messages and questions as message boxes, its toasts through IToaster, the
    /// cache-removal window, and the wizard window it builds and runs.
    /// </summary>
    [Pluggable("Default")]
    public class UpdateServiceStarterView : IUpdateServiceStarterView
    {
        private const string Title = "Update Service";
        private readonly IUpdateServiceStarterPresenter presenter;
        private readonly IToaster toaster;
        private Form cacheRemovingDialog;
        private ProgressBar cacheRemovingProgress;

        public UpdateServiceStarterView(IUpdateServiceStarterPresenter presenter, IToaster toaster)
        {
            this.presenter = presenter;
            this.toaster = toaster;
            // Registers this view with the presenter so that the presenter's later calls land
            // here.
            presenter.View = this;
        }

        public void StartUpdateService(ICommandLine line, bool isSingleInstance)
        {
            presenter.StartUpdateService(line, isSingleInstance);
        }

        public void RunMainWindow(Type page, bool loadFromCache)
        {
            IUpdateServiceView window = ObjectFactory.GetInstance<IUpdateServiceView>();
            // Cached catalogs are loaded before the window is shown and before any page is opened.
            if (loadFromCache)
                window.Presenter.LoadCachedCatalogs();
            // The first page shows in the open window, so that it can close the window.
            ((Form)window).Shown += delegate { window.Presenter.ChangePage(page, false); };
            // Blocks here, running the message loop, until the wizard window closes.
            Application.Run((Form)window);
        }

        private static void Show(string text, MessageBoxIcon icon)
        {
            MessageBox.Show(text, Title, MessageBoxButtons.OK, icon);
        }

        public void DisplayAnotherInstanceRunningMessage()
        {
            Show("The Update Service is already running.", MessageBoxIcon.Information);
        }

        public void DisplayUnableToChangeDisabledStateMessage()
        {
            Show("The Update Service could not be enabled or disabled.", MessageBoxIcon.Error);
        }

        public void DisplayUnableToChangeCacheStateMessage()
        {
            Show("The installer cache could not be turned on or off.", MessageBoxIcon.Error);
        }

        public void DisplayFailedCacheRemovalWarningMessage(List<string> undeletedDirectories)
        {
            // Puts each folder on its own line below the heading line.
            Show("These folders of the installer cache could not be removed:" + Environment.NewLine +
                String.Join(Environment.NewLine, undeletedDirectories.ToArray()), MessageBoxIcon.Warning);
        }

        public void DisplayNewConfigureSuccessMessage()
        {
            Show("The Update Service is set up to check for updates.", MessageBoxIcon.Information);
        }

        public void DisplayUnknownErrorMessage()
        {
            Show("The Update Service ran into an unknown error.", MessageBoxIcon.Error);
        }

        public bool DisplayNewInstallMessage()
        {
            // Returns true only when Yes is chosen.
            return MessageBox.Show("Do you want the Update Service to check for updates of your software on a schedule?",
                Title, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
        }

        private void Toast(string text, string buttonText, string arguments)
        {
            // Each toast names the service executable plus the argument string for its button,
            // such as -page display, and its second button text is Later.
            toaster.DisplayMessage(Title, text, buttonText, UpdateConstants.UpdateServiceExe, arguments, 1, "Later");
        }

        public void DisplayToastForUpdateServiceUpdate()
        {
            Toast("A newer Update Service is available.", "Update", "-page checking");
        }

        public void DisplayToastForNewAndOldUpdates(int newUpdates, int totalUpdates)
        {
            // With 3 new updates out of 10, the text reads "3 new updates are available, 10 in
            // all."
            Toast(String.Format("{0} new updates are available, {1} in all.", newUpdates, totalUpdates), "View", "-page display");
        }

        public void DisplayToastForNewUpdates(int newUpdates)
        {
            Toast(String.Format("{0} new updates are available.", newUpdates), "View", "-page display");
        }

        public void ToastNewInstallMessage()
        {
            Toast("Set the Update Service up to check for updates on a schedule.", "Set up", "-newInstallConfigureVerbose");
        }

        public void ShowCacheRemovingDialog()
        {
            // The bar and form are kept in fields so the progress and hide methods can reach them,
            // which means this method has to run before either of those.
            cacheRemovingProgress = new ProgressBar();
            cacheRemovingProgress.Style = ProgressBarStyle.Marquee;
            cacheRemovingProgress.Dock = DockStyle.Bottom;
            Label label = new Label();
            label.Text = "Removing the installer cache...";
            // The Fill label is added before the Bottom bar, and docking is laid out in reverse of
            // the add order, so the bar takes the bottom strip and the label takes the rest.
            label.Dock = DockStyle.Fill;
            cacheRemovingDialog = new Form();
            cacheRemovingDialog.Text = Title;
            cacheRemovingDialog.ClientSize = new System.Drawing.Size(320, 70);
            cacheRemovingDialog.FormBorderStyle = FormBorderStyle.FixedDialog;
            // No title-bar buttons; the code closes this window through HideCacheRemovingDialog.
            cacheRemovingDialog.ControlBox = false;
            cacheRemovingDialog.StartPosition = FormStartPosition.CenterScreen;
            cacheRemovingDialog.Controls.Add(label);
            cacheRemovingDialog.Controls.Add(cacheRemovingProgress);
            // Show is modeless and returns at once; DoEvents then lets the window paint before the
            // caller goes on with its work on this thread.
            cacheRemovingDialog.Show();
            Application.DoEvents();
        }

        public void SetCacheRemovingDialogProgress(int current, int count)
        {
            // Switches from the marquee set at show time to a filled bar. Maximum is set before
            // Value so the clamp uses it, and a count of 0 becomes 1: current 7 of count 5 shows 5
            // of 5.
            cacheRemovingProgress.Style = ProgressBarStyle.Continuous;
            cacheRemovingProgress.Maximum = Math.Max(count, 1);
            cacheRemovingProgress.Value = Math.Min(current, cacheRemovingProgress.Maximum);
            Application.DoEvents();
        }

        public void HideCacheRemovingDialog()
        {
            // Close and then Dispose release the window; the fields keep referring to it until the
            // next ShowCacheRemovingDialog replaces them.
            cacheRemovingDialog.Close();
            cacheRemovingDialog.Dispose();
        }
    }
}
