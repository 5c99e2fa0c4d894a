/*
 * Points the report file path at a new, uniquely named log file and logs an error, a statistic and
 * a debug line through Report, then restores the registry. The tests check which lines reach the
 * file with FileReporting on, and that no file appears with it off.
 */
using System;
using System.IO;
using PriroRio.Common;
using Xunit;

namespace PriroRio.Tests
{
    public class ReportTests
    {
        private static string ReportTo(bool fileReporting)
        {
            TestEnvironment.Init();
            string file = Path.Combine(TestEnvironment.Data, Guid.NewGuid().ToString("N") + ".log");
            TestEnvironment.Registry.SetRegistryKey(false, "ReportFilePath", file);
            TestEnvironment.Registry.SetRegistryKey(false, "FileReporting", fileReporting);
            try
            {
                IReport report = new Report();
                report.LogError("Engine:Check", "Failed with {0}", 42);
                report.LogStatistic("Downloads", "{0} files", 3);
                report.LogDebug("Debug", "not written");
            }
            finally
            {
                // Restoring the path and the FileReporting flag in finally keeps later tests
                // writing to TestEnvironment.ReportFile.
                TestEnvironment.Registry.SetRegistryKey(false, "ReportFilePath", TestEnvironment.ReportFile);
                TestEnvironment.Registry.SetRegistryKey(false, "FileReporting", true);
            }
            return file;
        }

        [Fact]
        public void WritesErrorsAndStatisticsWhenFileReportingIsOn()
        {
            string text = File.ReadAllText(ReportTo(true));
            // Entries appear as a header such as "error - " followed by tab-indented name = value
            // lines with the format arguments filled in; the debug line is not written.
            Assert.Contains("error - ", text);
            Assert.Contains("\terrorName = Engine:Check", text);
            Assert.Contains("\terrorMessage = Failed with 42", text);
            Assert.Contains("\tstatisticMessage = 3 files", text);
            Assert.DoesNotContain("not written", text);
        }

        [Fact]
        public void WritesNothingWhenFileReportingIsOff()
        {
            Assert.False(File.Exists(ReportTo(false)));
        }
    }
}
