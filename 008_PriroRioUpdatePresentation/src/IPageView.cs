/*
 * Base page view, which exposes its presenter through Presenter.
 */
namespace PriroRio.UpdatePresentation
{
	public interface IPageView : IView
	{
		void Display();
		
		UpdateServicePagePresenterBase Presenter {get;}
	}
}
