/*
 * Turns the command line into one of two jobs. "publish" hashes the files of a folder into a
 * publish.key table written beside them. "update" fetches a table from a URL, reads it and, when
 * the local version folder does not match it, downloads the files, all between StartProgress and
 * EndProgress of the static ProgressWin dialog. The exit code is 0 on success, 1 when the table
 * cannot be fetched or read, and 2 for any other argument list.
 */
using System;
using System.IO;
using System.Windows.Forms;
using MS;

namespace Example {
    // The shortest caller of the library: publishes a folder, or updates a version from a server.
    static class Program {
        [STAThread]
        static int Main(string[] args) {
            if (args.Length == 2 && args[0] == "publish") {
                // Trailing separators are cut, so "out/" and "out" both give the same folder and
                // key path.
                string folder = args[1].TrimEnd('/', '\\');
                string key = Path.Combine(folder, "publish.key");
                PublishTableLocal table = new PublishTableLocal(key);
                // CreateTable fills the table in memory, and only SavePublishTable writes it to
                // key, so the two calls must keep this order.
                table.CreateTable(folder);
                table.SavePublishTable();
                Console.WriteLine("wrote " + key);
                return 0;
            }
            if (args.Length == 4 && args[0] == "update") {
                return Update(args[1], args[2], args[3]);
            }
            Console.WriteLine("usage: Example.exe publish FOLDER | Example.exe update URL SERVERFOLDER VERSION");
            return 2;
        }

        static int Update(string url, string serverFolder, string version) {
            // These controls are never shown: they only take the progress, speed and file name
            // that the download calls write into them.
            ProgressBar bar = new ProgressBar();
            Label lbSpeed = new Label();
            Label lbFile = new Label();

            ProgressWin.StartProgress(null, "Updating " + version);
            PublishTableURL table = new PublishTableURL(url, serverFolder);
            bool fetched = table.Download(bar, lbSpeed);
            if (fetched) {
                ProgressWin.SetProgress(30);
                table.LoadPublishTable();
                // A table that cannot be read whole has no code.
                fetched = table.Code != null;
                // Files are downloaded only when Compare says the local copy of version differs
                // from the table.
                if (fetched && !table.Compare(version))
                    table.Download(version, bar, lbSpeed, lbFile);
                ProgressWin.SetProgress(100);
            }
            // Reached on both paths, so the dialog closes even when the fetch failed.
            ProgressWin.EndProgress();

            if (!fetched) {
                Console.WriteLine("cannot fetch or read the publish table from " + url);
                return 1;
            }
            Console.WriteLine("code: " + table.Code);
            Console.WriteLine("files: " + table.CodePairs.Count);
            // Comparing again after the download tells whether the update brought every listed
            // file to its hash.
            Console.WriteLine(version + " in " + Utilities.GetAppDataPath() + " is current: " + table.Compare(version));
            return 0;
        }
    }
}
