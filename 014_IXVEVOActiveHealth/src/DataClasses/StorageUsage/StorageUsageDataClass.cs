/*
 * Holds one storage snapshot, with each category in MB, serialized to JSON under the numeric names
 * "1" to "8". Equality and hashing use only those eight sizes, so the agent treats snapshots that
 * differ only in time as unchanged.
 */
using IXVEVO.ActiveHealth.Commons.Objects;
using IXVEVO.ActiveHealth.Commons.Objects.Attributes;
using Newtonsoft.Json;
using System;

namespace IXVEVO.ActiveHealth.DataClasses.StorageUsage
{
    [DataClassKey("7.32")]
    public class StorageUsageDataClass : DataClass
    {
        public override string ClassVersion
        {
            get { return "1.0"; }
        }

        /// <summary>
        /// Excluded from Equals and GetHashCode.
        /// </summary>
        public override DateTime DateTime { get; set; }

        [JsonProperty("1")] public int Documents { get; set; }

        [JsonProperty("2")] public int Videos { get; set; }

        [JsonProperty("3")] public int Pictures { get; set; }

        [JsonProperty("4")] public int Music { get; set; }

        /// <summary>
        /// -1 when the profile folder could not be read.
        /// </summary>
        [JsonProperty("5")] public int Other { get; set; }
        [JsonProperty("6")] public int Applications { get; set; }
        [JsonProperty("7")] public int OperatingSystem { get; set; }

        /// <summary>
        /// -1 when no disk total was found, and 0 when the free-space query failed.
        /// </summary>
        [JsonProperty("8")] public int OtherSpace { get; set; }

        /// <summary>
        /// Only reached from Equals(object) after its null and type checks, so other is never null
        /// here.
        /// </summary>
        protected bool Equals(StorageUsageDataClass other)
        {
            return Documents == other.Documents && Videos == other.Videos && Pictures == other.Pictures &&
                   Music == other.Music && Other == other.Other && Applications == other.Applications &&
                   OperatingSystem == other.OperatingSystem && OtherSpace == other.OtherSpace;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // An exact type match is required, so a subclass instance never equals a base
            // instance.
            if (obj.GetType() != GetType()) return false;
            return Equals((StorageUsageDataClass) obj);
        }

        public override int GetHashCode()
        {
            // Combines the same eight fields as Equals, multiplying by 397 and XORing, with
            // unchecked letting overflow wrap instead of throw.
            unchecked
            {
                var hashCode = Documents;
                hashCode = (hashCode * 397) ^ Videos;
                hashCode = (hashCode * 397) ^ Pictures;
                hashCode = (hashCode * 397) ^ Music;
                hashCode = (hashCode * 397) ^ Other;
                hashCode = (hashCode * 397) ^ Applications;
                hashCode = (hashCode * 397) ^ OperatingSystem;
                hashCode = (hashCode * 397) ^ OtherSpace;
                return hashCode;
            }
        }
    }
}
