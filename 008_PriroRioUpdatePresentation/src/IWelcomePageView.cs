/*
 * View contract for the welcome page; the last check and update dates are write-only properties.
 */
using System;

using StructureMap;

namespace PriroRio.UpdatePresentation
{
  [PluginFamily("Default")]
  public interface IWelcomePageView : IPageView
  {
    void ErrorGettingLastDates();

    DateTime LastCheckDate { set; }

    DateTime LastUpdateDate { set; }

    bool DisplayDisabledMessage();
  }
}
