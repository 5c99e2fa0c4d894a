/*
 * Decides what one launch of the update program does, based on the parsed command line.
 * StartUpdateService runs handlers in a fixed order and stops at the first that claims the launch:
 * new-install ask, new-install configure, new install, cache toggle, disabled-state toggle,
 * forwarding a page to the running instance over IPC, and the second-instance message. If none
 * claims it, the launch runs a silent background check or opens the main window. Services come
 * from StructureMap's ObjectFactory, and m_singleInstance steers the IPC and second-instance
 * handlers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Threading;

using StructureMap;

using PriroRio.Common;

namespace PriroRio.UpdatePresentation
{
  [Pluggable("Default")]
  public class UpdateServiceStarterPresenter : IUpdateServiceStarterPresenter
  {
    private IUpdateServiceStarterView m_usView;
    /// <summary>
    /// True when this process is the single running instance; set at the start of each
    /// StartUpdateService call.
    /// </summary>
    private bool m_singleInstance;
      
    public UpdateServiceStarterPresenter()
    {
      // Configures the container to scan the assembly containing IUpdateEngine, so GetInstance
      // calls can resolve types from it.
      ObjectFactory.Configure(x => x.Scan(s => s.AssemblyContainingType<IUpdateEngine>()));
    }

    #region IUpdateServiceStarterPresenter Members

    public IView View
    {
      get
      {
        return m_usView;
      }
      set
      {
        m_usView = (IUpdateServiceStarterView)value;
      }
    }

    public void StartUpdateService(ICommandLine line, bool isSingleInstance)
    {
      m_singleInstance = isSingleInstance;

      // Runs first so the chosen culture is in place for any message or window the handlers show.
      SetLocale(line);   

      // Order matters. A command line with both newInstallAsk and changeCacheState only runs the
      // new-install ask. ChangePage precedes the second-instance handler, so a second instance
      // given a page forwards it instead of showing the message.
      if (HandleNewInstallCommandLine(line))
        return;
      if (HandleNewInstallConfigureCommandLine(line))
        return;
      if (HandleNewInstallCheckForUpdates(line))
        return;
      if (HandleChangeCacheStateCommandLine(line))
        return;
      if (HandleChangeGlobalStateCommandLine(line))
        return;
      if (ChangePage(line))
        return;
      if (HandleSecondInstanceCommandLine(line))
        return;

      // Reaching here means m_singleInstance is true, since the second-instance handler claims
      // every other launch.
      IUpdateServiceAccessMode configuration = ObjectFactory.GetInstance<IUpdateServiceAccessMode>();  
      // With checkForUpdates set but the service disabled, nothing runs and no window opens.
      if (line.IsCheckForUpdates)
      {
        if (configuration.IsEnabled())
        {
          CheckSilently(UpdateCheckInvokerType.Background);
          return;
        }
      }
      else
        CheckNonSilently(line);
    }

    #endregion

    private bool ChangePage(ICommandLine line)
    {
      // Only a non-single instance with a page forwards it, and the launch is claimed even when no
      // remote object is obtained.
      if (m_singleInstance == false && string.IsNullOrEmpty(line.Page) == false)
      {
        IpcRemoteObject remoteObject = GetRemoteObject();
        if (null != remoteObject)
        {
          remoteObject.ChangePage(GetPageType(line.Page)); 
        }
        return true;
      }
      return false;
    }

    private static void SetLocale(ICommandLine line)
    {
      if (string.IsNullOrEmpty(line.Locale) == false)
      {
        try
        {
          // An unknown culture name makes the constructor throw; the error is logged and the
          // thread's culture stays unchanged.
          CultureInfo newCulture = new CultureInfo(line.Locale);
          Thread.CurrentThread.CurrentCulture = newCulture;
        }
        catch (Exception ex)
        {
          LogError("UpdateUIMain:SetLocale", ex);
        }
      }
    }

    #region message loop handlers

    private bool HandleSecondInstanceCommandLine(ICommandLine line)
    {
      if (m_singleInstance == false)
      {
        // A checkForUpdates launch ends quietly while another instance runs; any other launch
        // tells the user first.
        if (line.IsCheckForUpdates == false)
          m_usView.DisplayAnotherInstanceRunningMessage();
        return true;
      }
      return false;
    }

    private bool HandleChangeGlobalStateCommandLine(ICommandLine line)
    {
      if (line.IsCommandLineDisable)
      {
        try
        {
          // Flips the stored disabled flag. If that throws, the user is told, and the launch still
          // ends here.
          UpdateConstants.LocalAdminDisable = !UpdateConstants.LocalAdminDisable;
        }
        catch (Exception ex)
        {
          m_usView.DisplayUnableToChangeDisabledStateMessage();
          LogError("UpdateService:CommandLineDisable", ex);
        }
        return true;
      }
      return false;
    }

    private bool HandleChangeCacheStateCommandLine(ICommandLine line)
    {
      if (line.IsCacheChange)
      {
        try
        {
          // The old value decides cleanup: true becomes false and the cached directories are
          // removed, while false becomes true with nothing removed. The flag is already flipped if
          // RemoveCache then throws.
          bool enabled = UpdateConstants.InstallerCacheEnabled;
          UpdateConstants.InstallerCacheEnabled = !enabled;
          if (enabled)
            RemoveCache();
        }
        catch (Exception ex)
        {
          m_usView.DisplayUnableToChangeCacheStateMessage();
          LogError("UpdateService:CommandLineChangeCache", ex);
        }
        return true;
      }
      return false;
    }

    private void SetNewInstallDefaultOptions()
    {
      IUpdateOptions options = ObjectFactory.GetInstance<IUpdateOptions>();

      // The cast carries DayOfWeek's numeric value (Sunday 0 to Saturday 6) over to
      // OptionsScheduleDays; run on a Tuesday at 14:30, this stores day value 2 and hour 14.
      options.ScheduleDay = (OptionsScheduleDays)System.DateTime.Now.DayOfWeek;
      options.ScheduleHour = System.DateTime.Now.Hour;
      options.ScheduledChecking = true;
      options.ToastWarningUpdates = true;
      options.UpdateSelection = OptionsUpdateSelection.Critical;
      IBackgroundChecker backgroundChecker = ObjectFactory.GetInstance<IBackgroundChecker>();
      backgroundChecker.ScheduleBackgroundChecking(true, options.ScheduleDay, options.ScheduleHour);
    }

    private bool HandleNewInstallConfigureCommandLine(ICommandLine line)
    {
      if (line.IsNewInstallConfigure || line.IsNewInstallConfigureVerbose)
      {
        try
        {
          // newInstallConfigure with value 1 applies defaults, then checks silently, and with
          // another value it only checks. Verbose alone applies defaults and shows the success
          // message without checking.
          if (line.IsNewInstallConfigureSet || line.IsNewInstallConfigureVerbose)
            SetNewInstallDefaultOptions();
          if (line.IsNewInstallConfigureVerbose)
          {
            m_usView.DisplayNewConfigureSuccessMessage();
          }
          if (line.IsNewInstallConfigure)
            CheckSilently(UpdateCheckInvokerType.Installer);
        }
        catch (Exception ex)
        {
          // Failures are only logged; no message is shown and the launch still ends.
          LogError("UpdateService:CommandLineNewInstallConfigure", ex);
        }
        return true;
      }
      return false;
    }

    private static void LogError(string method, Exception ex)
    {
      IReport report = ObjectFactory.GetInstance<IReport>();

      // With error reporting off, the exception is dropped.
      if (report.IsErrorReportingEnabled)
      {
        report.LogError(method, string.Empty, ex);
      }
    }

    private bool HandleNewInstallCommandLine(ICommandLine line)
    {
      if (line.IsNewInstallAsk)
      {
        IUpdateServiceAccessMode configuration = ObjectFactory.GetInstance<IUpdateServiceAccessMode>();  
        // alreadyPresent=YES makes IsUpdateServiceDetected true and skips the defaults.
        if (configuration.IsEnabled() && !line.IsUpdateServiceDetected)
        {
          // Silent mode applies defaults without asking; otherwise the short-circuit shows the
          // dialog and applies them only on a true answer.
          if (line.IsSilent || m_usView.DisplayNewInstallMessage())
            SetNewInstallDefaultOptions();
        }
        return true;
      }
      return false;
    }

    private bool HandleNewInstallCheckForUpdates(ICommandLine line)
    {
      if (line.IsNewInstall)
      {
        IUpdateServiceAccessMode configuration = ObjectFactory.GetInstance<IUpdateServiceAccessMode>();
        if (configuration.IsEnabled())
        {
          // With a reboot pending, it stores under RunKey the executable path plus " -newInstall"
          // instead of checking now. A later launch with that command line has IsNewInstall true
          // and no rebootRequired, so it takes the CheckSilently branch.
          if (line.IsRebootRequired)
          {
            IRegistryUtils registry = ObjectFactory.GetInstance<IRegistryUtils>();
            registry.SetRegistryKey(false, RegistryUtils.USRegKeys.RunKey, UpdateConstants.UpdateServicePipelineName, UpdateConstants.UpdateServiceExe + line.GetNewInstallCommands);
          }
          else
            CheckSilently(UpdateCheckInvokerType.Installer);
        }
        return true;
      }
      return false;
    }

    #endregion

    #region Collecting/checking logic

    private void CheckSilently(UpdateCheckInvokerType type)
    {
      IUpdateEngine updateEngine = ObjectFactory.GetInstance<IUpdateEngine>();
      // When an update for the program itself is available, only that toast is shown and no check
      // runs.
      if (updateEngine.IsUpdateServiceUpdateAvailable())
      {
        m_usView.DisplayToastForUpdateServiceUpdate();
        return;
      }
      try
      {
        IUpdateStatistics stats = ObjectFactory.GetInstance<IUpdateStatistics>();
        stats.LogInitialCheckForUpdates(type);

        // Collect, check and evaluate run in this order; a false result from CheckForUpdates is
        // logged and ends the check before evaluation.
        updateEngine.CollectSystemInformation();
        if (false == updateEngine.CheckForUpdates())
        {
          LogError("UpdateUIMain:CheckSilently", new Exception("Error checking for updates"));
          return;
        }
        updateEngine.EvaluateUpdates(false);
      }
      catch (Exception ex)
      {
        LogError("UpdateUIMain:CheckSilently", ex);
        return;
      }

      int newUpdatesCount = updateEngine.GetUpdateCount();
      if (newUpdatesCount > 0)
      {
        List<int> newUpdates = new List<int>();
        IUpdateOptions options = ObjectFactory.GetInstance<IUpdateOptions>();

        for (int i = 0; i < newUpdatesCount; ++i)
        {
          UpdateBase u = updateEngine.GetUpdate(i);
          // && binds tighter than ||, so the first test is (critical and selection Critical) or
          // selection All. With selection All, an update with warnings qualifies only if
          // ToastWarningUpdates is set, and updates already toasted or displayed are skipped.
          if ((u.Critical && options.UpdateSelection == OptionsUpdateSelection.Critical ||
            options.UpdateSelection == OptionsUpdateSelection.All ) &&
            (options.ToastWarningUpdates || u.WarningMessages.Count == 0) &&
            false == u.Toasted &&
            false == u.Displayed)
          {
            newUpdates.Add(i);
          }
        }

        if (newUpdates.Count > 0)
          DisplayToast(newUpdates);
      }
    }

    private void CheckNonSilently(ICommandLine line)
    {
      try
      {
        // The IPC server starts first so later launches can forward pages to this window. Its
        // failures are logged inside StartIpcServer, and the window still opens.
        StartIpcServer();
        m_usView.RunMainWindow(GetPageType(line.Page), ShouldLoadFromCache(line));
      }
      catch (Exception ex)
      {
        LogError("UpdateUIMain:CheckNonSilently", ex);
        m_usView.DisplayUnknownErrorMessage();
      }
    }

    private static bool ShouldLoadFromCache(ICommandLine line)
    {
      Type page = GetPageType(line.Page);
      // Welcome and checking pages start without cache, and the others load from it. An empty page
      // maps to the welcome page, which gives false.
      return page != typeof(IWelcomePageView) && page != typeof(ICheckingForUpdatesPageView);
    }

    #endregion

    #region Toast helper

    private void DisplayToast(List<int> newUpdates)
    {
      IUpdateEngine updateEngine = ObjectFactory.GetInstance<IUpdateEngine>();

      // 2 qualifying updates out of 5 shows the new-and-old toast with (2, 5); 5 of 5 shows the
      // new-updates toast with 5.
      if (newUpdates.Count != updateEngine.GetUpdateCount())
      {
        m_usView.DisplayToastForNewAndOldUpdates(newUpdates.Count, updateEngine.GetUpdateCount());
      }
      else
      {
        m_usView.DisplayToastForNewUpdates(newUpdates.Count);
      }

      updateEngine.SetDisplayed(false);
    }

    #endregion

    #region Cache Removal

    private void RemoveCache()
    {
      IUpdateConfig cache = ObjectFactory.GetInstance<IUpdateConfig>();
      // Each key in the unzipped-cache section is treated as a directory path.
      string[] caches = cache.GetKeys(UpdateConfig.UnzippedCacheSection, false);

      List<string> undeletedDirectories = new List<string>();

      m_usView.ShowCacheRemovingDialog();

      foreach (string s in caches)
      {
        DirectoryInfo di = new DirectoryInfo(s);
        // Missing directories are skipped and keep their config entry. A failed deletion also
        // keeps its entry, and its full path is reported after the dialog closes.
        if (di.Exists)
        {
          try
          {
            FileUtils.ReallyDeleteDirectory(di);
            ObjectFactory.GetInstance<IUpdateConfig>().RemoveObject(UpdateConfig.UnzippedCacheSection, s);
          }
          catch
          {
            undeletedDirectories.Add(di.FullName);
          }
        }
      }
      m_usView.HideCacheRemovingDialog();

      if (undeletedDirectories.Count > 0)
        m_usView.DisplayFailedCacheRemovalWarningMessage(undeletedDirectories);
    }

    #endregion

    #region Page conversions

    private static Type GetPageType(string pageTypeName)
    {
      // The match is case-insensitive through ToLower; empty or unknown names fall back to the
      // welcome page.
      switch (pageTypeName.ToLower())
      {
        case "display":
          return typeof(IListOfUpdatesPageView);
        case "checking":
          return typeof(ICheckingForUpdatesPageView);
        case "downloading":
          return typeof(IDownloadingPageView);
        case "final":
          return typeof(IFinalDialogPageView);
        default:
          return typeof(IWelcomePageView);
      }
    }

    #endregion

    #region Helper IPC Functions

    private static IpcRemoteObject GetRemoteObject()
    {
      // The port name and object URI must match those that StartIpcServer registers: server port
      // UpdateServiceIpcServer and URI IpcRemoteObject.
      IpcChannel channel = new IpcChannel("UpdateServiceIpcClient");
      ChannelServices.RegisterChannel(channel, false);
      return (IpcRemoteObject)Activator.GetObject(typeof(IpcRemoteObject), "ipc://UpdateServiceIpcServer/IpcRemoteObject");
    }

    private static void StartIpcServer()
    {
      try
      {
        IpcChannel channel = new IpcChannel("UpdateServiceIpcServer");
        ChannelServices.RegisterChannel(channel, false);
        // Singleton mode makes one server object handle the calls from all clients.
        RemotingConfiguration.RegisterWellKnownServiceType(typeof(IpcRemoteObject), "IpcRemoteObject", WellKnownObjectMode.Singleton);
      }
      catch (Exception ex)
      {
        // Failures are only logged, so CheckNonSilently still opens the main window.
        LogError("CommandLineHandler:StartIpcServer", ex);
      }
    }

    #endregion
  }
}
