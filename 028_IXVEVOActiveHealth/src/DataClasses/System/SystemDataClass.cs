/*
 * Holds one hardware-identity snapshot produced by the system agent and defines when two snapshots
 * count as the same. Each reported field is serialized under a short numeric JSON name, and the
 * two nullable dates go through ActiveHealthDateTimeConverter. Equals compares every field except
 * the DateTime stamp. GetHashCode combines a subset of those fields, so equal snapshots hash
 * alike.
 */
using IXVEVO.ActiveHealth.Commons.Json;
using IXVEVO.ActiveHealth.Commons.Objects;
using IXVEVO.ActiveHealth.Commons.Objects.Attributes;
using IXVEVO.ActiveHealth.Commons.Utils;
using Newtonsoft.Json;
using System;

namespace IXVEVO.ActiveHealth.DataClasses.System
{
    [DataClassKey("7.6")]
    public class SystemDataClass : DataClass
    {
        public override string ClassVersion
        {
            get
            {
                return "1.5";
            }
        }

        /// <summary>
        /// Not compared in Equals and not hashed, so the collection time never counts as a change
        /// by itself.
        /// </summary>
        public override DateTime DateTime { set; get; }

        /// <summary>
        /// JSON property names are the keys in saved state files; changing one stops older files
        /// from filling that property on deserialization.
        /// </summary>
        [JsonProperty("2")]
        public String Name { get; set; }
        [JsonProperty("3")]
        public String Manufacturer { get; set; }
        [JsonProperty("4")]
        public String Model { get; set; }
        [JsonProperty("5")]
        public String Type { get; set; }
        [JsonProperty("6")]
        public int Processors { get; set; }

        [JsonConverter(typeof(ActiveHealthDateTimeConverter))]
        [JsonProperty("7")]
        public DateTime? MfgDate { get; set; }

        [JsonProperty("8")]
        public String Processor1 { get; set; }
        [JsonProperty("9")]
        public String Processor2 { get; set; }
        [JsonProperty("10")]
        public string PlatformID { get; set; }
        [JsonProperty("11")]
        public string CTNumber { get; set; }
        [JsonConverter(typeof(ActiveHealthDateTimeConverter))]
        [JsonProperty("12")]
        public DateTime? BornOnDate { get; set; }

        /// <summary>
        /// Omits the processor names and both dates, so two snapshots with the same text may still
        /// differ under Equals.
        /// </summary>
        public override String ToString()
        {
            return ClassVersion + "; " + Name + "; " + Manufacturer + "; " + Model + "; " + Type
                        + "; " + Processors + "; " + PlatformID + "; " + CTNumber;
        }

        public override bool Equals(object obj)
        {
            // An exact runtime type match is required, so an instance of a subclass never equals a
            // SystemDataClass.
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }
            SystemDataClass systemDataClass = (SystemDataClass)obj;
            // String == is ordinal and case-sensitive, and two nulls compare equal.
            if (Name != systemDataClass.Name)
                return false;
            if (Manufacturer != systemDataClass.Manufacturer)
                return false;
            if (Model != systemDataClass.Model)
                return false;
            if (Type != systemDataClass.Type)
                return false;
            if (Processors != systemDataClass.Processors)
                return false;

            // MfgDate check
            if (MfgDate.HasValue != systemDataClass.MfgDate.HasValue ||
                (MfgDate.HasValue && (MfgDate.GetValueOrDefault() != systemDataClass.MfgDate.GetValueOrDefault())))
                return false;

            if (Processor1 != systemDataClass.Processor1)
                return false;
            if (Processor2 != systemDataClass.Processor2)
                return false;
            if (PlatformID != systemDataClass.PlatformID)
                return false;
            if (CTNumber != systemDataClass.CTNumber)
                return false;

            // BornOnDate check
            if (BornOnDate.HasValue != systemDataClass.BornOnDate.HasValue ||
                (BornOnDate.HasValue && (BornOnDate.GetValueOrDefault() != systemDataClass.BornOnDate.GetValueOrDefault())))
                return false;

            // Reaching here means every field but DateTime matched; both date checks treat two
            // nulls as equal and compare present values by ticks, ignoring DateTimeKind.
            return true;
        }

        /// <summary>
        /// Name, Manufacturer, Model and Type are hashed with a null check, like the later
        /// fields, so a null value in any of them hashes as 1.
        /// </summary>
        public override int GetHashCode()
        {
            // MfgDate is left out of the hash; equal snapshots still get equal codes because
            // Equals compares every hashed field, but snapshots differing only in MfgDate collide.
            int hashCode = 13;
            hashCode = (hashCode * 7) + (Name == null ? 1 : Name.GetHashCode());
            hashCode = (hashCode * 7) + (Manufacturer == null ? 1 : Manufacturer.GetHashCode());
            hashCode = (hashCode * 7) + (Model == null ? 1 : Model.GetHashCode());
            hashCode = (hashCode * 7) + (Type == null ? 1 : Type.GetHashCode());
            hashCode = (hashCode * 7) + Processors.GetHashCode();
            hashCode = (hashCode * 7) + (Processor1 == null ? 1 : Processor1.GetHashCode());
            hashCode = (hashCode * 7) + (Processor2 == null ? 1 : Processor2.GetHashCode());
            hashCode = (hashCode * 7) + (PlatformID == null ? 1 : PlatformID.GetHashCode());
            hashCode = (hashCode * 7) + (CTNumber == null ? 1 : CTNumber.GetHashCode());
            // On a Nullable with a value, GetHashCode returns the underlying DateTime's hash.
            hashCode = (hashCode * 7) + (BornOnDate.HasValue ? BornOnDate.GetHashCode() : 1);
            return hashCode;
        }
    }
}
