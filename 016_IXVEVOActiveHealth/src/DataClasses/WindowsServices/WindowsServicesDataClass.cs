/*
 * Holds one Windows service snapshot as a serializable record, with short numeric JSON keys for
 * each reported field and a timestamp kept outside the value comparison. Equality and hash cover
 * the same eleven fields, so code comparing records can tell unchanged services from changed ones
 * regardless of when they were sampled.
 */
using System;
using IXVEVO.ActiveHealth.Commons;
using IXVEVO.ActiveHealth.Commons.Interfaces;
using IXVEVO.ActiveHealth.Commons.Objects;
using IXVEVO.ActiveHealth.Commons.Objects.Attributes;
using Newtonsoft.Json;

namespace IXVEVO.ActiveHealth.DataClasses.WindowsServices
{
    [DataClassKey("7.27")]
    public class WindowsServicesDataClass : DataClass, IDetectable
    {
        public override string ClassVersion
        {
            get
            {
                return "1.0";
            }
        }

        public override DateTime DateTime { get; set; }

        /// <summary>
        /// ID is the service Name and is left out of the JSON because Name is already stored under
        /// key "2"; two records share an ID whenever their names match, even if every other field
        /// differs.
        /// </summary>
        [JsonIgnore]
        public string ID
        {
            get
            {
                return Name;
            }
        }

        /// <summary>
        /// Keys "1" to "11" are the serialized names, so a property can be renamed freely, but
        /// changing a key means values written under the old key are no longer read back.
        /// </summary>
        [JsonProperty("1")]
        public string Detected { get; set; }

        [JsonProperty("2")]
        public string Name { get; set; }

        [JsonProperty("3")]
        public string Description { get; set; }

        [JsonProperty("4")]
        public bool AcceptsStop { get; set; }

        [JsonProperty("5")]
        public string DisplayName { get; set; }

        [JsonProperty("6")]
        public string ErrorControl { get; set; }

        [JsonProperty("7")]
        public int ExitCode { get; set; }

        [JsonProperty("8")]
        public string ServiceType { get; set; }

        [JsonProperty("9")]
        public string StartMode { get; set; }

        [JsonProperty("10")]
        public string State { get; set; }

        [JsonProperty("11")]
        public string Status { get; set; }

        public override string ToString()
        {
            return ClassVersion + ", " + Detected + ", " + Name + ", " + Description + ", " + AcceptsStop + ", " + DisplayName + ", " + ErrorControl + ", " + ExitCode + ", " + ServiceType + ", " + StartMode + ", " + State + ", " + Status;
        }

        /// <summary>
        /// Compares every serialized field, strings ordinally, and ignores DateTime and
        /// ClassVersion, so two samples of an unchanged service taken at different times are equal.
        /// </summary>
        protected bool Equals(WindowsServicesDataClass other)
        {
            return string.Equals(Detected, other.Detected) && string.Equals(Name, other.Name) && string.Equals(Description, other.Description) && AcceptsStop == other.AcceptsStop && string.Equals(DisplayName, other.DisplayName) && string.Equals(ErrorControl, other.ErrorControl) && ExitCode == other.ExitCode && string.Equals(ServiceType, other.ServiceType) && string.Equals(StartMode, other.StartMode) && string.Equals(State, other.State) && string.Equals(Status, other.Status);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // An exact type match is required, so a subclass instance never equals a
            // WindowsServicesDataClass even with identical fields.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((WindowsServicesDataClass)obj);
        }

        public override int GetHashCode()
        {
            // unchecked lets the multiply by 397 wrap on overflow instead of throwing; null
            // strings contribute 0, so a record with every string null, AcceptsStop false and
            // ExitCode 0 hashes to 0.
            unchecked
            {
                int hashCode = Detected != null ? Detected.GetHashCode() : 0;
                hashCode = (hashCode * 397) ^ (Name != null ? Name.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Description != null ? Description.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ AcceptsStop.GetHashCode();
                hashCode = (hashCode * 397) ^ (DisplayName != null ? DisplayName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (ErrorControl != null ? ErrorControl.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ ExitCode;
                hashCode = (hashCode * 397) ^ (ServiceType != null ? ServiceType.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (StartMode != null ? StartMode.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (State != null ? State.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Status != null ? Status.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}
