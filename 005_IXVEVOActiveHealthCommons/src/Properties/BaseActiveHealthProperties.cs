/*
 * Reads agent settings from two ini files in the common data folder, ActiveHealthProperties.ini
 * and ActiveHealthState.ini, through one IniParser per file. BaseActiveHealthProperties exposes
 * the values callers should use. A feature counts as enabled only if both files allow it, while
 * test mode, account name and ID come from the properties file alone. Each getter asks the parser
 * at call time, and each setter hands the value to AddSetting.
 */
using System;

namespace IXVEVO.ActiveHealth.Commons.Properties {
	/// <summary>
	/// Configuration to be used throughout the Cloud
	/// 
	/// Combines the values of the properties and state ini files.
	/// </summary>

    public class BaseActiveHealthProperties
    {
        // Public Functions

        public static bool TransmissionEnabled
        {
            // Both files default to true when the key is absent, so transmission is off only when
            // either one says false. && skips the properties file once the state file says false.
            get { return BaseActiveHealthStateIni.TransmissionEnabled && BaseActiveHealthPropertiesIni.TransmissionEnabled; }
        }

        public static bool CpsUpdateEnabled
        {
            // Same rule as TransmissionEnabled, so state true and properties false gives false.
            get { return BaseActiveHealthStateIni.CpsUpdateEnabled && BaseActiveHealthPropertiesIni.CpsUpdateEnabled; }
        }

        public static bool TestMode
        {
            get { return BaseActiveHealthPropertiesIni.TestMode; }
        }

        public static string AccountName
        {
            get { return BaseActiveHealthPropertiesIni.AccountName; }
        }

        public static string ActiveHealthID
        {
            get { return BaseActiveHealthPropertiesIni.ActiveHealthID; }
        }
        
    }

    ///<summary>Knows how to access the ActiveHealthProperties.ini file</summary>
    public class BaseActiveHealthPropertiesIni
    {
        protected const string INI_SECTION_GENERAL = "General";
        private const string ACCOUNT_NAME = "AccountName";
        private const string ACTIVE_HEALTH_ID = "ActiveHealthID";
        private const string TRANSMISSION_ENABLED = "TransmissionEnabled";
        private const string CPS_UPDATE_ENABLED = "CpsUpdateEnabled";
        private const string JSON_RETENTION = "JsonRetention";
        private const string OPTIN = "OptIn";

        protected const string INI_SECTION_DEBUG = "Debug";
        private const string TEST_MODE = "TestMode";

        /// <summary>
        /// Built before _INI_FILE because static fields initialize in text order and the parser
        /// needs this path.
        /// </summary>
        protected static string INI_PATH = String.Format("{0}\\ActiveHealthProperties.ini", ActiveHealthConstants.CommonDataFolderPath);

        protected static Utils.IniParser _INI_FILE = Utils.IniParser.ForFile(INI_PATH);

        public static String AccountName
        {
            // An absent key gives null, and the same holds for ActiveHealthID below.
            get { return _INI_FILE.GetStringSetting(BaseActiveHealthPropertiesIni.INI_SECTION_GENERAL, BaseActiveHealthPropertiesIni.ACCOUNT_NAME, null); }
            set { _INI_FILE.AddSetting(BaseActiveHealthPropertiesIni.INI_SECTION_GENERAL, BaseActiveHealthPropertiesIni.ACCOUNT_NAME, value); }
        }

        public static String ActiveHealthID
        {
            get { return _INI_FILE.GetStringSetting(BaseActiveHealthPropertiesIni.INI_SECTION_GENERAL, BaseActiveHealthPropertiesIni.ACTIVE_HEALTH_ID, null); }
            set { _INI_FILE.AddSetting(BaseActiveHealthPropertiesIni.INI_SECTION_GENERAL, BaseActiveHealthPropertiesIni.ACTIVE_HEALTH_ID, value); }
        }

		public static bool TransmissionEnabled
        {
			get { return _INI_FILE.GetBoolSetting(BaseActiveHealthPropertiesIni.INI_SECTION_GENERAL, BaseActiveHealthPropertiesIni.TRANSMISSION_ENABLED, true); }
			set { _INI_FILE.AddSetting(BaseActiveHealthPropertiesIni.INI_SECTION_GENERAL, BaseActiveHealthPropertiesIni.TRANSMISSION_ENABLED, value); }
        }

