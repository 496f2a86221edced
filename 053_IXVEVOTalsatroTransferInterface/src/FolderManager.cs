using System;
using System.Collections.Generic;
using System.IO;
using IXVEVO.Talsatro.TransferInterface.DependencyManagement;
using IXVEVO.Talsatro.TransferInterface.DependencyManagement.Interfaces;

namespace IXVEVO.Talsatro.TransferInterface
{
    /// <summary>
    /// The backlog: files whose upload failed wait in the "Retry Later" folder under the cloud
    /// client base folder until they are sent or cleared.
    /// </summary>
    public class FolderManager
    {
        private readonly ILog _log;
        private readonly string _retryLaterFolder;

        public FolderManager(ITransferInterfaceProperties properties, Type owner)
        {
            _log = Logging.GetLogger(owner);
            _retryLaterFolder = Path.Combine(properties.CloudClientBaseFolder, "Retry Later");
        }

        public IEnumerable<string> BacklogFiles
        {
            get { return Directory.Exists(_retryLaterFolder) ? Directory.GetFiles(_retryLaterFolder) : new string[0]; }
        }

        /// <summary>
        /// Copies, or with move moves, the file into the backlog; false when that fails.
        /// </summary>
        public bool CopyToRetryLater(string path, out FileInfo copy, bool move)
        {
            copy = new FileInfo(Path.Combine(_retryLaterFolder, Path.GetFileName(path)));
            try
            {
                Directory.CreateDirectory(_retryLaterFolder);
                if (move)
                    File.Move(path, copy.FullName);
                else
                    File.Copy(path, copy.FullName, true);
                return true;
            }
            catch (Exception e)
            {
                _log.ErrorFormat("Couldn't add {0} to the backlog: {1}", path, e.Message);
                return false;
            }
        }
    }
}
