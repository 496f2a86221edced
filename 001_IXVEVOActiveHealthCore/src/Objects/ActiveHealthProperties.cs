/*
 * Gives read-only static access to settings spread over the properties INI, the state INI and the
 * base INI, so callers need one entry point.
 */
using IXVEVO.ActiveHealth.Commons.Properties;
using IXVEVO.ActiveHealth.Core.Enums;


namespace IXVEVO.ActiveHealth.Core.Objects
{
	internal class ActiveHealthProperties : BaseActiveHealthProperties
	{
		public static ReleaseMode ReleaseMode
		{
			get
			{

				return ActiveHealthPropertiesIni.ReleaseMode;
			}
		}

		/// <summary>
		/// Integer settings come back as int.MinValue when unset. JsonBuilder treats any
		/// non-positive value as absent.
		/// </summary>
		public static int MaxConcurrentThreads
		{
			get { return ActiveHealthPropertiesIni.MaxConcurrentThreads; }
		}

		public static int MaxHistoryFileSize
		{
			get { return ActiveHealthPropertiesIni.MaxHistoryFileSize; }
		}

		public static bool ApplicationEnabled
		{
			get { return ActiveHealthStateIni.ApplicationEnabled; }
		}

		public static int MaxJsonSize
		{
			get { return ActiveHealthPropertiesIni.MaxJsonSize; }
		}

		public static bool JsonRetention
		{
			get { return BaseActiveHealthPropertiesIni.JsonRetention; }
		}

		public static int HashBucket {
			get { return ActiveHealthPropertiesIni.HashBucket; }
		}
	}
}