		public static bool CpsUpdateEnabled
        {
			get { return _INI_FILE.GetBoolSetting(BaseActiveHealthPropertiesIni.INI_SECTION_GENERAL, BaseActiveHealthPropertiesIni.CPS_UPDATE_ENABLED, true); }
			set { _INI_FILE.AddSetting(BaseActiveHealthPropertiesIni.INI_SECTION_GENERAL, BaseActiveHealthPropertiesIni.CPS_UPDATE_ENABLED, value); }
        }

        public static bool JsonRetention
        {
            // Defaults to false when the key is absent, unlike the two flags above it.
            get { return _INI_FILE.GetBoolSetting(BaseActiveHealthPropertiesIni.INI_SECTION_GENERAL, BaseActiveHealthPropertiesIni.JSON_RETENTION, false); }
            set { _INI_FILE.AddSetting(BaseActiveHealthPropertiesIni.INI_SECTION_GENERAL, BaseActiveHealthPropertiesIni.JSON_RETENTION, value); }
        }

		public static bool TestMode
        {
			// Read from the Debug section, not General, and false when absent.
			get { return _INI_FILE.GetBoolSetting(BaseActiveHealthPropertiesIni.INI_SECTION_DEBUG, BaseActiveHealthPropertiesIni.TEST_MODE, false); }
			set { _INI_FILE.AddSetting(BaseActiveHealthPropertiesIni.INI_SECTION_DEBUG, BaseActiveHealthPropertiesIni.TEST_MODE, value); }
        }

        public static bool? OptIn
        {
            // Tri-state: with no OptIn key the default is null, so callers can tell a setting that
            // was never written from an explicit false.
            get { return _INI_FILE.GetBoolSetting(BaseActiveHealthPropertiesIni.INI_SECTION_GENERAL, BaseActiveHealthPropertiesIni.OPTIN, default(bool?)); }
            set { _INI_FILE.AddSetting(BaseActiveHealthPropertiesIni.INI_SECTION_GENERAL, BaseActiveHealthPropertiesIni.OPTIN, value); }
        }

    }

    /// <summary>
    /// Holds the two flags that BaseActiveHealthProperties combines with the properties file; both
    /// default to true when absent.
    /// </summary>
    public class BaseActiveHealthStateIni
    {
        protected const string INI_SECTION_GENERAL = "General";
        private const string TRANSMISSION_ENABLED = "TransmissionEnabled";
        private const string CPS_UPDATE_ENABLED = "CpsUpdateEnabled";

        /// <summary>
        /// A separate file and a separate parser instance from BaseActiveHealthPropertiesIni, even
        /// though both use the section General. The protected constants share names across the two
        /// classes but are not shared values.
        /// </summary>
        protected static string INI_PATH = String.Format("{0}\\ActiveHealthState.ini", ActiveHealthConstants.CommonDataFolderPath);

        protected static Utils.IniParser _INI_FILE = Utils.IniParser.ForFile(INI_PATH);

        public static bool TransmissionEnabled
        {
            get { return _INI_FILE.GetBoolSetting(BaseActiveHealthStateIni.INI_SECTION_GENERAL, BaseActiveHealthStateIni.TRANSMISSION_ENABLED, true); }
            set { _INI_FILE.AddSetting(BaseActiveHealthStateIni.INI_SECTION_GENERAL, BaseActiveHealthStateIni.TRANSMISSION_ENABLED, value); }
        }

        public static bool CpsUpdateEnabled
        {
            get { return _INI_FILE.GetBoolSetting(BaseActiveHealthStateIni.INI_SECTION_GENERAL, BaseActiveHealthStateIni.CPS_UPDATE_ENABLED, true); }
            set { _INI_FILE.AddSetting(BaseActiveHealthStateIni.INI_SECTION_GENERAL, BaseActiveHealthStateIni.CPS_UPDATE_ENABLED, value); }
        }
    }
}
