/*
 * Declares a StructureMap plugin contract for toast messages. These have either one command button
 * with a later-days count and a label, or two command buttons.
 */
using System;

using PriroRio.Common;
using StructureMap;


namespace PriroRio.Common
{
    [PluginFamily("Default")]
    public interface IToaster
    {
        /// <summary>
        /// Each button is given its text, a command and that command's arguments.
        /// </summary>
        bool DisplayMessage(string title, string text, string buttonText,
             string buttonCommand, string buttonArgs, int laterDays, String labelText);

        bool DisplayMessage(string title, string text, string button1Text,
          string button1Command, string button1Args, string button2Text,
          string button2Command, string button2Args);
    }
}
