/*
 * Exposes three boolean switches, one under the "General Configuration" section and two under the
 * "Debug" section, as static properties backed by one ini file in the common data folder. No value
 * is cached here: every get reads and every set writes through the shared _INI_FILE.
 */
using Microsoft.Win32;
using IXVEVO.ActiveHealth.Commons.Utils;
using System;

namespace IXVEVO.ActiveHealth.Commons.Properties {
	public class ActiveHealthBaseIniFile {
		protected const String INI_SECTION = "General Configuration";
		private const String DISABLE_TRANSMISSION = "DisableTransmission";

		public static Boolean TransmissionDisabled {
			get {
				return _INI_FILE.ReadBool(INI_SECTION, DISABLE_TRANSMISSION);
			}
			set {
				_INI_FILE.WriteBool(INI_SECTION, DISABLE_TRANSMISSION, value);
			}
		}

		/// <summary>
		/// Protected, like INI_SECTION, so derived classes can add keys to the same sections.
		/// </summary>
		protected const String INI_SECTION_DEBUG = "Debug";
		private const String DISABLE_CPS_UPDATE = "DisableCpsUpdate";
		private const String TEST_MODE = "TestMode";

		public static Boolean TestMode {
			get {
				return _INI_FILE.ReadBool(INI_SECTION_DEBUG, TEST_MODE);
			}
			set {
				_INI_FILE.WriteBool(INI_SECTION_DEBUG, TEST_MODE, value);
			}
		}

		public static Boolean DisableCpsUpdate {
			get {
				return _INI_FILE.ReadBool(INI_SECTION_DEBUG, DISABLE_CPS_UPDATE);
			}
			set {
				_INI_FILE.WriteBool(INI_SECTION_DEBUG, DISABLE_CPS_UPDATE, value);
			}
		}

		/// <summary>
		/// Runs before any static property is first used, even though it is declared last. A data
		/// folder of C:\Data gives C:\Data\ActiveHealth.ini.
		/// </summary>
		protected static IniFile _INI_FILE = new IniFile(String.Format("{0}\\ActiveHealth.ini", ActiveHealthConstants.CommonDataFolderPath));
	}
}
