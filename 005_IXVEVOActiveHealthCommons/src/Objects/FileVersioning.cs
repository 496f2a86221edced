/*
 * Stages file changes and applies them as one batch. BeginTransaction opens a batch, and the queue
 * methods collect JSON objects, text, copy-on-write temp files and deletions. Commit writes them
 * in that order, updates each file's hash in HashStore and saves the store. Temp copies are
 * recorded in tempfiles.txt, so if the process ends before Commit, the singleton's constructor
 * deletes them on the next start. Every queue method needs an open batch and throws
 * ArgumentException otherwise, except on threads marked by IgnoreThisThread, where it skips
 * queuing.
 */
using IXVEVO.ActiveHealth.Commons.Properties;
using IXVEVO.ActiveHealth.Commons.Security;
using IXVEVO.ActiveHealth.Commons.Utils;
using ICSharpCode.SharpZipLib.Core;
using log4net;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Contracts;
using System.IO;
using System.Threading;

namespace IXVEVO.ActiveHealth.Commons.Objects
{
    public sealed class FileVersioning
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(FileVersioning));
        /// <summary>
        /// Also the lock for every access to the list file. It must stay declared above _instance,
        /// because static fields initialize in text order and the constructor locks on it.
        /// </summary>
        private static readonly FileInfo _temporaryList = new FileInfo(Path.Combine(ActiveHealthConstants.CommonDataFolderPath, "tempfiles.txt"));


        /// <summary>Singleton instance. The only valid way to use this class.</summary>
        private static readonly FileVersioning _instance = new FileVersioning();

        /// <summary>
        /// The four pending queues are null until BeginTransaction. IsActive tests only
        /// _temporaryFiles, which Commit sets back to null.
        /// </summary>
        private Dictionary<FileInfo, object> _objectsToSerialize;
        private Dictionary<FileInfo, string> _stringsToWrite;
        private Dictionary<string, string> _temporaryFiles;
        private List<FileInfo> _filesToDelete;

        /// <summary>
        /// Managed thread ids whose calls are skipped. The set is shared across all transactions
        /// and an id stays until AcceptThisThread.
        /// </summary>
        private HashSet<int> _ignoredThreads = new HashSet<int>();

        /// <summary>
        /// An explicit static constructor makes the type initialize on first use rather than at a
        /// time the runtime picks, so the instance constructor's cleanup runs when Instance is
        /// first touched.
        /// </summary>
        static FileVersioning()
        {
            
        }

        /// <summary>
        /// Deletes each temp path listed by earlier runs, logging and skipping any that fail, then
        /// replaces the list with an empty file. Blank lines in the list do no harm, because
        /// File.Exists returns false for them.
        /// </summary>
        private FileVersioning()
        {
            lock (_temporaryList)
            {
                if (FileVersioning._temporaryList.Exists)
                {
                    foreach (string temporaryFile in File.ReadAllLines(FileVersioning._temporaryList.FullName))
                    {
                        try
                        {
                            if (File.Exists(temporaryFile))
                            {
                                File.Delete(temporaryFile);
                            }
                        }
                        catch (Exception e)
                        {
                            FileVersioning.LOG.DebugFormat("Exception trying to delete temp file '{0}': {1}", temporaryFile, e);
                        }
                    }

                    _temporaryList.Delete();
                    _temporaryList.Create().Close();
                }
            }
        }

        /// <summary>
        /// Gets the singleton instance.
        /// </summary>
        public static FileVersioning Instance { get { return _instance; } }

        #region Agent State File Versioning
        /// <summary>
        /// Begins a transaction of serialization. Recommended to use this class with Begin/Commit pattern.
        /// </summary>
        public void BeginTransaction()
        {
            // The object and string queues match paths case-insensitively, so C:\Data\a.json and
            // c:\data\A.JSON are one entry, while _temporaryFiles uses the default case-sensitive
            // string comparer. Calling this again drops anything queued but not yet committed.
            _objectsToSerialize = new Dictionary<FileInfo, object>(new FileInfoPathComparer());
            _stringsToWrite = new Dictionary<FileInfo, string>(new FileInfoPathComparer());
            _temporaryFiles = new Dictionary<string, string>();
            _filesToDelete = new List<FileInfo>();
        }

        /// <summary>
        /// Adds an object for serialization. If the agent state file was already added, it will log the event.
        /// </summary>
        /// <param name="agentStateFile">The agent state file.</param>
        /// <param name="obj">The object to serialize.</param>
        public void AddJsonSerializable(FileInfo agentStateFile, object obj)
        {
            // An ignored thread returns before the initialization check, so it may call this even
            // with no open batch.
            if (IsCurrentThreadIgnored())
            {
                return;
            }

            CheckForInitialization();
            LOG.DebugFormat("Added serializable: {0}", agentStateFile.FullName);

            lock (_objectsToSerialize) {
                try
                {
                    // Dictionary.Add throws on a duplicate path; the first object is kept and the
                    // duplicate is only reported to the log and to the Windows event log.
                    _objectsToSerialize.Add(agentStateFile, obj);
                }
                catch (ArgumentException)
                {
                    LOG.Warn("The agent state file named " + agentStateFile.FullName + " already exist in the list to be serialized");
                    EventLogUtils.WriteEntryInEvents("The agent state file named " + agentStateFile.FullName + " already exist in the list to be serialized",
                        EventLogEntryType.Warning, WindowsEventCodes.FileVersioningDuplicatedKey);
                }
            }
        }

        /// <summary>
        /// Adds a string that will be written to the file on commit.
        /// </summary>
        /// <param name="file"></param>
        /// <param name="newValue"></param>
        public void SetString(FileInfo file, string newValue)
        {
            if (IsCurrentThreadIgnored())
            {
                return;
            }

            CheckForInitialization();
            LOG.DebugFormat("Added string: {0}", file.FullName);

            lock (_stringsToWrite)
            {
                // The last value set for a path wins.
                _stringsToWrite[file] = newValue;
            }
        }

        /// <summary>
        /// Adds a string that will be appended to the (existing) file on commit.
        /// </summary>
        /// <param name="file"></param>
        /// <param name="newValue"></param>
        public void AppendString(FileInfo file, string newValue)
        {
            if (IsCurrentThreadIgnored())
            {
                return;
            }

            CheckForInitialization();
            LOG.DebugFormat("Added string: {0}", file.FullName);

            lock (_stringsToWrite)
            {
                string curValue;
                // Text is joined with a newline onto what this batch has already queued for the
                // file. Commit then writes the whole buffer with File.WriteAllText, which replaces
                // the file's content. For example, SetString(f, "a") then AppendString(f, "b")
                // commits "a", a newline, then "b".
                if (_stringsToWrite.TryGetValue(file, out curValue))
                {
                    _stringsToWrite[file] = curValue + Environment.NewLine + newValue;
                } 
                else
                {
                    _stringsToWrite.Add(file, newValue);
                }
            }
        }

        /// <summary>
        /// Adds a file for creating a backup copy. The copy is stored next to the original file.
        /// When the agent exits uncommited, the copy is deleted on the next start.
        /// </summary>
        /// <param name="originalFile">The original file.</param>
        /// <returns>Always returns the temporary file in order to start write on it.</returns>
        public FileInfo AddFile(FileInfo originalFile)
        {
            // The temp path is the original path plus ".temp", so state.json becomes
            // state.json.temp. Ignored threads get this path back, but nothing is copied or
            // recorded, so what they write there is never moved over the original.
            FileInfo tempFile = new FileInfo(originalFile.FullName + ".temp");
            if (IsCurrentThreadIgnored())
            {
                return tempFile; //Return the new file for ignoring as well
            }

            CheckForInitialization();
            LOG.DebugFormat("Added file: {0}", originalFile.FullName);

            lock (_temporaryFiles)
            {
                // A leftover temp copy is removed, so the copy below starts from the current
                // original.
                if (tempFile.Exists)
                {
                    tempFile.Delete();
                }

                // When the original is missing, no temp file is created. The caller must create
                // it, because Commit moves it into place and fails if it does not exist by then.
                if (originalFile.Exists)
                {
                    var buffer = new byte[4096];
                    using (FileStream originalStream = originalFile.OpenRead())
                    {
                        using (FileStream tempStream = tempFile.Create())
                        {

                            ICSharpCode.SharpZipLib.Core.StreamUtils.Copy(originalStream, tempStream, buffer);
                            originalStream.Close();
                            tempStream.Close();
                        }
                    }
                }
                // Adding the same original twice keeps one mapping but appends the temp path to
                // the list again.
                _temporaryFiles[originalFile.FullName] = tempFile.FullName;
                lock (_temporaryList)
                {
                    // The path is recorded on disk before the caller writes, so if the process
                    // ends before Commit, the next start's constructor still finds and deletes it.
                    File.AppendAllText(_temporaryList.FullName, Environment.NewLine + tempFile.FullName);
                }
                
            }

            // Refresh clears FileInfo's cached state, so Exists and Length reflect the copy just
            // made.
            tempFile.Refresh();
            return tempFile;
        }

        private void CheckForInitialization()
        {
            if (!IsActive)
            {
                throw new ArgumentException("BeginTransaction() wasn't called");
            }
        }

        /// <summary>
        /// Commits the changes to the files.
        /// </summary>
        public void Commit()
        {
            LOG.Info("Commiting files");
            try
            {
                // With no open batch the queues are null and lock throws ArgumentNullException,
                // which is logged and rethrown like any other failure.
                lock (_objectsToSerialize)
                {
                    foreach (var pair in _objectsToSerialize)
                    {
                        LOG.DebugFormat("Serializing to: {0}", pair.Key.FullName);
                        DataClassUtils.SerializeToJson(pair.Value, pair.Key);
                        HashStore.Instance.UpdateHash(pair.Key.FullName);
                    }
                }

                lock (_stringsToWrite)
                {
                    foreach (var pair in _stringsToWrite)
                    {
                        LOG.DebugFormat("Writing to: {0}", pair.Key.FullName);
                        File.WriteAllText(pair.Key.FullName, pair.Value);
                        HashStore.Instance.UpdateHash(pair.Key.FullName);
                    }
                }

                lock (_temporaryFiles)
                {
                    foreach (var pair in _temporaryFiles)
                    {
                        LOG.DebugFormat("Renaming temp file: {0}", pair.Value);
                        // The original is deleted first because File.Move fails when the
                        // destination already exists.
                        File.Delete(pair.Key);
                        File.Move(pair.Value, pair.Key);
                        HashStore.Instance.UpdateHash(pair.Key);
                    }
                }

                // Deletions run after the temp files are moved, so a file that is both replaced
                // and scheduled for deletion ends up deleted.
                lock (_filesToDelete)
                {
                    foreach (var file in _filesToDelete)
                    {
                        LOG.DebugFormat("Deleting file: {0}", file.FullName);
                        file.Delete();
                    }
                }

                // Hashes are saved once, after every write has updated its entry.
                HashStore.Instance.Save();
            }
            catch (Exception e)
            {
                var message = "Exception while commiting files: " + e.Message;
                LOG.Error(message, e);
                EventLogUtils.WriteEntryInEvents(message, EventLogEntryType.Error, WindowsEventCodes.FileVersioningCommit);
                // After a failure the queues and IsActive stay set and tempfiles.txt is kept.
                // Files written before the failing step keep their new content, and the listed
                // temp copies are deleted on the next start.
                throw;
            }

            // Clearing these ends the batch: IsActive turns false, and queue methods throw until
            // the next BeginTransaction.
            _temporaryFiles = null;
            _stringsToWrite = null;
            _objectsToSerialize = null;
            lock (_temporaryList)
            {
                // The list can go, because every registered temp file has been moved over its
                // original. The next AddFile recreates it through AppendAllText.
                _temporaryList.Delete();
            }
            LOG.Info("Files committed with success");
        }

        /// <summary>
        /// Returns true if the file can be used and changed.
        /// </summary>
        public bool IsActive { get { return _temporaryFiles != null; } }

        /// <summary>
        /// Keyed by managed thread id; the set is locked on each access.
        /// </summary>
        public void IgnoreThisThread()
        {
            // The mark lasts until AcceptThisThread runs on the same thread, so a pooled thread
            // that keeps it also stays ignored for later work.
            lock (_ignoredThreads)
            {
                _ignoredThreads.Add(Thread.CurrentThread.ManagedThreadId);
            }
        }

        public void AcceptThisThread()
        {
            lock (_ignoredThreads)
            {
                _ignoredThreads.Remove(Thread.CurrentThread.ManagedThreadId);
            }
        }

        private bool IsCurrentThreadIgnored()
        {
            lock (_ignoredThreads)
            {
                return _ignoredThreads.Contains(Thread.CurrentThread.ManagedThreadId);
            }
        }
        #endregion Agent State File Versioning


        /// <summary>
        /// Files are deleted at Commit after all writes. A duplicate entry does no harm, because
        /// deleting a missing file does not throw.
        /// </summary>
        public void ScheduleForDeletion(FileInfo file)
        {
            if (IsCurrentThreadIgnored())
            {
                return;
            }

            CheckForInitialization();
            lock (_filesToDelete)
            {
                _filesToDelete.Add(file);
            }
        }

        /// <summary>
        /// Compares and hashes full paths with the same ordinal case-insensitive rule, which keeps
        /// equal keys on equal hashes, so two FileInfo objects for one path share a queue entry.
        /// </summary>
        private sealed class FileInfoPathComparer : IEqualityComparer<FileInfo>
        {
            public bool Equals(FileInfo x, FileInfo y)
            {
                return StringComparer.OrdinalIgnoreCase.Equals(x.FullName, y.FullName);
            }

            public int GetHashCode(FileInfo obj)
            {
                return StringComparer.OrdinalIgnoreCase.GetHashCode(obj.FullName);
            }
        }
    }
}
