using System;
using IXVEVO.ActiveHealth.Commons.Json;
using IXVEVO.ActiveHealth.Commons.Objects;
using IXVEVO.ActiveHealth.Commons.Objects.Attributes;
using Newtonsoft.Json;

namespace IXVEVO.ActiveHealth.DataClasses.OperatingSystem {
    /// <summary>
    ///     Information about the currently running operating system and the latest installed .NET-version.
    ///     <PRE>
    /// 7.7	IXVEVO.ActiveHealth.DataClasses.OperatingSystem.OperatingSystemDataClass   1.4</PRE>
    /// </summary>
    /// <subversions>
    ///     [<strong>1.0</strong>] initial version
    ///     [<strong>1.3</strong>] Removed DataExecutionPrevention
    ///     [<strong>1.4</strong>] Added LatestDotNetVersion
    /// </subversions>
    [DataClassKey("7.7")]
    public class OperatingSystemDataClass : DataClass {
        public OperatingSystemDataClass() {
        }

        public override string ClassVersion {
            get { return "1.4"; }
        }

        /// <value>DateTime of state</value>
        public override DateTime DateTime { get; set; }

        /// <value>Name of the operating system manufacturer</value>
        [JsonProperty("2")]
        public string Manufacturer { get; set; }

        /// <value>Name and version of the operating system (redundant). Might be localized.</value>
        [JsonProperty("3")]
        public string Name { get; set; }

        /// <value>numeric operating system version</value>
        [JsonProperty("4")]
        public string Version { get; set; }

        /// <value>(Windows) the windows-code of the current locale</value>
        [JsonProperty("5")]
        public int Locale { get; set; }

        /// <value>current time zone</value>
        [JsonProperty("6")]
        public int TimeZone { get; set; }

        /// <value>path and partition of boot device</value>
        [JsonProperty("7")]
        public string BootDevice { get; set; }

        /// <value>Last boot-up time</value>
        [JsonProperty("8"), JsonConverter(typeof(ActiveHealthDateTimeConverter))]
        public DateTime LastBootUpTime { get; set; }

        /// <value>latest installed .NET-version on this machine</value>
        [JsonProperty("9")]
        public string LatestDotNetVersion { get; set; }

        public override String ToString() {
            return ClassVersion + "; " + Manufacturer + "; " + Name + "; " + Version + "; " + Locale + "; " + TimeZone
                   + "; " + BootDevice + "; " + LastBootUpTime;
        }

        /// <summary>
        /// Compares every payload field except DateTime and ClassVersion, so two snapshots taken at
        /// different times with identical values are equal.
        /// </summary>
        public override bool Equals(Object obj) {
            // Exact type match: an instance of a subclass is never equal to a base instance.
            if (obj == null || GetType() != obj.GetType()) {
                return false;
            }
            OperatingSystemDataClass comp = (OperatingSystemDataClass)obj;
            if (Manufacturer != comp.Manufacturer) {
                return false;
            }
            if (Name != comp.Name) {
                return false;
            }
            if (Version != comp.Version) {
                return false;
            }
            if (Locale != comp.Locale) {
                return false;
            }
            if (TimeZone != comp.TimeZone) {
                return false;
            }
            if (BootDevice != comp.BootDevice) {
                return false;
            }
            // Boot times are compared in whole seconds; sub-second parts are truncated away.
            if (LastBootUpTime.Ticks / TimeSpan.TicksPerSecond != comp.LastBootUpTime.Ticks / TimeSpan.TicksPerSecond) {
                return false;
            }
            if (LatestDotNetVersion != comp.LatestDotNetVersion) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Uses int arithmetic, which wraps silently in the default unchecked context. Folds in
        /// each field that Equals compares, starting from 13 and multiplying by 7 at each step.
        /// </summary>
        public override int GetHashCode() {
            int r = 13;
            r = r * 7 + (Manufacturer == null ? 0 : Manufacturer.GetHashCode());
            r = r * 7 + (Name == null ? 0 : Name.GetHashCode());
            r = r * 7 + (Version == null ? 0 : Version.GetHashCode());
            r = r * 7 + Locale.GetHashCode();
            r = r * 7 + TimeZone.GetHashCode();
            r = r * 7 + (BootDevice == null ? 0 : BootDevice.GetHashCode());
            r = r * 7 + (LastBootUpTime.Ticks / TimeSpan.TicksPerSecond).GetHashCode();
            r = r * 7 + (LatestDotNetVersion == null ? 0 : LatestDotNetVersion.GetHashCode());
            return r;
        }
    }
}
