/*
 * Shows three step labels and one shared marquee bar; each Start and Stop pair marks one step as
 * running and then done. Start(1) turns "Checking for updates" into "> Checking for updates", and
 * Stop(1) cuts the two-character prefix and appends ": done".
 */
using System.Windows.Forms;
using StructureMap;

namespace PriroRio.UpdatePresentation
{
    [Pluggable("Default")]
    public class CheckingForUpdatesPageView : PageView, ICheckingForUpdatesPageView
    {
        private readonly Label[] steps = new Label[3];
        private readonly ProgressBar progress;

        public CheckingForUpdatesPageView(ICheckingForUpdatesPagePresenter presenter)
            : base(presenter, "Checking for updates")
        {
            steps[0] = AddLabel("Collecting system information");
            steps[1] = AddLabel("Checking for updates");
            steps[2] = AddLabel("Evaluating updates");
            progress = AddProgressBar();
            progress.Visible = false;
        }

        private void Start(int step)
        {
            steps[step].Text = "> " + steps[step].Text;
            progress.Style = ProgressBarStyle.Marquee;
            progress.Visible = true;
        }

        private void Stop(int step)
        {
            // Expects Start to have run first; without the "> " prefix, Substring(2) would drop
            // the label's first two letters instead.
            steps[step].Text = steps[step].Text.Substring(2) + ": done";
            // All steps share the bar, so stopping any step hides it until the next Start.
            progress.Visible = false;
        }

        public void StartCollectingProgress() { Start(0); }
        public void StopCollectingProgress() { Stop(0); }
        public void StartCheckingProgress() { Start(1); }
        public void StopCheckingProgress() { Stop(1); }
        public void StartEvaluatingProgress() { Start(2); }
        public void StopEvaluatingProgress() { Stop(2); }

        public void DisplayDisabledWithUpdateServiceUpdateMessage()
        {
            // The answer is ignored; with only OK, there is nothing to choose.
            Ask("A newer Update Service is available, but the Update Service is disabled on this computer.", MessageBoxButtons.OK);
        }

        public bool AskUserToUpdateUpdateService()
        {
            return Ask("A newer Update Service is available. Do you want to update the Update Service now?", MessageBoxButtons.YesNo) == DialogResult.Yes;
        }
    }
}
