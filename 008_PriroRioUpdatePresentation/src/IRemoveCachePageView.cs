/*
 * Page view for cache removal; it adds only a call that starts its progress bar.
 */
namespace PriroRio.UpdatePresentation
{
	public interface IRemoveCachePageView : IPageView
	{
		void StartProgressBar();
	}
}
