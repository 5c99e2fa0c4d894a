/*
 * Empty IPagePresenter extension for the no-updates page, resolved as Default.
 */
using StructureMap;

namespace PriroRio.UpdatePresentation
{
  [PluginFamily("Default")]
  public interface INoUpdatesAvailablePagePresenter : IPagePresenter
  {
  }
}
