/*
 * Base contract for a page presenter: a view plus a Display step.
 */
namespace PriroRio.UpdatePresentation
{
	public interface IPagePresenter : IPresenter
    {
        void Display();
    }
}
