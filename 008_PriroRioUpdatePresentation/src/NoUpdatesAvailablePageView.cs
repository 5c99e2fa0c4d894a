/*
 * A page with only a fixed up-to-date message; it adds no behaviour of its own.
 */
using StructureMap;

namespace PriroRio.UpdatePresentation
{
    [Pluggable("Default")]
    public class NoUpdatesAvailablePageView : PageView, INoUpdatesAvailablePageView
    {
        public NoUpdatesAvailablePageView(INoUpdatesAvailablePagePresenter presenter)
            : base(presenter, "No updates available")
        {
            AddLabel("Your software is up to date.");
        }
    }
}
