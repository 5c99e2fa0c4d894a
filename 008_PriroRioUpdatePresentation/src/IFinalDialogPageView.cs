/*
 * View contract for the final page's install history list and its failure message.
 */
using StructureMap;

namespace PriroRio.UpdatePresentation
{
  [PluginFamily("Default")]
  public interface IFinalDialogPageView : IPageView
  {
    void AddHistoryEntry(string title, bool success);
	void Clear();
	void DisplayItemFailedMessage();
  }
}
