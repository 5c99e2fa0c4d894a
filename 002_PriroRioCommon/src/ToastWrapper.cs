/*
 * Builds notification popups with three visible buttons and hands them to ToastPublisher under one
 * shared family ID. One overload gives the second button a persist time in days, to act as a
 * "later" choice. The other gives both buttons their own command and arguments. Both overloads
 * turn any exception from publishing into a false result, which is logged when error reporting is
 * enabled.
 */
using System;
using StructureMap;

namespace PriroRio.Common {
    [Pluggable("Default")]
    public class ToastWrapper : IToaster {
        /// <summary>
        /// Resolved once from the StructureMap container when the class is first used, and shared
        /// by every instance.
        /// </summary>
        private static readonly IReport _log = ObjectFactory.GetInstance<IReport>();
        private static string ToastType = "UpdateService";

        #region IToaster Members
        public bool DisplayMessage( string title, string text, string button1Text, string button1Command, string button1Args, int laterDays, string labelText )
        {
            ToastData DisplayData = new ToastData();

            DisplayData.UniqueFamilyId = ToastType;

            DisplayData.Title = title;
            DisplayData.Text = text;

            DisplayData.Buttons[0].Label = button1Text;
            DisplayData.Buttons[0].Command = button1Command;
            DisplayData.Buttons[0].Arguments = button1Args;
            DisplayData.Buttons[0].Visible = true;
            
            DisplayData.Buttons[1].Label = labelText;
            DisplayData.Buttons[1].Persist = true;
            // The button takes hours, so the day count is multiplied by 24; a laterDays of 7 gives
            // 168.
            DisplayData.Buttons[1].PersistHours = laterDays * 24;
            DisplayData.Buttons[1].Visible = true;

            // we have a third button object for the ignore button
            DisplayData.Buttons[2].Visible = true;

            // The method returns whatever Publish reports. An exception is logged only if error
            // reporting is on, and false is returned either way.
            try {
                return ToastPublisher.Publish( DisplayData );
            }
            catch (Exception e) {
                if( _log.IsErrorReportingEnabled )
                    _log.LogError( "ToastWrapper:DisplayMessage", "Error publishing toast", e );
                return false;
            }
        }

        public bool DisplayMessage( string title, string text, string button1Text, string button1Command, string button1Args, string button2Text, string button2Command, string button2Args ) {
            ToastData DisplayData = new ToastData();

            DisplayData.UniqueFamilyId = ToastType;

            DisplayData.Title = title;
            DisplayData.Text = text;

            DisplayData.Buttons[0].Label = button1Text;
            DisplayData.Buttons[0].Command = button1Command;
            DisplayData.Buttons[0].Arguments = button1Args;
            DisplayData.Buttons[0].Visible = true;

            // Unlike in the first overload, this button carries a command and arguments and has no
            // persist setting.
            DisplayData.Buttons[1].Label = button2Text;
            DisplayData.Buttons[1].Command = button2Command;
            DisplayData.Buttons[1].Arguments = button2Args;
            DisplayData.Buttons[1].Visible = true;

            // we have a third button object for the ignore button
            DisplayData.Buttons[2].Visible = true;

            try {
                return ToastPublisher.Publish( DisplayData );
            }
            catch (Exception e) {
                if (_log.IsErrorReportingEnabled)
                    _log.LogError( "ToastWrapper:DisplayMessage", "Error publishing toast", e );
                return false;
            }
        }
        #endregion
    }
}
