/*
 * Exposes settings as static properties that read and write through the inherited _INI_FILE object
 * on every access; no values are held in this class. The "General Configuration" section holds the
 * disable flag and the release mode. The "Debug" section holds JSON retention, the thread limit,
 * the size limits and a hash bucket value. The release mode is converted between enum members and
 * fixed upper-case strings in both directions.
 */
using IXVEVO.ActiveHealth.Core.Enums;

namespace IXVEVO.ActiveHealth.Commons.Properties {
    public class ActiveHealthIniFile : ActiveHealthBaseIniFile {

        private const string DISABLE_APPLICATION = "DisableApplication";
        private const string RELEASE_MODE = "ReleaseMode";

        /// <summary>
        /// The key name differs from the constant name; it is stored as MaxThreads and used by
        /// MaxConcurrentThreads.
        /// </summary>
        private const string LIMIT_THREADS = "MaxThreads";

        private const string MAX_HISTORY_SIZE = "MaxHistorySize";
        private const string MAX_JSON_SIZE = "MaxJsonSize";
        private const string KEEP_JSON = "KeepJson";
        private const string HASH_BUCKET = "HashBucket";

        public static bool ApplicationDisabled {
            get {
                return _INI_FILE.ReadBool("General Configuration", DISABLE_APPLICATION);
            }

            set {
                _INI_FILE.WriteBool("General Configuration", DISABLE_APPLICATION, value);
            }
        }

        public static ReleaseMode ReleaseMode {
            get {
                string in_mode = _INI_FILE.ReadString("General Configuration", RELEASE_MODE);
                // Matching is exact and case-sensitive, so a stored "prerelease" or any unlisted
                // text falls to UNASSIGNED.
                switch (in_mode) {
                    case "PRERELEASE":       return ReleaseMode.PRERELEASE;
                    case "RELEASE_COMMIT":   return ReleaseMode.RELEASE_COMMIT;
                    case "RELEASE_ROLLBACK": return ReleaseMode.RELEASE_ROLLBACK;
                    default:                 return ReleaseMode.UNASSIGNED;
                }
            }
            set {
                // UNASSIGNED and any enum value not listed below keep this default, so the getter
                // reads them back as UNASSIGNED.
                string out_mode = "UNASSIGNED";
                switch (value) {
                    case ReleaseMode.PRERELEASE:       out_mode = "PRERELEASE"; break;
                    case ReleaseMode.RELEASE_COMMIT:   out_mode = "RELEASE_COMMIT"; break;
                    case ReleaseMode.RELEASE_ROLLBACK: out_mode = "RELEASE_ROLLBACK"; break;
                }
                _INI_FILE.WriteString("General Configuration", RELEASE_MODE, out_mode);
            }
        }

        public static bool KeepJson {
            get {
                return _INI_FILE.ReadBool("Debug", KEEP_JSON);
            }

            set {
                _INI_FILE.WriteBool("Debug", KEEP_JSON, value);
            }
        }

        /// <summary>
        /// The integer from ReadInt is returned as given; this class applies no lower or upper
        /// bound.
        /// </summary>
        public static int MaxConcurrentThreads {
            get {
                return _INI_FILE.ReadInt("Debug", LIMIT_THREADS);
            }

            set {
                _INI_FILE.WriteInt("Debug", LIMIT_THREADS, value);
            }
        }

        public static int MaxHistoryFileSize {
            get {
                return _INI_FILE.ReadInt("Debug", MAX_HISTORY_SIZE);
            }

            set {
                _INI_FILE.WriteInt("Debug", MAX_HISTORY_SIZE, value);
            }
        }

        public static int MaxJsonSize {
            get {
                return _INI_FILE.ReadInt("Debug", MAX_JSON_SIZE);
            }

            set {
                _INI_FILE.WriteInt("Debug", MAX_JSON_SIZE, value);
            }
        }

        /// <summary>
        /// Like the other Debug integers, the value passes through unchanged in both directions
        /// with no validation.
        /// </summary>
        public static int HashBucket {
            get {
                return _INI_FILE.ReadInt("Debug", HASH_BUCKET);
            }

            set {
                _INI_FILE.WriteInt("Debug", HASH_BUCKET, value);
            }
        }

    }
}
