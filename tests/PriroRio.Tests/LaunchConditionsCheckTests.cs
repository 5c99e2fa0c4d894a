/*
 * Runs the engine's update check against an UpdateServer that answers with launch-condition
 * evaluator records. It covers a newer evaluator, a bad checksum, no newer evaluator, and a bad
 * server status. CheckAgainst sets the server's answer, collects system information and captures
 * any exception from CheckForUpdates. Each test then asserts on that exception and on
 * LaunchConditionEvaluationMSI.Version afterwards.
 */
using System;
using System.IO;
using System.IO.Compression;
using PriroRio.Common;
using StructureMap;
using Xunit;

namespace PriroRio.Tests
{
    /// <summary>
    /// The engine's check for updates with the launch-conditions plug-in, against the update server
    /// stand-in and a local HTTP server.
    /// </summary>
    public class LaunchConditionsCheckTests
    {
        public LaunchConditionsCheckTests()
        {
            TestEnvironment.Init();
        }

        private static byte[] EvaluatorZip()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                // leaveOpen is true, so disposing the archive writes its central directory without
                // closing the stream. The bytes taken next are therefore a complete zip holding
                // the single entry niMetaUtils.msm.
                using (ZipArchive zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
                using (StreamWriter writer = new StreamWriter(zip.CreateEntry("niMetaUtils.msm").Open()))
                    writer.Write("evaluator 2.0");
                return stream.ToArray();
            }
        }

        /// <summary>
        /// The answer is built from the server itself, so records can point at files put on that
        /// same server. The first argument of Answer is the status, and 0 is the accepted one.
        /// </summary>
        private static Exception CheckAgainst(Func<UpdateServer, string> answer)
        {
            using (UpdateServer server = new UpdateServer())
            {
                server.Answer(0, answer(server));
                IUpdateEngine engine = ObjectFactory.GetInstance<IUpdateEngine>();
                engine.CollectSystemInformation();
                // Record.Exception returns null when CheckForUpdates returns true, so null means
                // the check passed.
                return Record.Exception(() => Assert.True(engine.CheckForUpdates()));
            }
        }

        [Fact]
        public void NewerEvaluatorIsDownloadedThenRefusedWhileChilkatIsLocked()
        {
            Version installed = LaunchConditionEvaluationMSI.Version;
            // Version 2.0 is offered for installed versions from 0.5 on, with lc.zip and the
            // checksum Put returned. The download succeeds, unpacking fails, and the installed
            // version stays the same.
            Exception refused = CheckAgainst(server => server.Record("LC-2.0", "Launch Condition Evaluator",
                UpdateConstants.LaunchConditionsUPC, "2.0", "0.5", "lc.zip", server.Put("lc.zip", EvaluatorZip())));
            Assert.StartsWith("Uncompressing failed", refused.Message);
            Assert.Equal(installed, LaunchConditionEvaluationMSI.Version);
        }

        [Fact]
        public void DownloadWithAnotherChecksumEndsInThePluginsError()
        {
            Version installed = LaunchConditionEvaluationMSI.Version;
            // Replacing the first character of the checksum Put returned makes it differ from the
            // file's. The mismatch surfaces as an UpdateServiceException, and the evaluator is
            // left unchanged.
            Exception failed = CheckAgainst(server => server.Record("LC-2.0", "Launch Condition Evaluator",
                UpdateConstants.LaunchConditionsUPC, "2.0", "0.5", "lc.zip", "x" + server.Put("lc.zip", EvaluatorZip()).Substring(1)));
            Assert.IsType<UpdateServiceException>(failed);
            Assert.Equal(installed, LaunchConditionEvaluationMSI.Version);
        }

        [Fact]
        public void WithNoNewerEvaluatorOnTheServerTheCheckGoesOn()
        {
            // Not newer than the installed 1.0, and newer but only for evaluators from 1.5 on.
            Assert.Null(CheckAgainst(server =>
                server.Record("LC-1.0", "Launch Condition Evaluator", UpdateConstants.LaunchConditionsUPC, "1.0", "0.5", "lc.zip", "x") +
                server.Record("LC-3.0", "Launch Condition Evaluator", UpdateConstants.LaunchConditionsUPC, "3.0", "1.5", "lc.zip", "x")));
            // The installed version is still 1.0, the value the comment above compares against.
            Assert.Equal(new Version(1, 0), LaunchConditionEvaluationMSI.Version);
        }

        [Fact]
        public void ServerStatusOtherThanZeroOrNoServerFailsTheCheck()
        {
            using (UpdateServer server = new UpdateServer())
            {
                IUpdateEngine engine = ObjectFactory.GetInstance<IUpdateEngine>();
                // Status 5 is refused by the engine with this message.
                server.Answer(5);
                Assert.Equal("Invalid status returned from server", Assert.ThrowsAny<Exception>(() => engine.CheckForUpdates()).Message);
                // Deleting the data file named by PRIRORIO_UPDATE_SERVER_DATA leaves no answer at
                // all, and the check fails with a pipeline error instead.
                File.Delete(Environment.GetEnvironmentVariable("PRIRORIO_UPDATE_SERVER_DATA"));
                Assert.StartsWith("Pipeline Error", Assert.ThrowsAny<Exception>(() => engine.CheckForUpdates()).Message);
            }
        }
    }
}
