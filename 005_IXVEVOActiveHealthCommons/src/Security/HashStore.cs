/*
 * Keeps a lazily created singleton map from file path to the Base64 SHA-512 of that file's bytes,
 * stored DPAPI-encrypted in ssfh.bin in the common data folder. The constructor loads the map only
 * when the process entry assembly passes the signature check, and Save, UpdateHash, RefreshHashes
 * and PrintContents repeat that check. Validate compares a file's current hash with the stored
 * one. Changes stay in memory until Save is called, so the required order is UpdateHash (or
 * RefreshHashes) and then Save. If loading fails, a flag makes every Validate return DOESNT_MATCH.
 */
using log4net;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

using IXVEVO.Talsatro.TransferInterface.Utils;
using IXVEVO.ActiveHealth.Commons.Utils;
using IXVEVO.ActiveHealth.Commons.Objects;
using IXVEVO.ActiveHealth.Commons.Properties;

namespace IXVEVO.ActiveHealth.Commons.Security
{
    public sealed class HashStore
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(HashStore));
        /// <summary>
        /// Lazy&lt;T&gt; defaults to thread-safe initialization, so the constructor, including its
        /// signature check and file load, runs once, on the first access to Instance.
        /// </summary>
        private static readonly Lazy<HashStore> _lazy = new Lazy<HashStore>(() => new HashStore());
        public static HashStore Instance { get { return _lazy.Value; } }

        /// <summary>
        /// The stored text has the form "path;hash|path;hash". Base64 hashes never contain either
        /// separator.
        /// </summary>
        private const char LINE_SPLITTER = '|';
        private const char ITEM_SPLITTER = ';';

        private Dictionary<String, String> _fileHashes;
        /// <summary>
        /// This field initializer runs before the constructor body, so the file path is fixed when
        /// the instance is created.
        /// </summary>
        private string _hashFilePath = Path.Combine(ActiveHealthConstants.CommonDataFolderPath, "ssfh.bin");
        /// <summary>
        /// Only the catch in LoadHashesFromFile sets this flag. Nothing in this class clears it,
        /// not even a later successful load.
        /// </summary>
        private bool _evilIsAfoot;

        private HashStore()
        {
            if (!ValidateCallingAssembly()) return;

            LoadHashesFromFile();
        }

        internal void LoadHashesFromFile()
        {
            LOG.DebugFormat("Loading super secret file hashes...");

            if (File.Exists(_hashFilePath))
            {
                try
                {
                    // DecryptBytes returns null instead of throwing. Turning that null into an
                    // exception sends a failed decryption down the same path as a corrupt file.
                    byte[] buffer = CryptoUtils.DecryptBytes(File.ReadAllBytes(_hashFilePath));
                    if (buffer == null)
                    {
                        throw new Exception("Unable to decrypt bytes");
                    }

                    string contents = Encoding.Unicode.GetString(buffer);

                    // A fresh dictionary replaces any previous contents. If a path appears twice,
                    // the later line wins.
                    _fileHashes = new Dictionary<string, string>();
                    foreach (string line in contents.Split(LINE_SPLITTER))
                    {
                        var split = line.Split(ITEM_SPLITTER);
                        // Lines that do not split into exactly two parts are skipped without any
                        // message, and this includes an empty file.
                        if (split.Length == 2)
                        {
                            _fileHashes[split[0]] = split[1];
                        }
                    }

                    LOG.DebugFormat("Super secret file hashes loaded successfully");
                }
                catch (Exception e)
                {
                    _evilIsAfoot = true;

                    string details = "-- SECURITY WARNING -- Unable to deserialize super secret file hashes. Will assume evil is afoot - all Validate() calls will return DOESNT_MATCH";
                    LOG.Error(details, e);
                    EventLogUtils.WriteEntryInEvents(details + "\n" + e.StackTrace, EventLogEntryType.Error, WindowsEventCodes.HashStoreDeserialization);

                    _fileHashes = new Dictionary<string, string>();
                }
            }
            else
            {
                LOG.DebugFormat("No super secret file hashes to load");
                _fileHashes = new Dictionary<string, string>();
            }
        }

        private bool ValidateCallingAssembly()
        {
            FileInfo callingAssemblyFile = new FileInfo(Assembly.GetEntryAssembly().Location);
            // GetEntryAssembly is the executable that started the process, not the direct caller.
            // Any code running in a process whose entry assembly passes the check is therefore let
            // through.
            bool validSignature = SecurityUtils.VerifyFileSignature(callingAssemblyFile, "CN=Velvito-Calmelix Company, O=Velvito-Calmelix Company, L=Sample City, S=Sample State, C=US, PostalCode=00000, STREET=1 Sample Street, SERIALNUMBER=0000000, OID.1.3.6.1.4.1.311.60.2.1.2=Sample State, OID.1.3.6.1.4.1.311.60.2.1.3=US, OID.2.5.4.15=Private Organization");
            if (!validSignature)
            {
                LOG.WarnFormat("Calling process {0} isn't signed by IXVEVO, skipping", callingAssemblyFile.FullName);
            }
            return validSignature;
        }

        internal void Save()
        {
            if (!ValidateCallingAssembly()) return;

            LOG.DebugFormat("Saving super secret file hashes...");
            try
            {
                // The dictionary object itself is the lock shared by Save, Validate, UpdateHash,
                // RefreshHashes and PrintContents.
                lock (_fileHashes)
                {
                    var itemsToRemove = new List<string>();
                    // Paths are collected first and removed afterwards, because removing from a
                    // Dictionary while enumerating it throws InvalidOperationException.
                    foreach (var key in _fileHashes.Keys)
                    {
                        if (!File.Exists(key))
                        {
                            itemsToRemove.Add(key);
                        }
                    }

                    itemsToRemove.ForEach(file =>
                    {
                        LOG.DebugFormat("Removing file {0} from the Hash Store because it doesn't exist anymore", file);
                        _fileHashes.Remove(file);
                    });

                    string contents = "";
                    foreach (var item in _fileHashes)
                    {
                        // A separator goes only between entries. For example, two entries give
                        // "a;h1|b;h2", and an empty map gives "".
                        contents += (contents == "" ? "" : Convert.ToString(LINE_SPLITTER))
                            + item.Key + ITEM_SPLITTER + item.Value;
                    }

                    byte[] data = CryptoUtils.EncryptBytes(Encoding.Unicode.GetBytes(contents));

                    // WriteAllBytes replaces the whole file, so the saved file holds exactly the
                    // entries that passed the existence pruning above.
                    File.WriteAllBytes(_hashFilePath, data);

                    LOG.DebugFormat("Saved successfully");
                }
            }
            catch (Exception e)
            {
                LOG.Error("-- SECURITY WARNING -- Unable to serialize super secret file hashes", e);
                EventLogUtils.WriteEntryInEvents("-- SECURITY WARNING -- Unable to serialize super secret file hashes\n" + e.Message + "\n" + e.StackTrace, EventLogEntryType.Error, WindowsEventCodes.HashStoreSerialization);
            }
        }

        private byte[] GetBytesForFile(string filePath)
        {
            if (!File.Exists(filePath))
            {
                // A file that has vanished hashes as zero bytes. That differs from the stored hash
                // of any non-empty file, so Validate reports DOESNT_MATCH rather than MISSING.
                return new byte[0];
            }

            return File.ReadAllBytes(filePath);
        }

        public enum HashMatchingResult
        {
            MATCHES = 0,
            DOESNT_MATCH = 1,
            MISSING = 2
        }

        /// <summary>
        /// MISSING means there is no stored entry for the path or an exception occurred. The lookup
        /// uses the dictionary's default ordinal, case-sensitive comparer, so the path must match
        /// the stored key exactly.
        /// </summary>
        public HashMatchingResult Validate(string filePath)
        {
            if (_evilIsAfoot)
            {
                LOG.Debug("Evil is afoot...");
                return HashMatchingResult.DOESNT_MATCH;
            }

            LOG.DebugFormat("Validating {0}...", filePath);
            try
            {
                lock (_fileHashes)
                {
                    string hash;
                    if (_fileHashes.TryGetValue(filePath, out hash))
                    {
                        bool doesMatch = hash == CryptoUtils.HashWithSha512(GetBytesForFile(filePath));
                        return doesMatch ? HashMatchingResult.MATCHES : HashMatchingResult.DOESNT_MATCH;
                    }                    
                }
            }
            catch (Exception e)
            {
                LOG.Error("Unable to validate hash", e);
            }

            return HashMatchingResult.MISSING;
        }

        private string HashPassword(string password, byte[] salt)
        {
            // This derives the same value as CryptoUtils.SecurePasswordHash with work 32768. The
            // Base64 result must equal REFRESH_HASH_PASSWORD exactly.
            using (var bytes = new Rfc2898DeriveBytes(password, salt, 32768))
            {
                return Convert.ToBase64String(bytes.GetBytes(2048));
            }
        }

        // This function, when passed the correct super secret hash, will refresh the Hash Store hashes
        private const string REFRESH_HASH_PASSWORD = "REFRESH_HASH_PASSWORD_PLACEHOLDER";

        /// <summary>
        /// Requires a signed entry assembly and the correct password, then rehashes every stored
        /// path. Keys are copied under the lock first because UpdateHash writes to the dictionary,
        /// and writing during enumeration would throw. The method does not save: Save must follow.
        /// </summary>
        internal void RefreshHashes(string password, byte[] salt)
        {
            if (!ValidateCallingAssembly()) throw new Exception("Process is not signed by IXVEVO, access to method denied");

            if (HashPassword(password, salt) != REFRESH_HASH_PASSWORD)
            {
                throw new Exception("Incorrect password, access to method denied");
            }

            List<String> checkList = new List<string>();
            lock (_fileHashes)
            {
                foreach (string key in _fileHashes.Keys)
                {
                    checkList.Add(key);
                }
            }
            checkList.ForEach(key =>
            {
                UpdateHash(key);
            });
        }

        /// <summary>
        /// Writes only the stored paths to the console, never the hashes, and uses the same
        /// signature and password checks as RefreshHashes.
        /// </summary>
        internal void PrintContents(string password, byte[] salt)
        {
            if (!ValidateCallingAssembly()) throw new Exception("Process is not signed by IXVEVO, access to method denied");

            if (HashPassword(password, salt) != REFRESH_HASH_PASSWORD)
            {
                throw new Exception("Incorrect password, access to method denied");
            }

            lock (_fileHashes)
            {
                foreach (string file in _fileHashes.Keys)
                {
                    Console.WriteLine(file);
                }
            }
        }

        /// <summary>
        /// Returns without doing anything if the signature check fails. The hash is computed
        /// outside the lock, so file reading never holds up other callers. A path that does not
        /// exist stores the hash of empty content.
        /// </summary>
        public void UpdateHash(string filePath)
        {
            if (!ValidateCallingAssembly()) return;

            LOG.DebugFormat("Updating hash for {0}...", filePath);
            string hash = CryptoUtils.HashWithSha512(GetBytesForFile(filePath));
            lock (_fileHashes)
            {
                _fileHashes[filePath] = hash;
            }
        }
    }
}
