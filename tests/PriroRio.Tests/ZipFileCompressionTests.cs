/*
 * Builds a one-file zip archive with the framework's ZipFile, resolves the "ZIP" IFileCompression
 * from the StructureMap container, and checks that Uncompress throws a failure message and leaves
 * no target directory.
 */
using System;
using System.IO;
using System.IO.Compression;
using PriroRio.Common;
using StructureMap;
using Xunit;

namespace PriroRio.Tests
{
    public class ZipFileCompressionTests
    {
        [Fact]
        public void RefusesWhileChilkatIsLocked()
        {
            TestEnvironment.Init();
            string source = Path.Combine(TestEnvironment.Data, "zip-source");
            Directory.CreateDirectory(source);
            File.WriteAllText(Path.Combine(source, "setup.ini"), "content");
            string zip = Path.Combine(TestEnvironment.Data, "package.zip");
            // The archive holds a real entry, so a failure comes from Uncompress rather than from
            // an empty or missing file.
            ZipFile.CreateFromDirectory(source, zip);
            string target = Path.Combine(TestEnvironment.Data, "zip-target");

            IFileCompression compression = ObjectFactory.GetNamedInstance<IFileCompression>("ZIP");
            Exception refused = Assert.ThrowsAny<Exception>(() => compression.Uncompress(zip, target));
            Assert.StartsWith("Uncompressing failed", refused.Message);
            // A refused extraction must not create the target folder.
            Assert.False(Directory.Exists(target));
        }
    }
}
