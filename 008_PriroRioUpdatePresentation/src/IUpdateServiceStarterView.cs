/*
 * View contract for startup. It covers the messages and toasts raised before or instead of the
 * main window, the cache-removal dialog, and RunMainWindow, which opens the main window at a given
 * page type.
 */
using System;
using System.Collections.Generic;
using StructureMap;

namespace PriroRio.UpdatePresentation
{
    [PluginFamily("Default", IsSingleton = true)]
    public interface IUpdateServiceStarterView : IView
    {
      void DisplayAnotherInstanceRunningMessage();
      void DisplayUnableToChangeDisabledStateMessage();
      void DisplayUnableToChangeCacheStateMessage();
      void DisplayToastForUpdateServiceUpdate();
      void DisplayToastForNewAndOldUpdates(int newUpdates, int totalUpdates);
      void DisplayToastForNewUpdates(int newUpdates);
      void DisplayFailedCacheRemovalWarningMessage(List<string> undeletedDirectories);
      void DisplayNewConfigureSuccessMessage();
      void DisplayUnknownErrorMessage();

      /// <summary>
      /// loadFromCache is false for the welcome and checking pages.
      /// </summary>
      void RunMainWindow(Type page, bool loadFromCache);

      void StartUpdateService(ICommandLine line, bool isSingleInstance);

      void ShowCacheRemovingDialog();
      void HideCacheRemovingDialog();
      void SetCacheRemovingDialogProgress(int current, int count);
      void ToastNewInstallMessage();
      /// <summary>
      /// Its bool answer decides whether the new-install default options are applied.
      /// </summary>
      bool DisplayNewInstallMessage();
    }
}
