/*
 * Drives the final page: Display enables the Finish button and Options link on the parent
 * presenter, then fills the view with the install history fetched from the update engine resolved
 * through ObjectFactory. The view must be assigned through View before Display runs.
 */
using System.Collections.Generic;
using StructureMap;
using PriroRio.Common;

namespace PriroRio.UpdatePresentation
{
  [Pluggable("Default")]
  public class FinalDialogPagePresenter : UpdateServicePagePresenterBase, IFinalDialogPagePresenter
  {
    private IFinalDialogPageView m_view;

    public FinalDialogPagePresenter(IUpdateServicePresenter parentPresenter)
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
        // Throws InvalidCastException if the view is not an IFinalDialogPageView.
        m_view = (IFinalDialogPageView)value;
      }
    }

    #endregion

    #region UpdateServicePagePresenterBase Members

    public override string HelpPage
    {
      get
      {
        return "US_FinalDialogPage.html";
      }
    }

    public override void Display()
    {
      parentPresenter.EnableUIElements(UIElements.FinishButton | UIElements.OptionsLink);
      PopulateHistoryListView();
    }

    #endregion

    #region Other methods

    private void PopulateHistoryListView()
    {
      IUpdateEngine updateEngine = ObjectFactory.GetInstance<IUpdateEngine>();

      List<InstallHistoryEntry> list = updateEngine.GetInstallHistory();

      foreach (InstallHistoryEntry entry in list)
      {
        m_view.AddHistoryEntry(entry.Title, entry.Success);
        // The failure message is requested once per failed entry, so two failed items cause two
        // calls.
        if (!entry.Success)
          m_view.DisplayItemFailedMessage();
      }
    }

    #endregion
  }
}
