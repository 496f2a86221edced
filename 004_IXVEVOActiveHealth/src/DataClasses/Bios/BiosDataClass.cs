/*
 * Holds one BIOS snapshot together with its JSON layout, where each reading is stored under a
 * short numeric key. It defines value equality so the agent can tell whether a new snapshot
 * differs from the saved one. Equality and the hash cover the same seven readings and both leave
 * out DateTime. As a result, two snapshots taken at different times with identical readings
 * compare equal and hash alike.
 */
using System;
using IXVEVO.ActiveHealth.Commons.Json;
using IXVEVO.ActiveHealth.Commons.Objects.Attributes;
using Newtonsoft.Json;
using IXVEVO.ActiveHealth.Commons.Objects;

namespace IXVEVO.ActiveHealth.DataClasses.Bios
{
    [DataClassKeyAttribute("7.12")]
    public class BiosDataClass : DataClass
    {
        [JsonProperty("2")]
        public string Manufacturer { get; set; }

        [JsonProperty("3")]
        public string Version { get; set; }

        /// <summary>
        /// BiosDate is written and read through ActiveHealthDateTimeConverter rather than the
        /// default date handling.
        /// </summary>
        [JsonProperty("4")]
        [JsonConverter(typeof(ActiveHealthDateTimeConverter))]
        public DateTime BiosDate { get; set; }

        [JsonProperty("5")]
        public string SMBiosVersion { get; set; }
        
        [JsonProperty("6")]
        public string ECFWVersion { get; set; }

        [JsonProperty("7")]
        public string PostCodeError { get; set; }

        [JsonProperty("8")]
        public string CASLVersion { get; set; }

        public override string ClassVersion
        {
            get { return "1.1"; }
        }

        /// <summary>
        /// Carries no JsonProperty key, so it is serialized under its own property name.
        /// </summary>
        public override DateTime DateTime { get; set; }

        #region Custom Methods

        protected bool Equals(BiosDataClass other)
        {
            // string.Equals treats two nulls as equal, so a reading missing in both snapshots,
            // such as a null ECFW version, does not count as a change.
            return string.Equals(this.Manufacturer, other.Manufacturer) &&
                   string.Equals(this.Version, other.Version) &&
                   this.BiosDate.Equals(other.BiosDate) &&
                   string.Equals(this.SMBiosVersion, other.SMBiosVersion) &&
                   string.Equals(this.ECFWVersion, other.ECFWVersion) &&
                   string.Equals(this.PostCodeError, other.PostCodeError) &&
                   string.Equals(this.CASLVersion, other.CASLVersion);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // The exact type check means an instance of a subclass never equals a plain
            // BiosDataClass, even when every field matches.
            if (obj.GetType() != this.GetType())
            {
                return false;
            }

            return this.Equals((BiosDataClass) obj);
        }

        public override int GetHashCode()
        {
            // unchecked lets the multiply-and-xor wrap on overflow instead of throwing in a
            // checked build. Null fields contribute 0, matching how Equals treats two nulls as
            // equal.
            unchecked
            {
                int hashCode = (this.Manufacturer != null)
                    ? this.Manufacturer.GetHashCode()
                    : 0;
                hashCode = (hashCode*397) ^ ((this.Version != null) ? this.Version.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ this.BiosDate.GetHashCode();
                hashCode = (hashCode*397) ^ ((this.SMBiosVersion != null) ? this.SMBiosVersion.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ ((this.ECFWVersion != null) ? this.ECFWVersion.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ ((this.PostCodeError != null) ? this.PostCodeError.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ ((this.CASLVersion != null) ? this.CASLVersion.GetHashCode() : 0);
                return hashCode;
            }
        }
        #endregion

    }
}
