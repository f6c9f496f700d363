/*
 * Gathers helpers the library shares: setters for WinForms controls that hop onto the control's
 * thread, folder and path helpers, lowercase hex MD5 digests of files and text, and an HTTP
 * download that reports progress. Every Invoke* setter goes through OnControlThread, so
 * DownloadFile can move a bar and set a label from whichever thread runs it. DownloadFile creates
 * the target's folder before writing, shows progress in whole percent and writes the speed in
 * KB/s, and it reports any error as false after printing its message.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace MS {
    public static class Utilities {
        // Runs the action on the control's own thread, through Invoke when another thread calls.
        internal static void OnControlThread(Control control, Action action) {
            // InvokeRequired is also false for a control whose handle does not exist yet, so such
            // a control is set directly on the calling thread.
            if (control.InvokeRequired)
                control.Invoke(action);
            else
                action();
        }

        public static void InvokeSetText(Control control, string text) {
            OnControlThread(control, delegate { control.Text = text; });
        }

        public static void InvokeSetTopMost(Form form, bool topMost) {
            OnControlThread(form, delegate { form.TopMost = topMost; });
        }

        public static void InvokeCloseWindow(Form form) {
            // A null form is ignored, so closing a window that was never made does nothing.
            if (form != null)
                OnControlThread(form, form.Close);
        }

        public static void InvokeSetFormLocation(Form form, Point location) {
            OnControlThread(form, delegate { form.Location = location; });
        }

        private static void InvokeSetValue(ProgressBar progressbar, int value) {
            OnControlThread(progressbar, delegate { progressbar.Value = value; });
        }

        // Creates the folder that filename lies in.
        internal static void CreateFolderOf(string filename) {
            string folder = Path.GetDirectoryName(filename);
            // A bare file name gives an empty folder, which is skipped because
            // Directory.CreateDirectory rejects an empty path.
            if (!string.IsNullOrEmpty(folder))
                Directory.CreateDirectory(folder);
        }

        // This program's own folder under the user's application data.
        public static string GetAppDataPath() {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Application.ProductName);
        }

        // The MD5 of a file's bytes, or "" when there is no such file.
        public static string GetFileHash(string filename) {
            // Returning "" instead of throwing makes a missing local file differ from any
            // non-empty hash.
            if (!File.Exists(filename))
                return "";
            using (MD5 md5 = MD5.Create())
            using (FileStream fs = File.OpenRead(filename)) {
                // The stream is hashed as it is read, so the file is never loaded whole into
                // memory.
                return ToHex(md5.ComputeHash(fs));
            }
        }

        public static string GetMd5Hash(string text) {
            using (MD5 md5 = MD5.Create()) {
                return ToHex(md5.ComputeHash(Encoding.UTF8.GetBytes(text)));
            }
        }

        /// <summary>
        /// "x2" gives two lowercase digits per byte, e.g. byte 10 becomes "0a", so a 16-byte MD5
        /// becomes 32 characters.
        /// </summary>
        private static string ToHex(byte[] hash) {
            StringBuilder sb = new StringBuilder();
            foreach (byte b in hash)
                sb.Append(b.ToString("x2"));
            return sb.ToString();
        }

        public static bool Is64Bit() {
            return Environment.Is64BitProcess;
        }

        public static void WriteLine(string text) {
            Console.WriteLine(text);
        }

        // Fetches url into filename, moving the bar from 0 to 100 and writing the speed into lbSpeed.
        public static bool DownloadFile(string url, string filename, ProgressBar progressbar, Label lbSpeed) {
            try {
                InvokeSetValue(progressbar, 0);
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (Stream input = response.GetResponseStream()) {
                    CreateFolderOf(filename);
                    // ContentLength is -1 when the server sends no length; the bar then stays at 0
                    // until the final 100.
                    long total = response.ContentLength;
                    long received = 0;
                    Stopwatch watch = Stopwatch.StartNew();
                    byte[] buffer = new byte[8192];
                    using (FileStream output = new FileStream(filename, FileMode.Create)) {
                        int n;
                        while ((n = input.Read(buffer, 0, buffer.Length)) > 0) {
                            output.Write(buffer, 0, n);
                            received += n;
                            if (total > 0)
                                InvokeSetValue(progressbar, (int)(received * 100 / total));
                            // The 0.001 s floor keeps the first chunk from dividing by zero.
                            double seconds = Math.Max(watch.Elapsed.TotalSeconds, 0.001);
                            // E.g. 51200 bytes after 2 s gives 50 KB / 2 s = "25.0 KB/s".
                            InvokeSetText(lbSpeed, (received / 1024.0 / seconds).ToString("0.0") + " KB/s");
                        }
                    }
                }
                // Set to 100 on success even when the length was unknown.
                InvokeSetValue(progressbar, 100);
                return true;
            }
            catch (Exception ex) {
                WriteLine(ex.Message);
                return false;
            }
        }

        // Stand-in: the owner keeps the user name and password of PublishTableURL hidden, so
        // DecryptDES decodes nothing and hands the text back as it is, and DESKEY holds no key.
        public static class DES {
            public const string DESKEY = "";

            public static string DecryptDES(string text, string key) {
                return text;
            }
        }
    }
}
