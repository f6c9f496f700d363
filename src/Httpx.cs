using System;
using System.IO;
using Publish.Basics.WebHttpX;

namespace MS {
    // Fetches a file of the server's folder through the FileServiceX web service.
    public class Httpx {
        private string username;
        private string password;

        public Httpx(string username, string password) {
            this.username = username;
            this.password = password;
        }

        // Writes the server's file into localFile; on failure message says why.
        public bool DownloadThread(string localFile, string serverFile, ref string message) {
            try {
                FileServiceX service = new FileServiceX();
                byte[] data = service.DownloadFile(username, password, serverFile);
                Utilities.CreateFolderOf(localFile);
                File.WriteAllBytes(localFile, data);
                return true;
            }
            catch (Exception ex) {
                message = ex.Message;
                Utilities.WriteLine(message);
                return false;
            }
        }
    }
}
