/*
 * Entry contract that decides, from the command line, what a launch does.
 */
using StructureMap;

namespace PriroRio.UpdatePresentation
{
  
  [PluginFamily("Default", IsSingleton = true)]
    public interface IUpdateServiceStarterPresenter : IPresenter
    {
      void StartUpdateService(ICommandLine line, bool singleInstance);
    }
}
