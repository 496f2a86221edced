/*
 * Keeps the application-enabled flag in the state INI, apart from the properties INI. When the
 * flag has never been written, it reads as true.
 */
using IXVEVO.ActiveHealth.Commons.Properties;

namespace IXVEVO.ActiveHealth.Core.Objects
{
	public class ActiveHealthStateIni : BaseActiveHealthStateIni
	{
		private const string APPLICATION_ENABLED = "ApplicationEnabled";

		internal static string BackingFile
		{
			get { return INI_PATH; }
		}

		internal static void Reset()
		{
			_INI_FILE.Reset();
		}

		public static bool ApplicationEnabled
		{
			get { return _INI_FILE.GetBoolSetting("General", APPLICATION_ENABLED, true); }
			set { _INI_FILE.AddSetting("General", APPLICATION_ENABLED, value); }
		}
	}
}
