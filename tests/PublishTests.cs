/*
 * Runs the publish and update path end to end against a local HTTP server that ServerFixture
 * starts once and every test in PublishTests shares. Each test instance takes a fresh random
 * version name, so its folder under the app-data path is its own, and Dispose deletes it. Fetch
 * downloads and reads a table, after which the tests compare it with, or download files into, that
 * version folder and check the contents.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using MS;
using Xunit;

namespace Publish.Tests {
    // Publishes a folder into ROOT/app, a copy with one file wrong and one missing into ROOT/web,
    // and runs stubs/server.py over ROOT on the port that App.config names.
    public class ServerFixture : IDisposable {
        /// <summary>
        /// A random folder under the temp path keeps parallel or leftover runs apart.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "publish-tests-" + Guid.NewGuid().ToString("N"));
        private Process server;

        public ServerFixture() {
            // Mono's settings provider reads only the entry program's config, and a test run has none:
            // the address that App.config gives is handed on to the settings here.
            const string setting = "Publish_Basics_WebHttpX_FileServiceX";
            ClientSettingsSection section = (ClientSettingsSection)ConfigurationManager.GetSection("applicationSettings/MS.Properties.Settings");
            ApplicationSettingsBase settings = (ApplicationSettingsBase)typeof(Httpx).Assembly.GetType("MS.Properties.Settings").GetProperty("Default").GetValue(null);
            // Copied before any FileServiceX is built, because the proxy reads this address in its
            // constructor.
            settings[setting] = section.Settings.Get(setting).Value.ValueXml.InnerText;

            string app = Path.Combine(Root, "app");
            Write(app, "a.dll", "first file");
            Write(app, Path.Combine("sub", "b.dll"), "second file");
            Write(app, "c.dll", "third file");
            // Published to check that it is left out of the table, which must list three files.
            Write(app, "app.manifest", "left out");
            PublishTableLocal table = new PublishTableLocal(Path.Combine(app, "publish.key"));
            table.CreateTable(app);
            table.SavePublishTable();

            string web = Path.Combine(Root, "web");
            // The web copy has a right table and a.dll, a wrong sub/b.dll and no c.dll.
            foreach (string name in new[] { "publish.key", "a.dll" })
                Write(web, name, File.ReadAllText(Path.Combine(app, name)));
            Write(web, Path.Combine("sub", "b.dll"), "wrong copy");

            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the build output folder until the stubs folder is found.
            while (!File.Exists(Path.Combine(dir, "stubs", "server.py")))
                dir = Path.GetDirectoryName(dir);
            server = Process.Start(new ProcessStartInfo("python3", "\"" + Path.Combine(dir, "stubs", "server.py") + "\" \"" + Root + "\" 9099") {
                UseShellExecute = false, RedirectStandardError = true
            });
            // Error output is read and dropped so that a full pipe cannot block the server.
            server.ErrorDataReceived += delegate { };
            server.BeginErrorReadLine();
            // Tries to connect up to 50 times at 100 ms, about five seconds, until the server
            // listens.
            for (int i = 0; i < 50; i++) {
                try {
                    new TcpClient("127.0.0.1", 9099).Close();
                    break;
                }
                catch (SocketException) {
                    Thread.Sleep(100);
                }
            }
        }

        public static void Write(string folder, string name, string text) {
            string filename = Path.Combine(folder, name);
            // Creates subfolders first, e.g. sub for "sub/b.dll".
            Directory.CreateDirectory(Path.GetDirectoryName(filename));
            File.WriteAllText(filename, text);
        }

        public void Dispose() {
            server.Kill();
            Directory.Delete(Root, true);
        }
    }

    public class PublishTests : IClassFixture<ServerFixture>, IDisposable {
        private const string Url = "http://127.0.0.1:9099/";
        private readonly ServerFixture server;
        /// <summary>
        /// xUnit builds a new instance per test, so each test gets its own version.
        /// </summary>
        private readonly string version = "test-" + Guid.NewGuid().ToString("N");
        private readonly ProgressBar bar = new ProgressBar();
        private readonly Label lbSpeed = new Label();
        private readonly Label lbFile = new Label();

        public PublishTests(ServerFixture server) {
            this.server = server;
        }

        private string VersionFolder {
            get { return Path.Combine(Utilities.GetAppDataPath(), version); }
        }

        public void Dispose() {
            if (Directory.Exists(VersionFolder))
                Directory.Delete(VersionFolder, true);
        }

        private PublishTableURL Fetch(string folder, string serverFolder) {
            // The table URL is Url + folder + "/publish.key", while serverFolder names where the
            // file service looks.
            PublishTableURL table = new PublishTableURL(Url + folder + "/publish.key", serverFolder);
            Assert.True(table.Download(bar, lbSpeed));
            table.LoadPublishTable();
            return table;
        }

        [Fact]
        public void PublishWritesCodeNamesAndHashesWithoutLeftOutFiles() {
            string app = Path.Combine(server.Root, "app");
            using (BinaryReader br = new BinaryReader(File.OpenRead(Path.Combine(app, "publish.key")))) {
                // The key file holds the code, a count, then name and hash pairs. Names are
                // "/"-prefixed paths within the folder, and the code is the MD5 of the hashes
                // joined in table order.
                string code = br.ReadString();
                Assert.Equal(3, br.ReadInt32());
                string hashes = "";
                for (int i = 0; i < 3; i++) {
                    string name = br.ReadString();
                    string hash = br.ReadString();
                    Assert.Contains(name, new[] { "/a.dll", "/c.dll", "/sub/b.dll" });
                    Assert.Equal(Utilities.GetFileHash(app + name), hash);
                    hashes += hash;
                }
                Assert.Equal(Utilities.GetMd5Hash(hashes), code);
            }
        }

        [Fact]
        public void FetchedTableIsThePublishedOneAndAWrongUrlGivesNone() {
            PublishTableURL table = new PublishTableURL(Url + "app/publish.key", "app");
            Assert.True(table.Download(bar, lbSpeed));
            table.LoadPublishTable();
            // A finished download leaves the bar at 100 and a speed in the label.
            Assert.Equal(100, bar.Value);
            Assert.EndsWith("KB/s", lbSpeed.Text);

            Assert.Equal(Url + "app/publish.key", table.URL);
            // URLPath is the table URL without "/publish.key".
            Assert.Equal(Url + "app", table.URLPath);
            Assert.Equal(3, table.CodePairs.Count);
            Assert.Equal(Utilities.GetFileHash(Path.Combine(server.Root, "app", "c.dll")), table.CodePairs.Find(p => p.filename == "/c.dll").filecode);
            Assert.NotNull(table.Code);

            PublishTableURL missing = new PublishTableURL(Url + "none/publish.key", "none");
            Assert.False(missing.Download(bar, lbSpeed));
            // Reading after a failed download gives no pairs and a null Code, which is what
            // Program checks.
            missing.LoadPublishTable();
            Assert.Empty(missing.CodePairs);
            Assert.Null(missing.Code);
        }

        [Fact]
        public void CompareNeedsEveryListedFileToMatch() {
            PublishTableURL table = Fetch("app", "app");
            // No version folder exists yet, so nothing matches.
            Assert.False(table.Compare(version));

            foreach (string name in new[] { "a.dll", Path.Combine("sub", "b.dll"), "c.dll" })
                ServerFixture.Write(VersionFolder, name, File.ReadAllText(Path.Combine(server.Root, "app", name)));
            Assert.True(table.Compare(version));

            // Changing one listed file is enough to make Compare fail.
            ServerFixture.Write(VersionFolder, "c.dll", "changed");
            Assert.False(table.Compare(version));
        }

        [Fact]
        public void UpdateFetchesMissingAndChangedFiles() {
            // The server folder "nowhere" makes every file come over HTTP, and a stale a.dll must
            // be replaced.
            PublishTableURL table = Fetch("app", "nowhere");
            ServerFixture.Write(VersionFolder, "a.dll", "old copy");

            table.Download(version, bar, lbSpeed, lbFile);

            Assert.True(table.Compare(version));
            Assert.Equal("second file", File.ReadAllText(Path.Combine(VersionFolder, "sub", "b.dll")));
            // The file label ends with the name and the process's bitness.
            Assert.Matches(@"\.dll x(64|86)$", lbFile.Text);
        }

        [Fact]
        public void FilesWrongOrMissingOnTheWebComeThroughTheFileService() {
            // Over HTTP, sub/b.dll is wrong and c.dll missing, so both must come through the file
            // service from "app".
            PublishTableURL table = Fetch("web", "app");

            table.Download(version, bar, lbSpeed, lbFile);

            Assert.True(table.Compare(version));
            Assert.Equal("second file", File.ReadAllText(Path.Combine(VersionFolder, "sub", "b.dll")));
            Assert.Equal("third file", File.ReadAllText(Path.Combine(VersionFolder, "c.dll")));
        }

        [Fact]
        public void FileServiceFailureIsReported() {
            string message = "";
            Httpx httpx = new Httpx("user", "password");
            // A failed service call returns false, puts the reason naming the file into message
            // and writes no file.
            Assert.False(httpx.DownloadThread(Path.Combine(VersionFolder, "x.dll"), "app/none.dll", ref message));
            Assert.Contains("none.dll", message);
            Assert.False(File.Exists(Path.Combine(VersionFolder, "x.dll")));
        }
    }
}
