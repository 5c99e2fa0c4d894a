/*
 * Sends error, statistic and debug entries to two optional sinks: a text log file that is appended
 * to, and a native reporting pipeline reached through P/Invoke by an integer handle. The
 * constructor reads both switches and the file path from UpdateConstants, writes a header to the
 * file and opens the pipeline handle; a failure in either turns that sink off. Each LogX call
 * builds a ReportGroup with fixed category and entry names and passes it to LogCustomGroup, which
 * checks it and writes a group header and then every entry to each enabled sink. The Query
 * overrides and the PipelineBase hooks act on the same handle, and the finalizer closes it.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using StructureMap;

namespace PriroRio.Common
{
    [Pluggable("Default")]
    public class Report : PipelineBase, IReport
    {
        /// <summary>
        /// Category names become the group name written to both sinks, and the entry keys below
        /// name each value inside a group, so changing any of them changes the keys that are
        /// written.
        /// </summary>
        private static string errorCategory = "error";
        private static string statisticCategory = "statistic";
        private static string debugCategory = "debug";

        private static string errorName = "errorName";
        private static string errorMessage = "errorMessage";
        private static string errorException = "errorException";
        private static string errorStackTrace = "errorStackTrace";

        private static string statisticName = "statisticName";
        private static string statisticMessage = "statisticMessage";

        private static string debugName = "debugName";
        private static string debugMessage = "debugMessage";

        /// <summary>
        /// Per-category switches: debug starts off and statistics and errors start on, and nothing
        /// in this class changes them afterwards; each LogX method returns early when its switch is
        /// false.
        /// </summary>
        private bool _debugEnabled = false;
        private bool _statisticsEnabled = true;
        private bool _errorsEnabled = true;

        /// <summary>
        /// Determines if reporting is enabled
        /// </summary>
        private bool _isReportingToPipelineEnabled = true;

        /// <summary>
        /// Determines if reporting to a file is enabled
        /// </summary>
        private bool _isReportToFileEnabled = true;

        /// <summary>
        /// The file path to report to
        /// </summary>
        private string _reportFile = String.Empty;

        /// <summary>
        /// Handle to the Report
        /// </summary>
        private int _report;

        /// <summary>
        /// Is there a report problem
        /// </summary>
        private bool _reportProblem = false;

        public Report() : base()
        {
            // Settings are copied into fields once here, so later changes to the registry-backed
            // values do not affect an instance that already exists.
            _isReportToFileEnabled = UpdateConstants.IsReportingToFileEnabled;
            _isReportingToPipelineEnabled = UpdateConstants.IsReportingToPipelineEnabled;
            _reportFile = UpdateConstants.ReportFile;

            // Use the file if it is enabled, and the pipeline if it is enabled
            // If neither are enabled, don't do anything
            if (_isReportToFileEnabled)
            {
                // The file is opened before the pipeline, so _report is still 0 while the file
                // header is written.
                OpenReportingFile();
            }

            if (_isReportingToPipelineEnabled)
            {
                try
                {
                    // CheckResult logs a nonzero code only when _report is nonzero, so a failed
                    // open that leaves the handle at 0 stays silent and the pipeline stays
                    // enabled. Only an exception, such as the DLL failing to load, reaches the
                    // catch and switches the pipeline off.
                    CheckResult(WsReportOpen(UpdateConstants.UpdateServicePipelineName, UpdateConstants.UpdateServiceVersion.ToString(), "", "", UpdateConstants.Locale, out _report));
                }
                catch
                {
                    // We don't want the update service to come down because of a reporting problem
                    _isReportingToPipelineEnabled = false;
                }
            }
        }

        /// <summary>
        /// Closes the handle with wait set to true when the pipeline is still enabled. Exceptions
        /// are swallowed because an unhandled exception thrown from a finalizer ends the process.
        /// </summary>
        ~Report()
        {
            try
            {
                if (_isReportingToPipelineEnabled)
                    WsReportClose(_report, true);
            }
            catch
            {
                // We don't want the update service to come down because of a reporting problem
            }
        }

        #region Report Library Platform Implementation
        /// <summary>
        /// Native entry points use the Cdecl convention and return an int status that CheckResult
        /// treats as success only when it is 0.
        /// </summary>
        [DllImport("NiWsReport.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int WsReportOpen(string name, string version, string webServiceId, string webServiceGroupId,
            string locale, out int report);

        [DllImport("NiWsReport.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int WsReportClose(int report, bool wait);

        [DllImport("NiWsReport.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int WsReportAddSingleEntry(int report, string entryName, string entryData, string dataType);

        [DllImport("NiWsReport.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int WsReportCreateGroup(int report, string name, out int group);

        [DllImport("NiWsReport.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int WsReportAddGroupEntry(int report, int group, string entryName, string entryData);

        [DllImport("NiWsReport.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int WsReportLaunchSubmitProcess(int report, uint timeout);

        [DllImport("NiWsReport.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int WsReportReset(int report);

        [DllImport("NiWsReport.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int WsReportCancel(int report);

        [DllImport("NiWsReport.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int WsReportCheck(int report, uint wait);
        #endregion

        #region Abstract Class Implementation
        /// <summary>
        /// maxHits fits the base signature but is not passed on; the native submit call takes only
        /// the handle and the timeout.
        /// </summary>
        protected override int _Submit(uint maxHits, uint timeout)
        {
            return WsReportLaunchSubmitProcess(_report, timeout);
        }

        protected override int _Check(uint wait)
        {
            return WsReportCheck(_report, wait);
        }

        protected override int _Reset()
        {
            return WsReportReset(_report);
        }

        protected override int _Cancel()
        {
            return WsReportCancel(_report);
        }

        /// <summary> 
        /// Checks the result of the attempted to report to the report library.
        /// </summary> 
        /// <param name="returnValue">Return value represents the result of the attempted reporting</param>
        protected override void CheckResult(int returnValue)
        {
            // The guard logs only real failures on an open handle and blocks re-entry. LogError
            // goes through LogCustomGroup, whose native calls come back here, and _reportProblem
            // keeps a failing pipeline from recursing without end. Example: code 5 on handle 12
            // sets the flag and logs "Error Code 5", and any nested failure during that log is
            // ignored.
            if (returnValue != 0 && _report != 0 && !_reportProblem)
            {
                _reportProblem = true;

                // Log the error
                LogError("Report Error", String.Format("Error Code {0}", returnValue));

                _reportProblem = false;
            }
        }

        #endregion

        #region Public Functions
        /// <summary>
        /// Each Is*ReportingEnabled getter returns its category switch when at least one sink is on
        /// and false when both are off; the two branches return the same value.
        /// </summary>
        public bool IsStatisticReportingEnabled
        {
            get
            {
                if (this._isReportingToPipelineEnabled)
                    return _statisticsEnabled;

                if (_isReportToFileEnabled)
                    return _statisticsEnabled;

                return false;
            }
        }

        public bool IsErrorReportingEnabled
        {
            get
            {
                if (this._isReportingToPipelineEnabled)
                    return _errorsEnabled;

                if (_isReportToFileEnabled)
                    return _errorsEnabled;

                return false;
            }
        }

        public bool IsDebugReportingEnabled
        {
            get
            {
                if (this._isReportingToPipelineEnabled)
                    return _debugEnabled;

                if (_isReportToFileEnabled)
                    return _debugEnabled;

                return false;
            }
        }

        /// <summary>
        /// Used internally to know when the full report functions should run or not
        /// </summary>
        /// <returns>True if should be posted</returns>
        private bool _IsReportingEnabled()
        {
            // True only when some sink is on and some category is on; the Query overrides and
            // LogCustomGroup use it to skip all work when nothing could be written.
            if (this._isReportingToPipelineEnabled)
            {
                return (_statisticsEnabled || _errorsEnabled || _debugEnabled);
            }
            else if (_isReportToFileEnabled)
            {
                return (_statisticsEnabled || _errorsEnabled || _debugEnabled);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Determines whether or not this report should log to a file or not.
        /// </summary>
        private bool IsReportingToFileEnabled
        {
            get
            {
                return _isReportToFileEnabled;
            }
        }

        private bool IsReportingToPipelineEnabled
        {
            get
            {
                return _isReportingToPipelineEnabled;
            }
        }

        /// <summary>
        /// When Reporting to a logfile, opens the report file if possible.
        /// </summary>
        private void OpenReportingFile()
        {
            // Creates the log's folder if needed, then appends a dashed banner with the local time
            // to separate each instance's output. Any failure, such as a bad path or no write
            // access, turns file reporting off for the life of the object.
            if (_isReportToFileEnabled)
            {
                try
                {
                    FileInfo file = new FileInfo(_reportFile);
                    if (!file.Directory.Exists) file.Directory.Create();

                    File.AppendAllText(_reportFile, "-----------------------------------------\r\n");
                    File.AppendAllText(_reportFile, String.Format("{0}\r\n", DateTime.Now));
                    File.AppendAllText(_reportFile, "-----------------------------------------\r\n");
                }
                catch
                {
                    // Don't report
                    _isReportToFileEnabled = false;
                }
            }
        }

        /// <summary>
        /// Writes to the log file
        /// </summary>
        /// <param name="message"></param>
        private void WriteToReportingFile(string message)
        {
            if (_isReportToFileEnabled)
            {
                try
                {
                    // Each line opens, appends to and closes the file; a failure is swallowed but
                    // does not disable file reporting, so a later write may still succeed.
                    File.AppendAllText(_reportFile, message + "\r\n");
                }
                catch
                {
                }
            }
        }

        public override bool QuerySubmit(uint maxHits, uint timeout)
        {
            // When reporting is off, submit and check report success and reset and cancel do
            // nothing, so callers can drive the pipeline without testing the switches first.
            if (!_IsReportingEnabled()) return true;
            return base.QuerySubmit(maxHits, timeout);
        }

        public override void QueryReset()
        {
            if (!_IsReportingEnabled()) return;
            base.QueryReset();
        }

        public override bool QueryCheck(uint wait)
        {
            if (!_IsReportingEnabled()) return true;
            return base.QueryCheck(wait);
        }

        public override void QueryCancel()
        {
            if (!_IsReportingEnabled()) return;
            base.QueryCancel();
        }

        public void LogError(string name, object message)
        {
            // Only the errors switch is checked here; whether any sink is on is decided later in
            // LogCustomGroup.
            if (!_errorsEnabled) return;

            ReportGroup group = new ReportGroup(errorCategory);
            group.AddEntry(errorName, name);
            group.AddEntry(errorMessage, message.ToString());
            LogCustomGroup(group);
        }

        public void LogError(string name, string message, Exception exception)
        {
            if (!_errorsEnabled) return;

            ReportGroup group = new ReportGroup(errorCategory);
            group.AddEntry(errorName, name);
            group.AddEntry(errorMessage, message);
            // exception must not be null, since its Message and StackTrace are read without a
            // check; a null StackTrace still passes validation because only entry names are
            // checked.
            group.AddEntry(errorException, exception.Message);
            group.AddEntry(errorStackTrace, exception.StackTrace);
            LogCustomGroup(group);
        }

        public void LogError(string name, string message, params object[] args)
        {
            // The cast to object binds the call to LogError(string, object) rather than back to
            // this overload. message is a composite format string, so literal braces must be
            // doubled or String.Format throws FormatException.
            LogError(name, (object)String.Format(message, args));
        }

        public void LogError(string name, string message, Exception exception, params object[] args)
        {
            LogError(name, String.Format(message, args), exception);
        }

        public void LogStatistic(string name, string message)
        {
            if (!_statisticsEnabled) return;

            ReportGroup group = new ReportGroup(statisticCategory);
            group.AddEntry(statisticName, name);
            group.AddEntry(statisticMessage, message);
            LogCustomGroup(group);
        }

        public void LogStatistic(string name, string message, params object[] args)
        {
            LogStatistic(name, String.Format(message, args));
        }

        public void LogDebug(string name, string message)
        {
            if (!_debugEnabled) return;

            ReportGroup group = new ReportGroup(debugCategory);
            group.AddEntry(debugName, name);
            group.AddEntry(debugMessage, message);
            LogCustomGroup(group);
        }

        public void LogDebug(string name, string message, params object[] args)
        {
            LogDebug(name, String.Format(message, args));
        }

        #region Custom Report Group Functions
        /// <summary>
        /// Builds a one-entry group and forwards it; any exception is swallowed, so a failure here
        /// never reaches the caller.
        /// </summary>
        private void LogCustomGroup(string name, string input, string value)
        {
            if (!_IsReportingEnabled()) return;

            try
            {
                ReportGroup group = new ReportGroup(name);
                group.AddEntry(input, value);
                LogCustomGroup(group);
            }
            catch
            {
            }
        }

        private void LogCustomGroup(string name, ReportEntry entry)
        {
            LogCustomGroup(name, entry.Name, entry.Value);
        }

        /// <summary>
        /// Checks if ReportGroup has some entries in it
        /// </summary>
        /// <param name="group">ReportGroup to evaluate</param>
        /// <returns>true if group object has a name, some entries and every entry is named</returns>
        private bool IsValidReportItem(ReportGroup group)
        {
            // A group is valid only with a non-empty name, at least one entry and a non-empty name
            // on every entry; values are not checked, so null or empty values pass.
            if (group.Name == null || group.Name == String.Empty || group.Entries.Count <= 0)
                return false;

            foreach (ReportEntry entry in group.Entries)
            {
                if (entry.Name == null || entry.Name == String.Empty)
                    return false;
            }
            return true;

        }


        public void LogCustomGroup(ReportGroup group)
        {
            if (!_IsReportingEnabled()) return;

            if (!IsValidReportItem(group))
            {
                // The error group built for an invalid group is itself valid, so this does not
                // loop; if errors are disabled, LogError returns at once and nothing is recorded.
                LogError("Report Error", "Invalid report group object");
                return;
            }

            // groupInt stays 0 when only the file sink is enabled; only the pipeline calls below
            // use it.
            int groupInt = 0;
            try
            {
                // The header line begins with a newline so each group starts after a blank line,
                // followed by one tab-indented name = value line per entry.
                if (_isReportToFileEnabled)
                    WriteToReportingFile(String.Format("\n{0} - {1}", group.Name, DateTime.Now.ToString()));

                if (_isReportingToPipelineEnabled)
                    CheckResult(WsReportCreateGroup(_report, group.Name, out groupInt));
            }
            catch
            {
                return;
            }

            foreach (ReportEntry entry in group.Entries)
            {
                try
                {
                    if (_isReportToFileEnabled)
                        WriteToReportingFile(String.Format("\t{0} = {1}", entry.Name, entry.Value));

                    if (_isReportingToPipelineEnabled)
                        CheckResult(WsReportAddGroupEntry(_report, groupInt, entry.Name, entry.Value));
                }
                catch
                {
                    // An exception on one entry ends the whole group, so later entries reach
                    // neither sink; nonzero native codes do not throw and only go through
                    // CheckResult.
                    return;
                }
            }
        }
        #endregion
        #endregion
    }
}
