/*
 * Root contract that pairs each presenter with its view, assigned through View.
 */
namespace PriroRio.UpdatePresentation
{
	public interface IPresenter
	{
		IView View {get; set;}
	}
}
