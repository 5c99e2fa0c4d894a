/*
 * Turns display, download, install and initial-check statistics into named report groups and hands
 * each one to the shared report, doing nothing when statistic reporting is disabled. Each Log
 * method creates a ReportGroup under a fixed group name, adds one string entry per field using the
 * field-name constants, and passes the group to LogCustomGroup. Values are converted with
 * ToString, and dates go through ConvertDateTimeToXmlStringFormat.
 */
using System;
using StructureMap;

namespace PriroRio.Common
{
    [Pluggable("Default")]
    public class UpdateStats : IUpdateStatistics
    {
        /// <summary>
        /// Resolved from the container once, when the type is first used, and shared by every
        /// instance.
        /// </summary>
        static readonly IReport Report = ObjectFactory.GetInstance<IReport>();

        /// <summary>
        /// These group and field names are the keys written into the report, so changing them
        /// changes the report's format.
        /// </summary>
        private const string DisplayStatisticGroup = "displayStatistic";

        private const string DownloadStatisticGroup = "downloadStatistic";

        private const string InstallStatisticGroup = "installStatistic";

        private const string InitialStatisticGroup = "initialCheckForUpdatesStatistic";

        private const string UpdateIdField = "updateId";
        
        private const string SuccessField = "success";

        private const string CanceledField = "canceled";

        private const string ReturnCodeField = "returnCode";

        private const string ShownField = "shown";

        private const string ServiceRequiredField = "serviceRequired";

        private const string ErrorField = "error";

        private const string WarningField = "warning";

        private const string MessageField = "message";

        private const string DurationField = "duration";

        private const string DateField = "date";

        private const string SizeField = "size";

        private const string SilentCheckField = "silentCheck";

        private const string CheckInvokerTypeField = "checkInvoker";

        #region IUpdateStatistics Members

        public void LogDisplayedUpdate(string updateId, DisplayStatistics statistics)
        {
            if (Report.IsStatisticReportingEnabled)
            {
                ReportGroup group = new ReportGroup(DisplayStatisticGroup);

                group.AddEntry(UpdateIdField, updateId);
                // Booleans are written as "True" or "False" by ToString.
                group.AddEntry(ShownField, statistics.Shown.ToString());
                group.AddEntry(ServiceRequiredField, statistics.ServiceRequired.ToString());
                group.AddEntry(ErrorField, statistics.Error.ToString());
                group.AddEntry(WarningField, statistics.Warning.ToString());
                group.AddEntry(MessageField, statistics.Message);
                Report.LogCustomGroup(group);
            }
        }

        public void LogDownloadedUpdate(string updateId, DownloadStatistics statistics)
        {
            if (Report.IsStatisticReportingEnabled)
            {
                ReportGroup group = new ReportGroup(DownloadStatisticGroup);

                group.AddEntry(UpdateIdField, updateId);
                // Duration is the whole-second count that HTTPSingleFileDownloader sets.
                group.AddEntry(DurationField, statistics.Duration.ToString());
                // The download time is converted to UTC before formatting.
                group.AddEntry(DateField, ConvertDateTimeToXmlStringFormat(statistics.Time));
                group.AddEntry(SizeField, statistics.Size.ToString());
                group.AddEntry(SuccessField, statistics.Success.ToString());
                group.AddEntry(CanceledField, statistics.Canceled.ToString());
                Report.LogCustomGroup(group);
            }
        }

        public void LogInstalledUpdate(string updateId, InstallStatistics statistics)
        {
            if(Report.IsStatisticReportingEnabled)
            {
                ReportGroup group = new ReportGroup(InstallStatisticGroup);

                group.AddEntry(UpdateIdField, updateId);
                group.AddEntry(SuccessField, statistics.Success.ToString());
                group.AddEntry(ReturnCodeField, statistics.ReturnCode.ToString());
                // The message field carries the install statistics' Name value.
                group.AddEntry(MessageField, statistics.Name);
                Report.LogCustomGroup(group);
            }
        }


        /// <summary>
        /// Converts to UTC first, so the round-trip "o" format ends in "Z" and carries seven
        /// fractional-second digits.
        /// </summary>
        public static string ConvertDateTimeToXmlStringFormat(DateTime dateTime)
        {
            // From this Microsoft Page:
            // http://msdn.microsoft.com/msdnmag/issues/05/12/controlfreak/default.aspx
            // section "Changing Time Zones" 
            // "If you want to stay with XML Schema-compliant strings, I recommend you append a Z 
            // to your DateTime strings, which tells the DateTimeConverter you are using Coordinated Universal Time. 
            // If you do this, you will not get any errors or time drift. Unfortunately,
            // you can only append, not prepend, so you have to be flexible in the class consuming your date."

            return dateTime.ToUniversalTime().ToString("o");
        }

        #endregion

        public void LogInitialCheckForUpdates(UpdateCheckInvokerType checkInvokerType)
        {
            if (Report.IsStatisticReportingEnabled)
            {
                ReportGroup group = new ReportGroup(InitialStatisticGroup);
                // Stamped with the current time, not a value passed in.
                group.AddEntry(DateField, ConvertDateTimeToXmlStringFormat(DateTime.Now));
                // The check counts as silent for every invoker type other than UI.
                group.AddEntry(SilentCheckField, (checkInvokerType != UpdateCheckInvokerType.UI).ToString());
                // Also records the invoker's enum name.
                group.AddEntry(CheckInvokerTypeField, checkInvokerType.ToString());
                Report.LogCustomGroup(group);
            }
        }
    }
}
