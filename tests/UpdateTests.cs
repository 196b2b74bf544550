/*
 * Runs the built program end to end against a local HTTP server and checks what its updater leaves
 * in the application folder. Each test gets a fresh temporary root holding an app folder with a
 * copy of the executable and a server folder. Publish fills either folder with files and an
 * update.xml manifest, and Run serves the server folder and waits for the program to exit. Read
 * and Local then inspect the result, and Dispose removes the whole root.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using Xunit;

namespace GalleDex.Tests
{
    /// <summary>
    /// Runs the built GalleDex.exe in a folder of its own against an update server on this machine
    /// </summary>
    public class UpdateTests : IDisposable
    {
        /// <summary>
        /// A new GUID for each instance; xUnit builds one instance per test, so tests never share
        /// folders.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly string app;
        private readonly string server;

        public UpdateTests()
        {
            app = Path.Combine(root, "app");
            server = Path.Combine(root, "server");
            Directory.CreateDirectory(app);
            Directory.CreateDirectory(server);
            // The program is started from this copy, so the update rewrites app and not the build
            // output.
            File.Copy(typeof(GalleDex).Assembly.Location, Path.Combine(app, "GalleDex.exe"));
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        /// <summary>
        /// A manifest listing files given as { Folder, name, content }
        /// </summary>
        private static string Manifest(string version, string updated, string sync, params string[][] files)
        {
            StringBuilder list = new StringBuilder();
            foreach (string[] f in files)
                list.AppendFormat("<File Folder=\"{0}\" Size=\"{1}\" CreateTime=\"2026-01-01 00:00:00\">{2}</File>", f[0], f[2].Length, f[1]);
            return string.Format("<Update><Version>{0}</Version><Updated>{1}</Updated><Sync>{2}</Sync><Files Size=\"{3}\">{4}</Files></Update>",
                version, updated, sync, files.Sum(f => f[2].Length), list);
        }

        /// <summary>
        /// Writes the files and their manifest into a folder, the server's or the program's
        /// </summary>
        private static void Publish(string dir, string version, string updated, string sync, params string[][] files)
        {
            foreach (string[] f in files)
            {
                // Trimming the backslash makes data\ and data land in the same subfolder; an empty
                // Folder writes into dir itself.
                Directory.CreateDirectory(Path.Combine(dir, f[0].TrimEnd('\\')));
                File.WriteAllText(Path.Combine(dir, f[0].TrimEnd('\\'), f[1]), f[2]);
            }
            File.WriteAllText(Path.Combine(dir, "update.xml"), Manifest(version, updated, sync, files));
        }

        private string Read(params string[] path)
        {
            return File.ReadAllText(Path.Combine(app, Path.Combine(path)));
        }

        private string Local(string tag)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(Path.Combine(app, "update.xml"));
            return doc.GetElementsByTagName(tag)[0].InnerText;
        }

        /// <summary>
        /// Serves the server folder over HTTP and runs the program until its window closes
        /// </summary>
        private void Run()
        {
            // Binding port 0 lets the system pick a free port; the probe is stopped so
            // HttpListener can take that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            File.WriteAllText(Path.Combine(app, "NORVIDORAppUpdater.xml"), string.Format(
                "<Config><DownloadLocation>http://127.0.0.1:{0}/</DownloadLocation><WebserviceLocation>http://127.0.0.1:{0}/ws</WebserviceLocation></Config>", port));

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Thread serving = new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        HttpListenerContext context = listener.GetContext();
                        // RemoveEmptyEntries drops the leading slash, so /data/b.txt maps to
                        // server/data/b.txt; anything not found there gets a 404.
                        string[] parts = context.Request.Url.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                        string file = Path.Combine(server, Path.Combine(parts));
                        if (File.Exists(file))
                        {
                            byte[] body = File.ReadAllBytes(file);
                            context.Response.OutputStream.Write(body, 0, body.Length);
                        }
                        else
                            context.Response.StatusCode = 404;
                        context.Response.Close();
                    }
                }
                catch (Exception) { }
            });
            serving.IsBackground = true;
            serving.Start();
            try
            {
                ProcessStartInfo start = new ProcessStartInfo("mono", "GalleDex.exe");
                start.WorkingDirectory = app;
                start.UseShellExecute = false;
                using (Process program = Process.Start(start))
                {
                    // Sixty seconds for the program to update and close its window; otherwise it
                    // is killed and the test fails.
                    if (!program.WaitForExit(60000))
                    {
                        program.Kill();
                        Assert.Fail("The program did not close its window");
                    }
                }
            }
            finally
            {
                listener.Close();
            }
        }

        [Fact]
        public void FirstInstallReplacesFolderWithServerFiles()
        {
            // There is no local manifest yet. The test expects the stray file and folder removed,
            // both server files copied, the manifest marked Updated True and a log file written.
            Publish(server, "1.0.0.0", "False", "False", new[] { "", "a.txt", "server a" }, new[] { "data\\", "b.txt", "server b" });
            File.WriteAllText(Path.Combine(app, "stray.txt"), "stray");
            Directory.CreateDirectory(Path.Combine(app, "stray"));

            Run();

            Assert.False(File.Exists(Path.Combine(app, "stray.txt")));
            Assert.False(Directory.Exists(Path.Combine(app, "stray")));
            Assert.Equal("server a", Read("a.txt"));
            Assert.Equal("server b", Read("data", "b.txt"));
            Assert.Equal("1.0.0.0", Local("Version"));
            Assert.Equal("True", Local("Updated"));
            Assert.True(File.Exists(Path.Combine(app, "NORVIDORAppUpdater.txt")));
        }

        [Fact]
        public void IncrementalUpdateFetchesOnlyChangedFiles()
        {
            Publish(app, "1.0.0.9", "True", "False", new[] { "", "a.txt", "old a" }, new[] { "data\\", "b.txt", "local" }, new[] { "data", "c.txt", "old c" });
            // b.txt keeps its length (5 characters) and time on both sides, while a.txt and c.txt
            // grow from 5 to 9, so only those two are expected to be fetched.
            Publish(server, "1.0.0.10", "False", "False", new[] { "", "a.txt", "changed a" }, new[] { "data\\", "b.txt", "serve" }, new[] { "data", "c.txt", "changed c" });

            Run();

            Assert.Equal("changed a", Read("a.txt"));
            Assert.Equal("local", Read("data", "b.txt"));
            Assert.Equal("changed c", Read("data", "c.txt"));
            Assert.Equal("1.0.0.10", Local("Version"));
            Assert.Equal("True", Local("Updated"));
        }

        [Theory]
        [InlineData("2.0.0.0", "True", "False", false)]   // major version step
        [InlineData("1.0.0.10", "False", "False", false)] // last update left unfinished
        [InlineData("1.0.0.10", "True", "True", true)]    // Sync release after a Sync release
        public void FullDownloadBranchesFetchEveryFile(string serverVersion, string localUpdated, string serverSync, bool wipes)
        {
            // The local manifest takes the same Sync flag, so the third case has Sync set on both
            // sides.
            Publish(app, "1.0.0.9", localUpdated, serverSync, new[] { "", "a.txt", "old a" }, new[] { "data\\", "b.txt", "old b" });
            Publish(server, serverVersion, "False", serverSync, new[] { "", "a.txt", "new a" }, new[] { "data\\", "b.txt", "new b" });
            File.WriteAllText(Path.Combine(app, "stray.txt"), "stray");

            Run();

            Assert.Equal("new a", Read("a.txt"));
            Assert.Equal("new b", Read("data", "b.txt"));
            // The stray file shows whether the folder was cleared: it must survive the first two
            // cases and vanish in the Sync case.
            Assert.Equal(!wipes, File.Exists(Path.Combine(app, "stray.txt")));
            Assert.Equal("True", Local("Updated"));
        }

        [Theory]
        [InlineData("", "missing.txt", "404")]
        [InlineData("../", "evil.txt", "outside the application folder")]
        public void FailedUpdateIsLoggedAndNotMarkedUpdated(string folder, string name, string logged)
        {
            File.WriteAllText(Path.Combine(server, "update.xml"), Manifest("1.0.0.0", "False", "False", new[] { folder, name, "evil" }));
            // evil.txt exists on the server, so the failure logged in the second case cannot be a
            // 404.
            File.WriteAllText(Path.Combine(server, "evil.txt"), "evil");

            Run();

            // Passes when there is no local manifest or it is not marked Updated; the && keeps
            // Local from loading a missing file.
            Assert.False(File.Exists(Path.Combine(app, "update.xml")) && Local("Updated") == "True");
            Assert.Contains(logged, File.ReadAllText(Path.Combine(app, "NORVIDORAppUpdater.txt")));
            // Only app and server may remain under root, so nothing, such as evil.txt one level
            // above app, was written outside the app folder.
            Assert.Equal(new[] { app, server }, Directory.GetFileSystemEntries(root).OrderBy(p => p));
        }
    }
}
