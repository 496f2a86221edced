/*
 * Holds one Windows event as a data class with key '7.14' and class version '1.1'. Each event
 * field is a string except the nullable WinEventID. Every field carries a short numeric JSON name,
 * '1' to '12', in place of its property name. Equals and GetHashCode use the same thirteen values,
 * the twelve fields plus DateTime, so equal instances hash alike.
 */
using System;
using System.Diagnostics.Eventing.Reader;
using Newtonsoft.Json;
using IXVEVO.ActiveHealth.Commons.Objects;
using IXVEVO.ActiveHealth.Commons.Objects.Attributes;

namespace IXVEVO.ActiveHealth.DataClasses.WindowsEvents
{
    /// <summary>
    /// This DataClass represent the data extracted from the System Windows Event.
    /// </summary>
    [DataClassKey("7.14")]
    public class WindowsEventsDataClass : DataClass
    {
        /// <see cref="ClassVersion"/>
        public override string ClassVersion
        {
            get { return "1.1"; }
        }

        /// <see cref="DateTime"/>
        public override DateTime DateTime { get; set; }

        /// <see cref="ProviderName"/>
        [JsonProperty("1")]
        public string ProviderName { get; set; }
        /// <see cref="ProviderEventGuid"/>
        [JsonProperty("2")]
        public string ProviderEventGuid { get; set; }
        /// <see cref="Version"/>
        [JsonProperty("3")]
        public string Version { get; set; }
        /// <see cref="Level"/>
        [JsonProperty("4")]
        public string Level { get; set; }
        /// <see cref="Task"/>
        [JsonProperty("5")]
        public string Task { get; set; }
        /// <see cref="Opcode"/>
        [JsonProperty("6")]
        public string Opcode { get; set; }
        /// <see cref="Keywords"/>
        [JsonProperty("7")]
        public string Keywords { get; set; }
        /// <see cref="EventRecordId"/>
        [JsonProperty("8")]
        public string EventRecordId { get; set; }
        /// <see cref="CorrelationActivityId"/>
        [JsonProperty("9")]
        public string CorrelationActivityId { get; set; }
        /// <see cref="ExecutionProcessId"/>
        [JsonProperty("10")]
        public string ExecutionProcessId { get; set; }
        /// <see cref="Channel"/>
        [JsonProperty("11")]
        public string Channel { get; set; }
        /// <see cref="WinEventID"/>
        [JsonProperty("12")]
        public int? WinEventID { get; set; }

        /// <summary>
        /// Joins the twelve fields with ', ' and leaves out DateTime. Null fields, including a null
        /// WinEventID, appear as empty text because string concatenation treats null as empty.
        /// </summary>
        public override string ToString()
        {
            return ProviderName + ", " + ProviderEventGuid + ", " + Version + ", " + Level + ", " + Task + ", " + Opcode + ", " + Keywords + ", " + EventRecordId + ", " + CorrelationActivityId + ", " + ExecutionProcessId + ", " + Channel + ", " + WinEventID;
        }

        /// <see cref="Object.Equals(object)"/>
        public override bool Equals(object obj)
        {
            // Requires exactly the same runtime type, so an instance never equals an object of
            // another type, even a subclass.
            if (obj == null || this.GetType() != obj.GetType())
            {
                return false;
            }

            WindowsEventsDataClass other = (WindowsEventsDataClass)obj;
            // Strings are compared by value with ==; the fields are checked one by one, and the
            // first difference returns false.
            if (this.ProviderName != other.ProviderName)
            {
                return false;
            }

            if (this.ProviderEventGuid != other.ProviderEventGuid)
            {
                return false;
            }

            if (this.Version != other.Version)
            {
                return false;
            }

            if (this.Level != other.Level)
            {
                return false;
            }

            if (this.Task != other.Task)
            {
                return false;
            }

            if (this.Opcode != other.Opcode)
            {
                return false;
            }

            if (this.Keywords != other.Keywords)
            {
                return false;
            }

            if (this.EventRecordId != other.EventRecordId)
            {
                return false;
            }

            if (this.CorrelationActivityId != other.CorrelationActivityId)
            {
                return false;
            }

            if (this.ExecutionProcessId != other.ExecutionProcessId)
            {
                return false;
            }

            if (this.Channel != other.Channel)
            {
                return false;
            }

            // Two int? values compare equal when both are null or both hold the same number.
            if (this.WinEventID != other.WinEventID)
            {
                return false;
            }

            // DateTime equality compares ticks only, so two values with the same ticks but a
            // different Kind count as equal.
            if (this.DateTime != other.DateTime)
            {
                return false;
            }

            return true;
        }

        /// <see cref="Object.GetHashCode"/>
        public override int GetHashCode()
        {
            // Starts at 13, then for each value multiplies by 7 and adds that value's hash, with
            // null counting as 0. In the default unchecked context the arithmetic wraps on
            // overflow instead of throwing.
            int hash = 13;

            hash = (hash * 7) + (ProviderName == null ? 0 : ProviderName.GetHashCode());
            hash = (hash * 7) + (ProviderEventGuid == null ? 0 : ProviderEventGuid.GetHashCode());
            hash = (hash * 7) + (Version == null ? 0 : Version.GetHashCode());
            hash = (hash * 7) + (Level == null ? 0 : Level.GetHashCode());
            hash = (hash * 7) + (Task == null ? 0 : Task.GetHashCode());
            hash = (hash * 7) + (Opcode == null ? 0 : Opcode.GetHashCode());
            hash = (hash * 7) + (Keywords == null ? 0 : Keywords.GetHashCode());
            hash = (hash * 7) + (EventRecordId == null ? 0 : EventRecordId.GetHashCode());
            hash = (hash * 7) + (CorrelationActivityId == null ? 0 : CorrelationActivityId.GetHashCode());
            hash = (hash * 7) + (ExecutionProcessId == null ? 0 : ExecutionProcessId.GetHashCode());
            hash = (hash * 7) + (Channel == null ? 0 : Channel.GetHashCode());
            hash = (hash * 7) + (WinEventID == null ? 0 : WinEventID.GetHashCode());
            // DateTime is a value type, so it needs no null check.
            hash = (hash * 7) + DateTime.GetHashCode();
            return hash;
        }
    }
}
