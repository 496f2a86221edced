using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;

namespace IXVEVO.Talsatro.TransferInterface
{
    /// <summary>
    /// Base of the cloud storage clients: each client lists, checks, renames, deletes and uploads
    /// files in containers of its store.
    /// </summary>
    public abstract class StorageClient
    {
        protected readonly ITransferInterfaceProperties _properties;

        protected StorageClient(ITransferInterfaceProperties properties)
        {
            _properties = properties;
        }

        /// <summary>
        /// Local list of the files being sent, one "container/path" line each, so that what a
        /// stopped run left half sent can be deleted from the store.
        /// </summary>
        private string CurrentUploadsFile
        {
            get { return Path.Combine(_properties.CloudClientBaseFolder, GetType().Name + ".uploads"); }
        }

        public abstract List<string> ListContainers();
        public abstract bool FileExists(string container, string fileName);
        public abstract List<string> ListFiles(string container);
        public abstract bool HasConnectivity();
        public abstract bool DeleteFile(string container, string fileName, bool wasOngoing = false);
        public abstract bool RenameFile(string sourcePath, string destPath);
        protected abstract bool InternalUploadFile(string container, string destinationFileName, FileInfo fileToUpload);

        /// <summary>
        /// Deletes from the store what an earlier run left half sent.
        /// </summary>
        protected void DoCleanup()
        {
            if (!File.Exists(CurrentUploadsFile)) return;
            foreach (string line in File.ReadAllLines(CurrentUploadsFile))
            {
                int split = line.IndexOf('/');
                if (split > 0) DeleteFile(line.Substring(0, split), line.Substring(split + 1), true);
            }
            File.Delete(CurrentUploadsFile);
        }

        protected void AddToCurrentUploads(string container, string path)
        {
            lock (this)
            {
                Directory.CreateDirectory(_properties.CloudClientBaseFolder);
                File.AppendAllLines(CurrentUploadsFile, new[] { container + "/" + path });
            }
        }

        protected void RemoveFromCurrentUploads(string container, string path)
        {
            lock (this)
            {
                if (!File.Exists(CurrentUploadsFile)) return;
                File.WriteAllLines(CurrentUploadsFile, File.ReadAllLines(CurrentUploadsFile).Where(line => line != container + "/" + path).ToArray());
            }
        }

        /// <summary>
        /// The server's response, also when its status is an error.
        /// </summary>
        protected static HttpWebResponse GetResponseFromRequest(HttpWebRequest request)
        {
            try
            {
                return (HttpWebResponse)request.GetResponse();
            }
            catch (WebException e) when (e.Response != null)
            {
                return (HttpWebResponse)e.Response;
            }
        }

        protected static string ReadContentFromResponse(HttpWebResponse response)
        {
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                return reader.ReadToEnd();
        }
    }
}
