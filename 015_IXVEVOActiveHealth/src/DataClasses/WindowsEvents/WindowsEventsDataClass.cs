/*
 * Holds one collected Windows event record, filled by WindowsEventsAgent from AgentDataQuery
 * fields. Json.NET serializes its properties under the short numeric names "1" to "13", and
 * ToString gives a comma-separated text form. Equality and hashing cover those thirteen fields but
 * not DateTime.
 */
using System;
using IXVEVO.ActiveHealth.Commons.Objects;
using IXVEVO.ActiveHealth.Commons.Objects.Attributes;
using Newtonsoft.Json;

namespace IXVEVO.ActiveHealth.DataClasses.WindowsEvents
{
    [DataClassKey("7.14")]
    public class WindowsEventsDataClass : DataClass
    {
        public override string ClassVersion { get { return "1.2"; } }

        /// <summary>
        /// Unlike the thirteen event fields, DateTime has no JsonProperty, and ToString, Equals and
        /// GetHashCode leave it out.
        /// </summary>
        public override DateTime DateTime { get; set; }

        /// <summary>
        /// These numeric names are the serialized keys, so renumbering or reusing one changes the
        /// JSON produced for every record.
        /// </summary>
        [JsonProperty("1")]
        public string ProviderName { get; set; }
        [JsonProperty("2")]
        public string ProviderEventGuid { get; set; }
        [JsonProperty("3")]
        public int? Version { get; set; }
        [JsonProperty("4")]
        public int? Level { get; set; }
        [JsonProperty("5")]
        public int Task { get; set; }
        [JsonProperty("6")]
        public int? Opcode { get; set; }
        [JsonProperty("7")]
        public string Keywords { get; set; }
        [JsonProperty("8")]
        public long EventRecordId { get; set; }
        [JsonProperty("9")]
        public string CorrelationActivityId { get; set; }
        [JsonProperty("10")]
        public int? ExecutionProcessId { get; set; }
        [JsonProperty("11")]
        public string Channel { get; set; }
        [JsonProperty("12")]
        public int? WinEventID { get; set; }
        [JsonProperty("13")]
        public string Message { get; set; }

        /// <summary>
        /// Null strings and null numbers print as empty text, so a record with no Message ends in
        /// ", ".
        /// </summary>
        public override string ToString()
        {
            return ProviderName + ", " +
                   ProviderEventGuid + ", " +
                   Version + ", " +
                   Level + ", " +
                   Task + ", " +
                   Opcode + ", " +
                   Keywords + ", " +
                   EventRecordId + ", " +
                   CorrelationActivityId + ", " +
                   ExecutionProcessId + ", " +
                   Channel + ", " +
                   WinEventID + ", " +
                   Message;
        }

        #region Equals and Hash Implementations

        /// <summary>
        /// Strings compare ordinally and nullable ints are equal when both are null; DateTime is
        /// not compared, so records that differ only in DateTime are equal.
        /// </summary>
        protected bool Equals(WindowsEventsDataClass other)
        {
            return string.Equals(ProviderName, other.ProviderName) &&
                   string.Equals(ProviderEventGuid, other.ProviderEventGuid) &&
                   Version == other.Version &&
                   Level == other.Level &&
                   Task == other.Task &&
                   Opcode == other.Opcode &&
                   string.Equals(Keywords, other.Keywords) &&
                   EventRecordId == other.EventRecordId &&
                   string.Equals(CorrelationActivityId, other.CorrelationActivityId) &&
                   ExecutionProcessId == other.ExecutionProcessId &&
                   string.Equals(Channel, other.Channel) &&
                   WinEventID == other.WinEventID &&
                   string.Equals(Message, other.Message);
        }

        /// <summary>
        /// Requires the exact same runtime type, so an instance of a subclass never equals a plain
        /// WindowsEventsDataClass.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((WindowsEventsDataClass)obj);
        }

        public override int GetHashCode()
        {
            // unchecked lets the multiply-by-397 chain wrap on overflow instead of throwing under
            // a checked compilation setting; null strings and null nullable ints each contribute
            // 0.
            unchecked
            {
                var hashCode = (ProviderName != null ? ProviderName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (ProviderEventGuid != null ? ProviderEventGuid.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ Version.GetHashCode();
                hashCode = (hashCode * 397) ^ Level.GetHashCode();
                // Task is a plain int, so its value is XORed in directly as its own hash.
                hashCode = (hashCode * 397) ^ Task;
                hashCode = (hashCode * 397) ^ Opcode.GetHashCode();
                hashCode = (hashCode * 397) ^ (Keywords != null ? Keywords.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ EventRecordId.GetHashCode();
                hashCode = (hashCode * 397) ^ (CorrelationActivityId != null ? CorrelationActivityId.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ ExecutionProcessId.GetHashCode();
                hashCode = (hashCode * 397) ^ (Channel != null ? Channel.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ WinEventID.GetHashCode();
                hashCode = (hashCode * 397) ^ (Message != null ? Message.GetHashCode() : 0);
                return hashCode;
            }
        }
        #endregion
    }
}
