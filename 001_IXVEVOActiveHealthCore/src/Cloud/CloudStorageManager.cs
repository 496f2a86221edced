/*
 * Wraps one storage client for uploading generated files and managing a local backlog of failed
 * ones. Connect must run first. It requires an authenticated session and picks a custom client, a
 * Kinesis client or the default Apollo client. UploadFile then sends a file and, on success,
 * flushes backlog files whose recorded hashes still match. AddToBacklog and failed uploads record
 * hashes in HashStore, and the flush validator checks those hashes.
 */
using System;
using System.Diagnostics;
using System.IO;
using IXVEVO.ActiveHealth.API.Configuration;
using IXVEVO.ActiveHealth.Commons.Objects;
using IXVEVO.ActiveHealth.Commons.Security;
using IXVEVO.ActiveHealth.Commons.Utils;
using IXVEVO.Talsatro.TransferInterface;
using IXVEVO.Talsatro.TransferInterface.AuthorizationControl;
using IXVEVO.Talsatro.TransferInterface.CpsConfig;
using log4net;

namespace IXVEVO.ActiveHealth.Core.Cloud
{
	internal class CloudStorageManager
	{
		private static readonly ILog LOG = LogManager.GetLogger(typeof(CloudStorageManager));
		private const string DEFAULT_CONTAINER = "active-health";
		private StorageClient _cloudStorage;
		private readonly FolderManager _manager = new FolderManager(new Commons.Properties.BaseCloudProperties(), typeof(CloudStorageManager));
		/// <summary>
		/// Set only when Connect completes without an exception. UploadFile refuses to send
		/// anything until it is true.
		/// </summary>
		private bool _connected;
		private string _container;

		public void Connect()
		{
			if (!AuthorizationController.IsAuthenticated)
			{
				throw new Exception("Unauthorized");
			}

			try
			{
				CloudProperties props = new CloudProperties();
				// A client supplied by the transfer configuration takes precedence. The CPS
				// destination and compression settings apply only to clients built below.
				_cloudStorage = ActiveHealthTransferConfiguration.BuildCustomStorageClient();
				if (_cloudStorage == null)
				{
					var cpsFile = new CpsConfigFile(props, true);
					bool? compressed = cpsFile.ReadBoolProperty("CompressedPayload");
					string destinationType = cpsFile.ReadStringProperty("CloudDestination");

					// The destination comparison is case-insensitive, through ToUpper. Any other
					// or missing value falls back to Apollo with the default container.
					if (!string.IsNullOrEmpty(destinationType) && destinationType.ToUpper() == "KINESIS")
					{
						_cloudStorage = new ConnectionBuilder().SetAmazonProperties(props).Build(ConnectionPolicy.AMAZON);
						_container = cpsFile.ReadStringProperty("CloudDestinationTarget");
						if (string.IsNullOrEmpty(_container))
						{
							// This exception is caught below and only logged, so _connected stays
							// false even though a client was already built.
							throw new ArgumentException("CloudDestinationBucket wasn't set");
						}
						LOG.Info("Target set to Kinesis DataStream");
					}
					else
					{
						_cloudStorage = new ConnectionBuilder().SetApolloProperties(props).Build(ConnectionPolicy.APOLLO);
						_container = DEFAULT_CONTAINER;
					}
					// A missing CompressedPayload setting means no compression.
					_cloudStorage.CompressPayload = compressed != null && compressed.Value;
				}

				_connected = true;
			}
			catch (AuthorizationControlException)
			{
				// Authorization failures reach the caller. Every other error is logged and
				// swallowed, so failure shows up later as UploadFile returning false.
				throw;
			}
			catch (Exception e)
			{
				LOG.Error("Couldn't connect to the cloud", e);
			}
		}

		public bool UploadFile(FileInfo fileToUpload)
		{
			if (!_connected)
			{
				LOG.Warn("Not connected yet, call Connect() before");
				return false;
			}
			if (_cloudStorage != null)
			{
				FileInfo fileCopy;

				// fileCopy receives the copy that the client keeps when the upload fails. Its hash
				// is stored below so a later flush can validate it.
				bool uploaded = _cloudStorage.UploadFile(_container, fileToUpload, out fileCopy, 5, false);

				if (uploaded)
				{
					LOG.Info("File uploaded");
					// Each backlog file is resent only if its current hash matches the stored one.
					// Tampered files are reported to the event log and skipped. The result of the
					// flush does not change the true return.
					_cloudStorage.FlushFailedFiles(_container, file =>
					{
						if(HashStore.Instance.Validate(file) != HashStore.HashMatchingResult.MATCHES)
						{
							string message = string.Format("-- SECURITY WARNING -- Backlog file {0} has been tampered with, won't be uploaded", file);
							LOG.Error(message);
							EventLogUtils.WriteEntryInEvents(message, EventLogEntryType.Warning, WindowsEventCodes.BACKLOG_UPLOAD_FAILED);
							return false;
						}
						return true;
					});
					LOG.Info("Backlog uploaded");
					return true;
				}
				else
				{
					HashStore.Instance.UpdateHash(fileCopy.FullName);
				}
			}
			return false;
		}

		public void ClearBacklog()
		{
			LOG.Info("Clearing backlog...");
			// Deletes every file the folder manager lists as backlog. No HashStore entries are
			// touched.
			foreach (var file in _manager.BacklogFiles)
			{
				LOG.DebugFormat("Deleting file {0} from the backlog", file);
				System.IO.File.Delete(file);
			}
		}

		public void AddToBacklog(FileInfo fileToAdd)
		{
			FileInfo fileCopy;
			// The hash is stored only for a successful copy, so that the flush validator accepts
			// it later. On failure, an event log warning is written instead of throwing.
			if (_manager.CopyToRetryLater(fileToAdd.FullName, out fileCopy, false))
			{
				HashStore.Instance.UpdateHash(fileCopy.FullName);
				LOG.InfoFormat("File '{0}' added to backlog", fileToAdd.Name);
			}
			else
			{
				string message = string.Format("Unable to add file '{0}' to backlog", fileToAdd.Name);
				LOG.Warn(message);
				EventLogUtils.WriteEntryInEvents(message, EventLogEntryType.Warning, WindowsEventCodes.BACKLOG_ADD_ERROR);
			}
		}
	}
}
