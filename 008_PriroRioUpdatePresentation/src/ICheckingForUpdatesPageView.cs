/*
 * View contract for the checking page, with start/stop progress pairs for the collecting, checking
 * and evaluating phases and a yes/no question returning bool.
 */
using StructureMap;

namespace PriroRio.UpdatePresentation
{
  [PluginFamily("Default")]
  public interface ICheckingForUpdatesPageView : IPageView
  {
    void StartCollectingProgress();
    void StopCollectingProgress();
    void StartCheckingProgress();
    void StopCheckingProgress();
    void StartEvaluatingProgress();
    void StopEvaluatingProgress();
    void DisplayDisabledWithUpdateServiceUpdateMessage();
    bool AskUserToUpdateUpdateService();
  }
}
