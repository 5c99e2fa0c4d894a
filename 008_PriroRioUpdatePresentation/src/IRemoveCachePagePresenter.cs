/*
 * Adds nothing to IPagePresenter for the cache page; resolved as Default.
 */
using StructureMap;

namespace PriroRio.UpdatePresentation
{
  [PluginFamily("Default")]
  public interface IRemoveCachePagePresenter : IPagePresenter
  {
  }
}
