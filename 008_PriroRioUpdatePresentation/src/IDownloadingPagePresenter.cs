/*
 * Empty IPagePresenter extension for the downloading page, resolved as Default.
 */
using StructureMap;

namespace PriroRio.UpdatePresentation
{
  [PluginFamily("Default")]
  public interface IDownloadingPagePresenter : IPagePresenter
  {
  }
}
