/*
 * Parses the process arguments with Nini's ArgvConfigSource and exposes them as typed flags and
 * strings for the startup presenter. Parse registers each recognised switch under one config
 * section named "UI", and every property reads that section, so Parse must run before any property
 * is read. Until then m_source is null. Presence-only flags test Contains, several flags also need
 * an exact, case-sensitive value such as "YES" or "1", and the string properties fall back to
 * string.Empty when their switch is absent.
 */
using StructureMap;
using Nini.Config;

namespace PriroRio.UpdatePresentation
{
  [Pluggable("Default")]
  public class CommandLine : ICommandLine
  {
    /// <summary>
    /// Set only by Parse and replaced on each call.
    /// </summary>
    private ArgvConfigSource m_source;

    #region ICommandLine Members

    public void Parse(string[] args)
    {
      m_source = new ArgvConfigSource(args);

      // Each switch is filed under the "UI" config by its long name; the first five also take a
      // one-letter alias.
      m_source.AddSwitch("UI", "family", "f");
      m_source.AddSwitch("UI", "familyDisplay", "d");
      m_source.AddSwitch("UI", "checkForUpdates", "c");
      m_source.AddSwitch("UI", "locale", "l");
      m_source.AddSwitch("UI", "page", "p");
      m_source.AddSwitch("UI", "changeCacheState");
      m_source.AddSwitch("UI", "changeGlobalState");
      m_source.AddSwitch("UI", "newInstall");
      m_source.AddSwitch("UI", "newInstallAsk");
      m_source.AddSwitch("UI", "alreadyPresent");
      m_source.AddSwitch("UI", "silent");
      m_source.AddSwitch("UI", "newInstallConfigure");
      m_source.AddSwitch("UI", "newInstallConfigureVerbose");
      m_source.AddSwitch("UI", "rebootRequired");
    }

    public bool IsNewInstallAsk
    {
      get
      {
        return m_source.Configs["UI"].Contains("newInstallAsk");
      }
    }

    public bool IsNewInstall
    {
      get
      {
        return m_source.Configs["UI"].Contains("newInstall");
      }
    }

    public bool IsUpdateServiceDetected
    {
      get
      {
        // True only when the switch carries exactly "YES"; "yes" or a bare switch gives false.
        return m_source.Configs["UI"].Contains("alreadyPresent") && m_source.Configs["UI"].Get("alreadyPresent") == "YES";
      }
    }

    public bool IsSilent
    {
      get
      {
        return m_source.Configs["UI"].Contains("silent") && m_source.Configs["UI"].Get("silent") == "1";
      }
    }

    public bool IsNewInstallConfigure
    {
      get
      {
        return m_source.Configs["UI"].Contains("newInstallConfigure");
      }
    }

    public bool IsNewInstallConfigureSet
    {
      get
      {
        // IsNewInstallConfigure only tests presence, but this needs the value "1": a switch given
        // with "0" makes the former true and this false.
        return m_source.Configs["UI"].Contains("newInstallConfigure") && m_source.Configs["UI"].Get("newInstallConfigure") == "1";
      }
    }

    public bool IsNewInstallConfigureVerbose
    {
      get
      {
        return m_source.Configs["UI"].Contains("newInstallConfigureVerbose");
      }
    }

    public bool IsRebootRequired
    {
      get
      {
        return m_source.Configs["UI"].Contains("rebootRequired") && m_source.Configs["UI"].Get("rebootRequired") == "1";
      }
    }

    public bool IsCacheChange
    {
      get
      {
        return m_source.Configs["UI"].Contains("changeCacheState");
      }
    }

    public bool IsCommandLineDisable
    {
      get
      {
        return m_source.Configs["UI"].Contains("changeGlobalState");
      }
    }

    public bool IsCheckForUpdates
    {
      get
      {
        return m_source.Configs["UI"].Contains("checkForUpdates");
      }
    }

    public string Page
    {
      get
      {
        if (m_source.Configs["UI"].Contains("page"))
          return m_source.Configs["UI"].Get("page");
        return string.Empty;
      }
    }

    public string Locale
    {
      get
      {
        if (m_source.Configs["UI"].Contains("locale"))
          return m_source.Configs["UI"].Get("locale");
        return string.Empty;
      }
    }

    public string GetNewInstallCommands
    {
      get
      {
        // The leading space lets callers append this straight onto an executable path.
        return " -newInstall";
      }
    }

    #endregion
  }
}
