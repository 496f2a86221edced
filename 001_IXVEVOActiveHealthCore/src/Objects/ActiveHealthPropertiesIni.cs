/*
 * Reads and writes settings in the inherited _INI_FILE on every access. Release mode and the
 * Cognito identity id live in the General section. Thread, history, JSON-size and hash-bucket
 * limits live in the Debug section.
 */
using IXVEVO.ActiveHealth.Commons.Properties;
using IXVEVO.ActiveHealth.Core.Enums;


namespace IXVEVO.ActiveHealth.Core.Objects
{
    class ActiveHealthPropertiesIni : BaseActiveHealthPropertiesIni
    {


		private const string LIMIT_THREADS = "MaxThreads";
		private const string MAX_HISTORY_SIZE = "MaxHistorySize";
		private const string MAX_JSON_SIZE = "MaxJsonSize";
		private const string HASH_BUCKET = "HashBucket";
		private const string RELEASE_MODE = "ReleaseMode";
		private const string COGNITO_IDENTITY_ID = "CognitoIdentityId";

		internal static string BackingFile
		{
			get { return INI_PATH; }
		}

		internal static void Reset()
		{
			_INI_FILE.Reset();
		}

		public static ReleaseMode ReleaseMode
		{
			get
			{
				// A missing setting reads as null, which falls to UNASSIGNED, as does any text
				// that is not one of the exact names.
				switch(_INI_FILE.GetStringSetting("General", RELEASE_MODE, null)){
					case "PRERELEASE":
						return ReleaseMode.PRERELEASE;
					case "RELEASE_COMMIT":
						return ReleaseMode.RELEASE_COMMIT;
					case "RELEASE_ROLLBACK":
						return ReleaseMode.RELEASE_ROLLBACK;
					default:
						return ReleaseMode.UNASSIGNED;
				}
			}
			set
			{
				// Any value without a case below, including UNASSIGNED, is written as
				// "UNASSIGNED", so reading it back through the getter returns UNASSIGNED.
				string rel = "UNASSIGNED";
				switch (value)
				{
					case ReleaseMode.PRERELEASE:
						rel = "PRERELEASE";
						break;
					case ReleaseMode.RELEASE_COMMIT:
						rel = "RELEASE_COMMIT";
						break;
					case ReleaseMode.RELEASE_ROLLBACK:
						rel = "RELEASE_ROLLBACK";
						break;
				}
				_INI_FILE.AddSetting("General", RELEASE_MODE, rel);
			}
		}

		public static string CognitoIdentityId
		{
			// Returns null when the id has never been stored.
			get { return _INI_FILE.GetStringSetting("General", COGNITO_IDENTITY_ID, null); }
			set { _INI_FILE.AddSetting("General", COGNITO_IDENTITY_ID, value); }
		}

		public static int MaxConcurrentThreads
		{
			// int.MinValue is the marker for an absent value. The Debug limits below use the same
			// marker.
			get { return _INI_FILE.GetIntSetting("Debug", LIMIT_THREADS, int.MinValue); }
			set { _INI_FILE.AddSetting("Debug", LIMIT_THREADS, value); }
		}

		public static int MaxHistoryFileSize
		{
			get { return _INI_FILE.GetIntSetting("Debug", MAX_HISTORY_SIZE, int.MinValue); }
			set { _INI_FILE.AddSetting("Debug", MAX_HISTORY_SIZE, value); }
		}

		public static int MaxJsonSize
		{
			get { return _INI_FILE.GetIntSetting("Debug", MAX_JSON_SIZE, int.MinValue); }
			set { _INI_FILE.AddSetting("Debug", MAX_JSON_SIZE, value); }
		}

		public static int HashBucket {
			get { return _INI_FILE.GetIntSetting("Debug", HASH_BUCKET, int.MinValue); }
			set { _INI_FILE.AddSetting("Debug", HASH_BUCKET, value); }
		}
    }
}
