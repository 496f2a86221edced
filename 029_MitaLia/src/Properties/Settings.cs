using System;
using System.Configuration;

namespace MitaLia.Properties
{
    /// <summary>The user's settings of this version (user.config; Upgrade carries an older version's forward).</summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>An install waits for a restart because Windows Installer was busy.</summary>
        [UserScopedSetting, DefaultSettingValue("False")]
        public bool MSIReboot
        {
            get { return (bool)this["MSIReboot"]; }
            set { this["MSIReboot"] = value; }
        }

        [UserScopedSetting]
        public DateTime? LastRun
        {
            get { return (DateTime?)this["LastRun"]; }
            set { this["LastRun"] = value; }
        }

        [UserScopedSetting]
        public DateTime? LastDailyRun
        {
            get { return (DateTime?)this["LastDailyRun"]; }
            set { this["LastDailyRun"] = value; }
        }

        [UserScopedSetting]
        public DateTime? LastOptinShow
        {
            get { return (DateTime?)this["LastOptinShow"]; }
            set { this["LastOptinShow"] = value; }
        }
    }
}
