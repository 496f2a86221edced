/*
 * Holds one video adapter's WMI readings as a DataClass that is also IDetectable, with ID taken
 * from AdapterDeviceID. Properties are serialized under short numeric JSON keys. ToString gives a
 * field-by-field log line. Equals and GetHashCode compare the same twelve serialized fields and
 * leave out DateTime, so two readings of an unchanged adapter taken at different times compare
 * equal.
 */
using System;
using IXVEVO.ActiveHealth.Commons;
using IXVEVO.ActiveHealth.Commons.Interfaces;
using IXVEVO.ActiveHealth.Commons.Objects;
using IXVEVO.ActiveHealth.Commons.Objects.Attributes;
using Newtonsoft.Json;

namespace IXVEVO.ActiveHealth.DataClasses.Graphics
{
    [DataClassKey("7.9")]
    public class GraphicsDataClass : DataClass, IDetectable
    {
        public override string ClassVersion => "1.0";

        public override DateTime DateTime { get; set; }

        /// <summary>
        /// Identity for IDetectable comes from the WMI DeviceID, so two adapters with the same
        /// DeviceID share an ID.
        /// </summary>
        public string ID => AdapterDeviceID;

        /// <summary>
        /// The JSON keys are the stored names, so renaming a property is harmless, but changing a
        /// key number stops existing state files from filling that property.
        /// </summary>
        [JsonProperty("1")]
        public string Detected { get; set; }

        /// <summary>
        /// Whole MiB, as computed by the agent.
        /// </summary>
        [JsonProperty("2")]
        public int AdapterRAM { get; set; }

        [JsonProperty("3")]
        public int Availability { get; set; }

        [JsonProperty("4")]
        public int ConfigError { get; set; }

        [JsonProperty("5")]
        public bool UserConfig { get; set; }

        [JsonProperty("6")]
        public string CurrentResolution { get; set; }

        [JsonProperty("7")]
        public long CurrentRefreshRate { get; set; }

        [JsonProperty("8")]
        public string AdapterName { get; set; }

        [JsonProperty("9")]
        public string DriverVersion { get; set; }

        [JsonProperty("10")]
        public string AdapterStatus { get; set; }

        [JsonProperty("11")]
        public string AdapterDeviceID { get; set; }

        [JsonProperty("12")]
        public bool IsAeroEnabled { get; set; }

        /// <summary>
        /// Used in the agent's debug log. DateTime is not included.
        /// </summary>
        public override string ToString()
        {
            return $"{nameof(Detected)} = {Detected}; {nameof(AdapterRAM)} = {AdapterRAM}; {nameof(Availability)} = {Availability}; {nameof(ConfigError)} = {ConfigError}; {nameof(UserConfig)} = {UserConfig}; {nameof(CurrentResolution)} = {CurrentResolution}; {nameof(CurrentRefreshRate)} = {CurrentRefreshRate}; {nameof(AdapterName)} = {AdapterName}; {nameof(DriverVersion)} = {DriverVersion}; {nameof(AdapterStatus)} = {AdapterStatus}; {nameof(AdapterDeviceID)} = {AdapterDeviceID}; {nameof(IsAeroEnabled)} = {IsAeroEnabled}";
        }

        /// <summary>
        /// Compares field by field with string.Equals, so two null strings count as equal. DateTime
        /// and ClassVersion are not part of the comparison.
        /// </summary>
        protected bool Equals(GraphicsDataClass other)
        {
            return string.Equals(Detected, other.Detected) && AdapterRAM == other.AdapterRAM && Availability == other.Availability && ConfigError == other.ConfigError && UserConfig == other.UserConfig && string.Equals(CurrentResolution, other.CurrentResolution) && CurrentRefreshRate == other.CurrentRefreshRate && string.Equals(AdapterName, other.AdapterName) && string.Equals(DriverVersion, other.DriverVersion) && string.Equals(AdapterStatus, other.AdapterStatus) && string.Equals(AdapterDeviceID, other.AdapterDeviceID) && IsAeroEnabled == other.IsAeroEnabled;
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
            // The exact-type check means an instance of a subclass never equals a
            // GraphicsDataClass, even with the same field values.
            return obj.GetType() == GetType() && Equals((GraphicsDataClass)obj);
        }

        /// <summary>
        /// Hashes the same fields Equals compares, so equal objects get equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            // Multiplying by 397 and XOR-ing each field mixes field order into the result.
            // Unchecked lets the product wrap instead of throwing on overflow.
            unchecked
            {
                // Null strings contribute 0, matching Equals treating two nulls as equal.
                var hashCode = Detected != null ? Detected.GetHashCode() : 0;
                hashCode = (hashCode * 397) ^ AdapterRAM;
                hashCode = (hashCode * 397) ^ Availability;
                hashCode = (hashCode * 397) ^ ConfigError;
                hashCode = (hashCode * 397) ^ UserConfig.GetHashCode();
                hashCode = (hashCode * 397) ^ (CurrentResolution != null ? CurrentResolution.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ CurrentRefreshRate.GetHashCode();
                hashCode = (hashCode * 397) ^ (AdapterName != null ? AdapterName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (DriverVersion != null ? DriverVersion.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (AdapterStatus != null ? AdapterStatus.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (AdapterDeviceID != null ? AdapterDeviceID.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ IsAeroEnabled.GetHashCode();
                return hashCode;
            }
        }
    }
}
