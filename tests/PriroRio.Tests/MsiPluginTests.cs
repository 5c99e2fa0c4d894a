/*
 * Drives the MSI plug-in through IUpdateEngine from check to install. Each test sets installed
 * products and server records, then runs Check: collect, check, evaluate with or without gating,
 * and count. It then reads the offered ids, downloads or installs, and inspects the cache, temp
 * files, install history and report. The constructor clears the installer cache and takes a fresh
 * engine from the container, so nothing unpacked or downloaded by one test carries over. An
 * installer already unpacked into the CacheLocation folder counts as downloaded, so its archive is
 * never fetched.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Xml;
using PriroRio.Common;
using PriroRio.Common.MIFSystemUtility;
using PriroRio.UpdateEngine;
using StructureMap;
using Xunit;

namespace PriroRio.Tests
{
    /// <summary>
    /// The MSI plug-in through the engine: installed products from the MIFSystemUtility stand-in,
    /// updates from the update server stand-in, downloads from a local HTTP server, installs by the
    /// MetaSuite stand-in.
    /// </summary>
    public class MsiPluginTests
    {
        /// <summary>
        /// Product codes used both in installed-product lines and in server records; the shared
        /// code is what ties an update to an installed product.
        /// </summary>
        const string ProductA = "{AAAAAAAA-0000-0000-0000-00000000000A}";
        const string ProductB = "{BBBBBBBB-0000-0000-0000-00000000000B}";

        private readonly IUpdateEngine engine;

        public MsiPluginTests()
        {
            TestEnvironment.Init();
            TestEnvironment.ClearInstallerCache();
            engine = ObjectFactory.GetInstance<IUpdateEngine>();
        }

        /// <summary>
        /// Order matters: system information first, so installed versions are known, then the
        /// server check, which must succeed, then evaluation. Passing true for ignoreGating lets
        /// gated updates through, such as one whose go-live date lies in the future.
        /// </summary>
        private int Check(bool ignoreGating)
        {
            engine.CollectSystemInformation();
            Assert.True(engine.CheckForUpdates());
            engine.EvaluateUpdates(ignoreGating);
            return engine.GetUpdateCount();
        }

        private string[] OfferedIds()
        {
            return OfferedIds(engine);
        }

        private static string[] OfferedIds(IUpdateEngine engine)
        {
            // Ids are sorted, so assertions do not depend on the order in which the engine lists
            // updates.
            return Enumerable.Range(0, engine.GetUpdateCount()).Select(i => engine.GetUpdate(i).Id).OrderBy(id => id).ToArray();
        }

        /// <summary>Selects every offered update and downloads them as the downloading page does.</summary>
        private void DownloadAll()
        {
            engine.ResetDownloads(true);
            for (int i = 0; i < engine.GetUpdateCount(); i++)
                engine.SetInstall(engine.GetUpdate(i).EnginePosition);
            engine.Download();
            // Polls at most 100 times at 100 ms, about ten seconds. It stops early once
            // downloading and unpacking finish or an error is reported, and callers assert which
            // of these happened.
            for (int i = 0; i < 100 && !engine.IsFinishedDownloadingAndUncompressing() && !engine.IsErrorDownloadingOrUncompressing(); i++)
                Thread.Sleep(100);
        }

        private static string CacheLocation(string name, string version)
        {
            // For example, Product A at 2.0 gives the folder "Product A 2.0" under the installer
            // cache.
            return Path.Combine(UpdateConstants.InstallerCacheDir, name + " " + version);
        }

        [Fact]
        public void OffersOnlyUpdatesWhoseWindowHoldsTheInstalledVersion()
        {
            // Product A is installed at 1.0, Product B at 3.0 and the update service at 1.0.
            TestEnvironment.InstalledProducts(
                "{P-A} | 1.0 | Product A | " + ProductA + " | 1.0",
                "{P-B} | 3.0 | Product B | " + ProductB + " | 3.0",
                "{P-US} | 1.0 | Update Service | " + UpdateConstants.UpdateServiceUPC + " | 1.0");
            using (UpdateServer server = new UpdateServer())
            {
                // Record takes an id, name, product code, offered version, lowest installed
                // version it applies to, file and checksum. A-5.0 also carries a go-live date and
                // gating days.
                server.Answer(0,
                    server.Record("A-2.0", "Product A", ProductA, "2.0", "0.5", "a.zip", "x"),
                    server.Record("A-3.0", "Product A", ProductA, "3.0", "0.5", "a.zip", "x"),
                    server.Record("A-4.0", "Product A", ProductA, "4.0", "1.5", "a.zip", "x"),
                    server.Record("A-5.0", "Product A", ProductA, "5.0", "0.5", "a.zip", "x", false, "<goLive>2099-01-01</goLive><gatingDays>7</gatingDays>"),
                    server.Record("B-2.0", "Product B", ProductB, "2.0", "0.5", "b.zip", "x"),
                    server.Record("US-2.0", "Update Service", UpdateConstants.UpdateServiceUPC, "2.0", "0.5", "us.zip", "x"),
                    server.Record("C-2.0", "Product C", "{CCCCCCCC-0000-0000-0000-00000000000C}", "2.0", "0.5", "c.zip", "x"));

                // 4.0 needs at least 1.5 installed; 5.0 is gated until 2099; of 2.0 and 3.0 the greater stays.
                Assert.Equal(1, Check(false));
                // B-2.0 is not newer than the installed 3.0, C-2.0 matches no installed product,
                // and the update service's own US-2.0 is not among the offered updates.
                Assert.Equal(new[] { "A-3.0" }, OfferedIds());
                Assert.Equal("Product A", engine.GetUpdate(0).Name);

                // With gating ignored, A-5.0 qualifies and, as the greatest applicable Product A
                // version, becomes its only offer.
                Assert.Equal(1, Check(true));
                Assert.Equal(new[] { "A-5.0" }, OfferedIds());
            }
        }

        [Fact]
        public void InstallConditionsKeepOutTheUpdatesTheyRuleOut()
        {
            // Install conditions are evaluated with the package at MSIPath, so a file is placed
            // there before the check.
            Directory.CreateDirectory(Path.GetDirectoryName(LaunchConditionEvaluationMSI.MSIPath));
            File.WriteAllText(LaunchConditionEvaluationMSI.MSIPath, "evaluator");
            // The first line gives VersionNT the value 601 for condition evaluation.
            TestEnvironment.InstalledProducts(
                "VersionNT = 601",
                "{P-A} | 1.0 | Product A | " + ProductA + " | 1.0",
                "{P-B} | 1.0 | Product B | " + ProductB + " | 1.0");
            using (UpdateServer server = new UpdateServer())
            {
                // A's condition, VersionNT >= 600 AND NOT NIDIR, holds with 601 and NIDIR unset.
                // B's, VersionNT < 600 OR NIDIR, fails. B's conditions are spliced in after its
                // plugin element instead of being passed as Record's last argument.
                server.Answer(0,
                    server.Record("A-2.0", "Product A", ProductA, "2.0", "0.5", "a.zip", "x", false,
                        "<installConditions><installCondition type=\"MSI\">VersionNT &gt;= 600 AND NOT NIDIR</installCondition></installConditions>"),
                    server.Record("B-2.0", "Product B", ProductB, "2.0", "0.5", "b.zip", "x").Replace("</plugin>",
                        "</plugin><installConditions><installCondition type=\"MSI\">VersionNT &lt; 600 OR (NIDIR)</installCondition></installConditions>"));
                // A count of zero yields an empty array, so a failing assertion still shows what
                // was offered.
                Assert.Equal(new[] { "A-2.0" }, (Check(false) > 0 ? OfferedIds() : new string[0]));
            }
        }

        [Fact]
        public void CatalogAfterADeclarationAndADisplayVersionWithASuffix()
        {
            // The display version 2.0b carries a letter suffix.
            string update = "<update><productName>P</productName><ID>P-2.0b</ID><displayVersion>2.0b</displayVersion>" +
                "<critical>false</critical><softwareType code=\"module\"/><requiresSSP>false</requiresSSP>" +
                "<downloadSize>1</downloadSize><plugin type=\"MSI\"/></update>";
            // FromXML reads past the XML declaration, and Single asserts that exactly one update
            // was parsed.
            EngineUpdate parsed = (EngineUpdate)Assert.Single(UpdateCatalog.FromXML("<?xml version=\"1.0\"?><body>" + update + "</body>").Updates);
            Assert.Equal("P-2.0b", EngineUpdate.FromXML("<?xml version=\"1.0\"?>" + update).Id);
            // A display version with a suffix, whether 2.0b or 2b, converts to 0.0.
            Assert.Equal(new Version(0, 0), parsed.ConvertDisplayVersionToVersion(parsed.DisplayVersion));
            Assert.Equal(new Version(0, 0), parsed.ConvertDisplayVersionToVersion("2b"));
        }

        [Fact]
        public void CollectingAnEarlierConditionEvaluatorLeavesTheLaterOnesPackageOpen()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(LaunchConditionEvaluationMSI.MSIPath));
            File.WriteAllText(LaunchConditionEvaluationMSI.MSIPath, "evaluator");
            // The ten earlier evaluators live in a method that is never inlined, so none of them
            // is still referenced from this frame when the collection below runs.
            OpenAndCloseEvaluators();
            NIPaths paths = new NIPaths();
            paths.Open(LaunchConditionEvaluationMSI.MSIPath);
            // Finalizing the earlier instances must not close the package the later one holds; its
            // condition 1 = 1 still evaluates to true.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            Assert.Equal(MSICONDITION.MSICONDITION_TRUE, paths.EvaluateCondition("1 = 1"));
            paths.Close();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void OpenAndCloseEvaluators()
        {
            for (int i = 0; i < 10; i++)
            {
                NIPaths paths = new NIPaths();
                paths.Open(LaunchConditionEvaluationMSI.MSIPath);
                paths.Close();
            }
        }

        [Fact]
        public void UpdateInfoPassesOverCommentsInItsLists()
        {
            XmlDocument doc = new XmlDocument();
            // Comments sit inside installConditions and supportedHardware. UpdateInfo takes no
            // condition from the first and only the one hardware element from the second.
            doc.LoadXml("<updateInfo><server version=\"1.0\"><installConditions><!-- none --></installConditions>" +
                "<supportedHardware><!-- any board --><hardware name=\"Board\"/></supportedHardware></server></updateInfo>");
            UpdateInfo info = new UpdateInfo(doc["updateInfo"]);
            Assert.Empty(info.InstallConditions);
            Assert.Equal("Board", Assert.Single(info.SupportedHardware).Name);
        }

        [Fact]
        public void DownloadsTheChosenUpdatesThenUnpackingRefusesWhileChilkatIsLocked()
        {
            TestEnvironment.InstalledProducts("{P-A} | 1.0 | Product A | " + ProductA + " | 1.0");
            using (UpdateServer server = new UpdateServer())
            using (MemoryStream zip = new MemoryStream())
            {
                // The archive gets one empty entry, nidist.id, and is disposed before its bytes
                // are read, so the zip is complete.
                using (ZipArchive archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
                    archive.CreateEntry("nidist.id");
                byte[] content = zip.ToArray();
                // Put stores the bytes on the local server and returns their checksum, which the
                // record then names.
                string checksum = server.Put("a.zip", content);
                server.Answer(0, server.Record("A-2.0", "Product A", ProductA, "2.0", "0.5", "a.zip", checksum));
                Assert.Equal(1, Check(false));
                // Nothing is in the installer cache yet, so the update reads as not downloaded.
                Assert.False(engine.GetUpdate(0).Downloaded);

                DownloadAll();
                // The download itself arrives, but unpacking is refused, which the engine reports
                // as a fatal error.
                Assert.True(engine.IsErrorDownloadingOrUncompressing());
                Assert.True(engine.IsErrorDownloadingFatal());
                // The download is kept in the temp folder as the product name, then the checksum,
                // then .tmp. Its MD5 equals the checksum, so the whole file arrived.
                string download = Path.Combine(Path.GetTempPath(), "Product A" + checksum + ".tmp");
                Assert.Equal(checksum, FileUtils.GetMD5ChecksumForFile(download));
                Assert.False(Directory.Exists(CacheLocation("Product A", "2.0")), "unpacked");
                // After the failure, progress still names Product A with the full size of the zip.
                DownloadInformation progress = engine.GetDownloadInformation();
                Assert.Equal("Product A", progress.CurrentName);
                Assert.Equal((ulong)content.Length, progress.CurrentSize);
                // The report file records the update id as a tab-indented name = value line.
                Assert.Contains("\tupdateId = A-2.0", File.ReadAllText(TestEnvironment.ReportFile));

                // A download whose checksum does not match is an error, and is not kept.
                File.Delete(download);
                server.Answer(0, server.Record("A-2.0", "Product A", ProductA, "2.0", "0.5", "a.zip", "x" + checksum.Substring(1)));
                Check(false);
                DownloadAll();
                Assert.True(engine.IsErrorDownloadingOrUncompressing());
                // With the altered checksum, the temp file would carry that checksum in its name,
                // and it is gone after the mismatch.
                Assert.False(File.Exists(Path.Combine(Path.GetTempPath(), "Product Ax" + checksum.Substring(1) + ".tmp")), "kept");
            }
        }

        [Fact]
        public void InstallsAnUpdateWhoseInstallerIsAlreadyUnpacked()
        {
            // InstalledProducts returns the path of the installed-products file, read later to see
            // the install's effect.
            string products = TestEnvironment.InstalledProducts("{P-A} | 1.0 | Product A | " + ProductA + " | 1.0");
            string unpacked = CacheLocation("Product A", "2.0");
            // The update's installer is unpacked ahead of time into the cache folder for Product A
            // 2.0, so missing.zip is never fetched.
            TestEnvironment.Unpacked(unpacked, ProductA, "2.0");
            // Two licences of one name, in a folder for each language.
            foreach (string language in new[] { "en", "de" })
            {
                Directory.CreateDirectory(Path.Combine(unpacked, language));
                File.WriteAllText(Path.Combine(unpacked, language, "license.txt"), language);
            }
            string updateInfo = Path.Combine(unpacked, "updateinfo.xml");
            // The EULA list gives each licence a language code and a path relative to the unpacked
            // folder; both files are named license.txt.
            File.WriteAllText(updateInfo, File.ReadAllText(updateInfo).Replace("</client>", "<licenseFiles id=\"EULA\">" +
                "<licenseFile language=\"0009\">en/license.txt</licenseFile><licenseFile language=\"0007\">de/license.txt</licenseFile></licenseFiles></client>"));
            using (UpdateServer server = new UpdateServer())
            {
                server.Answer(0, server.Record("A-2.0", "Product A", ProductA, "2.0", "0.5", "missing.zip", "x"));
                Assert.Equal(1, Check(false));
                Assert.True(engine.GetUpdate(0).Downloaded);

                DownloadAll();
                Assert.True(engine.IsFinishedDownloadingAndUncompressing());
                Assert.False(engine.IsErrorDownloadingOrUncompressing());
                engine.Install(false);

                // The install writes UpdateServiceSuite.xml to the temp folder, with the unpacked
                // folder as its inputRoot.
                string suite = File.ReadAllText(Path.Combine(Path.GetTempPath(), "UpdateServiceSuite.xml"));
                Assert.Contains("<inputRoot>" + unpacked + "</inputRoot>", suite);
                XmlDocument suiteXml = new XmlDocument();
                suiteXml.LoadXml(suite);
                // Each EULA file entry is a path relative to the installer cache. Reading both
                // entries and sorting gives de and en, so the two same-named licences were kept
                // apart.
                Assert.Equal(new[] { "de", "en" }, suiteXml.SelectNodes("//EULA/file").Cast<XmlNode>()
                    .Select(file => File.ReadAllText(Path.Combine(UpdateConstants.InstallerCacheDir, file.InnerText))).OrderBy(text => text).ToArray());
                // After the install, the products file lists Product A at 2.0.
                Assert.Contains(ProductA + " | 2.0", File.ReadAllText(products));
                InstallHistoryEntry entry = Assert.Single(engine.GetInstallHistory());
                Assert.Equal("Product A", entry.Title);
                Assert.True(entry.Success);
                // The last update date falls within the past minute.
                Assert.True(engine.GetLastUpdateDate() > DateTime.Now.AddMinutes(-1));

                // A new check offers nothing, since 2.0 is now installed.
                Assert.Equal(0, Check(false));
            }
        }

        [Fact]
        public void FailingInstallerExitCodeGivesAFailedEntry()
        {
            TestEnvironment.InstalledProducts("{P-B} | 1.0 | Product B | " + ProductB + " | 1.0");
            // The folder is unpacked with null in place of a product code, and the install that
            // follows ends in a failed entry with return code 1.
            TestEnvironment.Unpacked(CacheLocation("Product B", "2.0"), null, "2.0");
            using (UpdateServer server = new UpdateServer())
            {
                server.Answer(0, server.Record("B-2.0", "Product B", ProductB, "2.0", "0.5", "missing.zip", "x"));
                Assert.Equal(1, Check(false));
                DownloadAll();
                engine.Install(false);
                InstallHistoryEntry entry = Assert.Single(engine.GetInstallHistory());
                Assert.False(entry.Success);
                Assert.Equal(1, entry.ReturnCode);
            }
        }

        [Fact]
        public void LoadCachedCatalogsEvaluatesTheLastCheckAndRefusesStaleCatalogs()
        {
            TestEnvironment.InstalledProducts("{P-A} | 1.0 | Product A | " + ProductA + " | 1.0");
            using (UpdateServer server = new UpdateServer())
            {
                server.Answer(0, server.Record("A-2.0", "Product A", ProductA, "2.0", "0.5", "a.zip", "x"));
                Assert.Equal(1, Check(false));
                // The server now offers nothing, so any update found after the restart comes from
                // the cached catalog.
                server.Answer(0);

                // As a new start of the update service does.
                TestEnvironment.ResetContainer();
                IUpdateEngine engine = ObjectFactory.GetInstance<IUpdateEngine>();
                Assert.True(engine.LoadCachedCatalogs(false));
                Assert.Equal(new[] { "A-2.0" }, OfferedIds(engine));

                // Ageing the MSI catalog cache file by 24 hours makes LoadCachedCatalogs refuse it
                // and leave no updates.
                File.SetLastWriteTime(UpdateConstants.GetCatalogCacheFileName("MSI"), DateTime.Now.AddHours(-24));
                Assert.False(engine.LoadCachedCatalogs(false));
                Assert.Equal(0, engine.GetUpdateCount());
            }
        }
    }
}
