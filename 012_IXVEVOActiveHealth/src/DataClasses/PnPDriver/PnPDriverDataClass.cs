/*
 * Holds one PnP driver record as the agent stores and compares it, serialized with numeric JSON
 * keys "2" through "7" under class key "7.19" and version "1.0". Equality and hashing cover the
 * six string fields but not DateTime, and ID exposes DeviceID without serializing it.
 */
using IXVEVO.ActiveHealth.Commons;
using IXVEVO.ActiveHealth.Commons.Interfaces;
using IXVEVO.ActiveHealth.Commons.Objects;
using IXVEVO.ActiveHealth.Commons.Objects.Attributes;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IXVEVO.ActiveHealth.DataClasses.PnPDriver {
    [DataClassKeyAttribute("7.19")]
    public class PnPDriverDataClass : DataClass, IDetectable {

        public override string ClassVersion { get { return "1.0"; } }


        [JsonProperty("2")]
        public string Detected { get; set; }

        [JsonProperty("3")]
        public string Description { get; set; }

        [JsonProperty("4")]
        public string DeviceID { get; set; }

        [JsonProperty("5")]
        public string ProviderName { get; set; }

        [JsonProperty("6")]
        public string Version { get; set; }

        [JsonProperty("7")]
        public string DeviceClass { get; set; }

        public override string ToString() {
            return string.Format("Detected = {0}; Description = {1}; DeviceID = {2}; ProviderName = {3}; Version = {4}; DeviceClass = {5}",
                Detected, Description, DeviceID, ProviderName, Version, DeviceClass);
        }

        public override System.DateTime DateTime { get; set; }

        #region equals

        protected bool Equals(PnPDriverDataClass other) {
            // string.Equals here is ordinal and case-sensitive; Detected is included, so the same
            // device marked "detected" and marked "missing" compares unequal.
            return string.Equals(Detected, other.Detected) && string.Equals(Description, other.Description) && string.Equals(DeviceID, other.DeviceID) && string.Equals(ProviderName, other.ProviderName) && string.Equals(Version, other.Version) && string.Equals(DeviceClass, other.DeviceClass);
        }

        public override bool Equals(object obj) {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Exact type check, so an instance of a derived class never equals a base instance.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((PnPDriverDataClass)obj);
        }

        public override int GetHashCode() {
            // unchecked lets the multiply by 397 wrap on overflow instead of throwing; null fields
            // contribute 0, and using the same six fields as Equals keeps equal objects hashing
            // alike.
            unchecked {
                var hashCode = (Detected != null ? Detected.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Description != null ? Description.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (DeviceID != null ? DeviceID.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (ProviderName != null ? ProviderName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Version != null ? Version.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (DeviceClass != null ? DeviceClass.GetHashCode() : 0);
                return hashCode;
            }
        }

        /// <summary>
        /// JsonIgnore keeps this out of the serialized output, since it only mirrors DeviceID.
        /// </summary>
        [JsonIgnore]
        public string ID {
            get { return DeviceID; }
        }

        #endregion
    }
}
