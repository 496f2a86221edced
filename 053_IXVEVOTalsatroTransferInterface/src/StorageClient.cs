using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using IXVEVO.Talsatro.TransferInterface.DependencyManagement;
using IXVEVO.Talsatro.TransferInterface.DependencyManagement.Interfaces;

namespace IXVEVO.Talsatro.TransferInterface
{
    /// <summary>
    /// Base of the cloud storage clients: each client lists, checks, renames, deletes and uploads
    /// files in containers of its store.
    /// </summary>
    public abstract class StorageClient
    {
        private static readonly ILog LOG = Logging.GetLogger(typeof(StorageClient));
        protected readonly ITransferInterfaceProperties _properties;
        private readonly FolderManager _backlog;

        /// <summary>
        /// Files are sent gzip-compressed, named with ".gz" added.
        /// </summary>
        public bool CompressPayload { get; set; }

        protected StorageClient(ITransferInterfaceProperties properties)
        {
            _properties = properties;
            _backlog = new FolderManager(properties, GetType());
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
        /// Sends the file under its own name, trying up to tries times. When every try fails, the
        /// file goes to the backlog (moved with move, else copied) and copy names it there.
        /// </summary>
        public bool UploadFile(string container, FileInfo file, out FileInfo copy, int tries, bool move)
        {
            copy = null;
            if (Send(container, file, tries))
                return true;
            _backlog.CopyToRetryLater(file.FullName, out copy, move);
            return false;
        }

        /// <summary>
        /// Sends each backlog file that accept lets through, and deletes it once sent.
        /// </summary>
        public void FlushFailedFiles(string container, Func<string, bool> accept)
        {
            foreach (string path in _backlog.BacklogFiles)
                if (accept(path) && Send(container, new FileInfo(path), 1))
                    File.Delete(path);
        }

        /// <summary>
        /// Compresses the file once, when asked to, then tries up to tries times to send it.
        /// </summary>
        private bool Send(string container, FileInfo file, int tries)
        {
            FileInfo payload = file;
            try
            {
                if (CompressPayload)
                {
                    payload = new FileInfo(Path.Combine(Path.GetTempPath(), file.Name + ".gz"));
                    using (FileStream input = file.OpenRead())
                    using (var output = new GZipStream(payload.Create(), CompressionMode.Compress))
                        input.CopyTo(output);
                }
                for (int i = 0; i < tries; i++)
                {
                    try
                    {
                        if (InternalUploadFile(container, payload.Name, payload))
                            return true;
                    }
                    catch (Exception e)
                    {
                        LOG.ErrorFormat("Upload of {0} failed: {1}", file.Name, e.Message);
                    }
                }
                return false;
            }
            catch (Exception e)
            {
                LOG.ErrorFormat("Upload of {0} failed: {1}", file.Name, e.Message);
                return false;
            }
            finally
            {
                if (payload != file) payload.Delete();
            }
        }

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
