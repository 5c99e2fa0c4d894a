/*
 * Contract for parsed command-line options, which StructureMap resolves to the class marked
 * Pluggable("Default"). In CommandLine, Parse must run before any property is read.
 */
using StructureMap;

namespace PriroRio.UpdatePresentation
{
  [PluginFamily("Default")]
  public interface ICommandLine
  {
    void Parse(string[] args);
    bool IsNewInstallAsk{ get; }
    bool IsNewInstall{ get; }
    bool IsUpdateServiceDetected{ get; }
    bool IsSilent{ get; }
    bool IsNewInstallConfigure { get; }
    bool IsNewInstallConfigureSet { get; }
    bool IsNewInstallConfigureVerbose { get; }
    bool IsRebootRequired { get; }
    bool IsCacheChange { get; }
    bool IsCommandLineDisable { get; }
    bool IsCheckForUpdates { get; }
    string Page { get; }
    string Locale { get; }
    string GetNewInstallCommands { get; }
  }
}
