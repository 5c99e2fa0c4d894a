/*
 * Gives each test its own update server: a fresh folder under the test data directory, an
 * environment variable naming a data file in that folder, and a python3 http.server child process
 * serving the folder on a loopback port. Put writes download files there and returns their MD5;
 * Record builds an update record whose download URL points at this server; Answer writes a status
 * line and the records into the data file. The constructor starts the HTTP server. StopHttp and
 * StartHttp let a test take it down and bring it back on the same port. Dispose stops it and
 * clears the variable.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;

namespace PriroRio.Tests
{
    /// <summary>
    /// Writes the update server stand-in's data file, and serves downloads from a local HTTP server.
    /// </summary>
    public sealed class UpdateServer : IDisposable
    {
        /// <summary>
        /// Picked once in the constructor and reused by every StartHttp, so a restarted server
        /// keeps the Url already written into records.
        /// </summary>
        private readonly int port;
        private Process http;

        public string Folder { get; private set; }
        public string Url { get; private set; }

        public UpdateServer()
        {
            TestEnvironment.Init();
            // The "N" format gives 32 hex digits without hyphens, so each instance gets its own
            // folder and files from different tests cannot collide.
            Folder = Path.Combine(TestEnvironment.Data, "server-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            Environment.SetEnvironmentVariable("PRIRORIO_UPDATE_SERVER_DATA", Path.Combine(Folder, "UpdateServerData.txt"));

            // Binding to port 0 lets the OS choose a free port; the listener is stopped at once so
            // the python server can bind that port.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            Url = "http://127.0.0.1:" + port + "/";
            StartHttp();
        }

        /// <summary>Starts the local HTTP server and waits until it answers.</summary>
        public void StartHttp()
        {
            // The folder is quoted so that a path with spaces stays one argument.
            ProcessStartInfo info = new ProcessStartInfo("python3", "-m http.server --bind 127.0.0.1 " + port + " --directory \"" + Folder + "\"");
            info.UseShellExecute = false;
            info.RedirectStandardError = true;
            info.RedirectStandardOutput = true;
            http = Process.Start(info);
            // Tries to connect up to 100 times, 100 ms apart (about 10 seconds), and returns on
            // the first success; if every try fails it returns without throwing.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port))
                        return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public void StopHttp()
        {
            // Kills only a running process, so a second call (a test's own stop followed by
            // Dispose) does nothing.
            if (!http.HasExited)
            {
                http.Kill();
                http.WaitForExit();
            }
        }

        public void Dispose()
        {
            StopHttp();
            // Cleared so that code run later does not read this instance's data file.
            Environment.SetEnvironmentVariable("PRIRORIO_UPDATE_SERVER_DATA", null);
        }

        /// <summary>Puts a file on the HTTP server; returns its MD5 checksum.</summary>
        public string Put(string name, byte[] content)
        {
            File.WriteAllBytes(Path.Combine(Folder, name), content);
            using (MD5 md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(content)).Replace("-", "").ToLower();
        }

        /// <summary>Writes the server's data: the status code and the update records.</summary>
        public void Answer(int status, params string[] records)
        {
            // A status line comes first, then the records joined by newlines; Answer(0) with no
            // records writes "@serverStatus = 0\n" only.
            File.WriteAllText(Environment.GetEnvironmentVariable("PRIRORIO_UPDATE_SERVER_DATA"),
                "@serverStatus = " + status + "\n" + string.Join("\n", records));
        }

        /// <summary>An update record for an MSI-type plug-in, with its query tags.</summary>
        public string Record(string id, string name, string productCode, string version, string minimumVersion,
            string file, string checksum, bool critical = false, string extraXml = "")
        {
            // Query tags in "key = value" lines come first, then the XML. downloadSize is fixed at
            // 3145728 bytes (3 × 1024 × 1024, shown as 3.0 MB), the download URL is Url plus the
            // file name, and extraXml goes just before the plugin element.
            return "contentType = UPDATE\nstatus = live\npluginType = MSI\n" +
                "updateProductCode = " + productCode + "\nupdateProductVersion = " + version + "\n" +
                "minimumVersionTheUpdateWillUpdate = " + minimumVersion + "\n" +
                "<update>\n<productName>" + name + "</productName>\n<ID>" + id + "</ID>\n" +
                "<displayVersion>" + version + "</displayVersion>\n<critical>" + critical.ToString().ToLower() + "</critical>\n" +
                "<softwareType code=\"applicationSoftware\"/>\n<requiresSSP>false</requiresSSP>\n<downloadSize>3145728</downloadSize>\n" +
                "<description>" + name + " " + version + "</description>\n" + extraXml + "\n" +
                "<plugin type=\"MSI\">\n<downloadUrl source=\"Url\">" + Url + file + "</downloadUrl>\n" +
                "<downloadChecksum>" + checksum + "</downloadChecksum>\n<updateProductCode>" + productCode + "</updateProductCode>\n" +
                "<updateProductVersion>" + version + "</updateProductVersion>\n<updateMinimumVersion>" + minimumVersion + "</updateMinimumVersion>\n" +
                "</plugin>\n</update>\n";
        }
    }
}
