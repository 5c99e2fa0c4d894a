/*
 * Presenter for a page whose Display only enables the Finish button and Options link on the parent
 * presenter; HelpPage names its help file. The view must be set through View, which casts to the
 * page's own view type.
 */
using StructureMap;
using PriroRio.Common;

namespace PriroRio.UpdatePresentation
{
  [Pluggable("Default")]
  public class NoUpdatesAvailablePagePresenter : UpdateServicePagePresenterBase, INoUpdatesAvailablePagePresenter
  {
    private INoUpdatesAvailablePageView m_view;

    public NoUpdatesAvailablePagePresenter(IUpdateServicePresenter parentPresenter)
      :base(parentPresenter)
    {
    }

    #region IPresenter Members

    public IView View
    {
      get
      {
        return m_view;
      }
      set
      {
        // Throws InvalidCastException if the view is not an INoUpdatesAvailablePageView.
        m_view = (INoUpdatesAvailablePageView)value;
      }
    }
    #endregion

    #region UpdateServicePagePresenterBase Members

    public override void Display()
    {
      parentPresenter.EnableUIElements(UIElements.FinishButton | UIElements.OptionsLink);
    }

    public override string HelpPage
    {
      get
      {
        return "US_NoUpdatesAvailablePage.html";
      }
    }

    #endregion
  }
}
