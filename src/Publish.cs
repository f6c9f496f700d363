/*
 * Keeps files in step through a binary table of file names and hashes. PublishTableLocal hashes
 * the valid files under a folder and saves them, with a combined code, as that table.
 * PublishTableURL fetches such a table from a URL, reads it back, and checks or refreshes a
 * per-version folder under the app data path. On that side, Download(progressbar, lbSpeed) must
 * run before LoadPublishTable, and LoadPublishTable before Compare or the version Download. A
 * table that fails to load leaves no pairs and a null code, so the version Download then does
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.IO;
using System.Windows.Forms;

namespace MS {
    public class PublishTableURL {
        private string url;
        private string path;
        private string tmpfilename;
        private List<Pair> pairs = new List<Pair>();
        private string code;

        /// <summary>
        /// Both values are DES-decrypted in the constructor and handed to Httpx, which the version
        /// Download uses when a plain download gives a file with the wrong hash.
        /// </summary>
        private string username = "N1hXfNQ1qnmxswdKhEKVLw==";
        private string password = "NSs67iom86AjQeD9FdrjaN6mJPglhngT";
        private Httpx httpx;

        public PublishTableURL(string url, string path) {
            this.url = url;
            this.path = path;

            username = Utilities.DES.DecryptDES(username, Utilities.DES.DESKEY);
            password = Utilities.DES.DecryptDES(password, Utilities.DES.DESKEY);

            httpx = new Httpx(username, password);
        }

        /// <summary>
        /// Deletes any earlier publish.key first, so a failed download cannot leave an old table
        /// for LoadPublishTable to read.
        /// </summary>
        public bool Download(ProgressBar progressbar, Label lbSpeed) {
            tmpfilename = Utilities.GetAppDataPath() + @"\publish.key";
            if (File.Exists(tmpfilename)) {
                File.Delete(tmpfilename);
            }
            return Utilities.DownloadFile(url, tmpfilename, progressbar, lbSpeed);
        }

        /// <summary>
        /// Reads the layout that SavePublishTable writes: the table code, an Int32 count, then
        /// count pairs of length-prefixed name and hash strings. If Download has not set
        /// tmpfilename or the file is absent, it returns with no pairs and code unchanged.
        /// </summary>
        public void LoadPublishTable() {
            pairs.Clear();

            if (!File.Exists(tmpfilename))
                return;

            FileStream fs = null;
            BinaryReader br = null;

            try {
                fs = new FileStream(tmpfilename, FileMode.Open);
                br = new BinaryReader(fs);

                code = br.ReadString();
                int count = br.ReadInt32();
                for (int i = 0; i < count; i++) {
                    Pair p = new Pair();
                    p.filename = br.ReadString();
                    p.filecode = br.ReadString();
                    pairs.Add(p);
                }

                br.Close();
                fs.Close();
            }
            catch {
                if (br != null)
                    br.Close();

                if (fs != null)
                    fs.Close();

                // A table that cannot be read whole is not used: no pairs and no code.
                pairs.Clear();
                code = null;
            }
        }

        private static bool IsInsideFolder(string basePath, string filename) {
            try {
                // The trailing separator stops a sibling folder from passing as inside, so a base
                // of ...\v1 does not accept a path that resolves to ...\v10\a.dll.
                string root = Path.GetFullPath(basePath).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
                // GetFullPath resolves any ".." segments, so an entry such as \..\x.dll lands
                // outside the base and gives false. A name with invalid path characters throws and
                // also gives false.
                string full = Path.GetFullPath(basePath + @"\" + filename);
                return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch {
                return false;
            }
        }

        public string URL {
            get { return url; }
        }

        public string URLPath {
            get {
                int index = url.LastIndexOf('/');
                string s = url.Substring(0, index);
                return s;
            }
        }

        public string Code {
            get { return code; }
        }

        public List<Pair> CodePairs {
            get { return pairs; }
        }

        /// <summary>
        /// Returns false at the first listed file that is missing or has a different hash. Entries
        /// rejected by IsValidFile or lying outside the version folder are skipped, so an empty
        /// table gives true.
        /// </summary>
        public bool Compare(string version) {
            foreach (Pair p in CodePairs) {
                if (!PublishTableLocal.IsValidFile(p.filename))
                    continue;

                if (!IsInsideFolder(Utilities.GetAppDataPath() + @"\" + version, p.filename))
                    continue;

                string filename = Utilities.GetAppDataPath() + @"\" + version + @"\" + p.filename;
                if (!File.Exists(filename)) {
                    return false;
                }

                string code = Utilities.GetFileHash(filename);
                if (p.filecode != code) {
                    return false;
                }
            }

            return true;
        }

        public void Download(string version, ProgressBar progressbar, Label lbSpeed, Label lbFile) {
            // A null code means LoadPublishTable did not read a whole table.
            if (code == null)
                return;

            string verinfo = Utilities.Is64Bit() ? " x64" : " x86";
            string path = Utilities.GetAppDataPath();

            if (!Directory.Exists(path)) {
                Directory.CreateDirectory(path);
            }

            foreach (Pair p in CodePairs) {
                if (!PublishTableLocal.IsValidFile(p.filename))
                    continue;

                if (!IsInsideFolder(path + @"\" + version, p.filename))
                    continue;

                bool bdownload = false;
                // p.filename starts with a separator, as CreateTable builds it.
                string filename = path + @"\" + version + @"\" + p.filename;
                if (!File.Exists(filename)) {
                    bdownload = true;
                }
                else {
                    string code = Utilities.GetFileHash(filename);
                    if (p.filecode != code) {
                        bdownload = true;
                    }
                }

                if (bdownload) {
                    try {
                        string serverfilename = this.path + p.filename;

                        // Substring(1) drops that leading separator before the name is joined to
                        // the URL folder.
                        string srcfilename = URLPath + "/" + p.filename.Substring(1);
                        Utilities.InvokeSetText(lbFile, p.filename + verinfo);
                        // Lets the label repaint before the blocking download starts.
                        Application.DoEvents();
                        Utilities.DownloadFile(srcfilename, filename, progressbar, lbSpeed);

                        // The hash is checked again after the plain download. Only on a mismatch
                        // is the file fetched a second time through Httpx, from this.path plus the
                        // name.
                        string code = Utilities.GetFileHash(filename);
                        if (p.filecode != code) {
                            string s = "";
                            httpx.DownloadThread(filename, serverfilename, ref s);
                        }
                    }
                    catch (Exception ex) {
                        // Errors are logged and the loop goes on with the next file.
                        Utilities.WriteLine(ex.ToString());
                    }
                }
            }
        }
    }

    public class PublishTableLocal {
        private string pathname;
        private string filename;
        private List<Pair> pairs = new List<Pair>();
        private string code;

        public PublishTableLocal(string filename) {
            this.filename = filename;
            pathname = Path.GetDirectoryName(filename);
        }

        /// <summary>
        /// Matching is by substring on the lowercased name, so any path containing publish,
        /// manifest, installstate or autoupdate.exe is left out of both the table and the updates.
        /// </summary>
        public static bool IsValidFile(string filename) {
            string s = filename.ToLower();
            if (s.Contains("publish") || s.Contains("autoupdate.exe") || s.Contains("manifest") || s.Contains("installstate"))
            {
                return false;
            }
            return true;
        }

        public void CreateTable(string srcpath) {
            try {
                pathname = srcpath;
                pairs.Clear();

                string[] files = Directory.GetFiles(srcpath, "*.*", SearchOption.AllDirectories);
                int len = files.Length;
                // Cutting each path at srcpath.Length gives names relative to srcpath. They start
                // with a separator when srcpath has no trailing one.
                int l = srcpath.Length;

                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < len; i++) {
                    string s = files[i];
                    string filename = s.Substring(l);

                    if (!IsValidFile(filename))
                        continue;

                    string code = Utilities.GetFileHash(s);
                    sb.Append(code);

                    Pair p = new Pair();
                    p.filename = filename;
                    p.filecode = code;
                    pairs.Add(p);
                }

                // The table code is an MD5 of the per-file hashes joined in the order GetFiles
                // returned the files, so a change to any file's hash changes it.
                this.code = Utilities.GetMd5Hash(sb.ToString());
            }
            catch (Exception ex) {
                Utilities.WriteLine(ex.ToString());
                // No code, so SavePublishTable writes no table with files left out.
                this.code = null;
            }
        }

        public void SavePublishTable() {
            FileStream fs = null;
            try {
                fs = new FileStream(filename, FileMode.Create);
                BinaryWriter wr = new BinaryWriter(fs);

                // A null code makes this first Write throw. The catch then logs it, and no count
                // or entries are written.
                wr.Write(code);

                int count = pairs.Count;
                wr.Write(count);
                foreach (Pair p in pairs) {
                    wr.Write(p.filename);
                    wr.Write(p.filecode);
                }
                wr.Flush();
                wr.Close();
                fs.Close();
            }
            catch (Exception ex) {
                Utilities.WriteLine(ex.ToString());
                if (fs != null)
                    fs.Close();
            }
        }
    }

}
