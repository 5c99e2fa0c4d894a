/*
 * Shows an overall label and bar for the whole run, plus a current label and bar for the file at
 * hand; callers set both pairs through these setters during downloading and unpacking.
 */
using System;
using System.Windows.Forms;
using StructureMap;

namespace PriroRio.UpdatePresentation
{
    [Pluggable("Default")]
    public class DownloadingPageView : PageView, IDownloadingPageView
    {
        private readonly Label overallLabel, currentLabel;
        private readonly ProgressBar totalProgress, currentProgress;

        public DownloadingPageView(IDownloadingPagePresenter presenter)
            : base(presenter, "Downloading updates")
        {
            overallLabel = AddLabel("Preparing the download...");
            totalProgress = AddProgressBar();
            currentLabel = AddLabel(String.Empty);
            currentProgress = AddProgressBar();
        }

        public void SetTotalProgress(int max, int value) { SetProgress(totalProgress, max, value); }
        public void SetCurrentProgress(int max, int value) { SetProgress(currentProgress, max, value); }

        public void SetOverallLabelDownloading(int current, int overall, TimeSpan timeLeft)
        {
            // hh:mm:ss shows only the hours part of the span, so 1 day 2 h 5 min reads 02:05:00.
            overallLabel.Text = String.Format("Downloading update {0} of {1}, {2:hh\\:mm\\:ss} left", current, overall, timeLeft);
        }

        public void SetOverallLabelDownloading(int current, int overall)
        {
            overallLabel.Text = String.Format("Downloading update {0} of {1}", current, overall);
        }

        public void SetCurrentLabelDownloading(string name, ulong sizeDownloaded, ulong sizeTotal)
        {
            // Sizes are whole kilobytes by integer division; 1,536,000 bytes reads 1500 KB, and
            // anything under 1024 bytes reads 0.
            currentLabel.Text = String.Format("{0}: {1} of {2} KB", name, sizeDownloaded / 1024, sizeTotal / 1024);
        }

        public void SetOverallLabelUncompressing()
        {
            overallLabel.Text = "Unpacking updates";
        }

        public void SetCurrentLabelUncompressing(int current, int total)
        {
            currentLabel.Text = String.Format("Unpacking update {0} of {1}", current, total);
        }

        public void SetCurrentProgressContinuous()
        {
            // Nothing here switches the bar back from Marquee, so the style stays once set.
            currentProgress.Style = ProgressBarStyle.Marquee;
        }
    }
}
