/*
 * Marked IsSingleton, so StructureMap hands out one shared presenter instance.
 */
using StructureMap;

namespace PriroRio.UpdatePresentation
{
  [PluginFamily("Default", IsSingleton = true)]
  public interface IListOfUpdatesPagePresenter : IPagePresenter
  {
    void CalculateStatusLabel();
  }
}
