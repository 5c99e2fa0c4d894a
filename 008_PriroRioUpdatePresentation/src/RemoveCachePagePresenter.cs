/*
 * Shows the remove-cache page with only Cancel and Options enabled and starts its progress bar.
 * Cancel uses the base behaviour and closes the wizard. No help page is set, so Help passes null
 * to the view.
 */
using PriroRio.Common;
using StructureMap;

namespace PriroRio.UpdatePresentation
{
    [Pluggable("Default")]
    public class RemoveCachePagePresenter : UpdateServicePagePresenterBase, IRemoveCachePagePresenter
    {
        #region Private member variables
        IRemoveCachePageView removeCachePageView;
        #endregion

        #region Constructor
        public RemoveCachePagePresenter(IUpdateServicePresenter parentPresenter)
            : base(parentPresenter)
        {
        }
        #endregion

        public override void Display()
        {
            parentPresenter.EnableUIElements(UIElements.CancelButton | UIElements.OptionsLink);

            removeCachePageView.StartProgressBar();
        }

        #region IView Members

        public IView View
        {
            get
            {
                return removeCachePageView;
            }
            set
            {
                removeCachePageView = (IRemoveCachePageView)value;
            }
        }

        #endregion
    }
}
