/*
 * Cache-removal wizard page with a title and one progress bar, which StartProgressBar switches to
 * marquee style so it animates without a known total.
 */
using System.Windows.Forms;
using StructureMap;

namespace PriroRio.UpdatePresentation
{
    [Pluggable("Default")]
    public class RemoveCachePageView : PageView, IRemoveCachePageView
    {
        private readonly ProgressBar progress;

        public RemoveCachePageView(IRemoveCachePagePresenter presenter)
            : base(presenter, "Removing the installer cache")
        {
            progress = AddProgressBar();
        }

        public void StartProgressBar()
        {
            progress.Style = ProgressBarStyle.Marquee;
        }
    }
}
