/*
 * Holds one Plug and Play device record, serialized to JSON under the short property names "2"
 * through "7". Its ID is the PnP device ID and is not serialized. Equals and GetHashCode use the
 * six string fields but not DateTime, so two scans of an unchanged device compare equal whatever
 * their timestamps.
 */
using IXVEVO.ActiveHealth.Commons;
using IXVEVO.ActiveHealth.Commons.Objects;
using IXVEVO.ActiveHealth.Commons.Objects.Attributes;
using Newtonsoft.Json;
using System;

namespace IXVEVO.ActiveHealth.DataClasses.PnPDevice
{
    [DataClassKey("7.3")]
    public class PnPDeviceDataClass : DataClass, IDetectable
    {
        [JsonIgnore]
        public string ID { get { return this.DevicePnPID; } }

        public override DateTime DateTime { get; set; }

        /// <summary>
        /// The version is a constant and appears first in ToString output.
        /// </summary>
        public override string ClassVersion { get { return "1.2"; } }

        [JsonProperty("2")]
        public string Detected { get; set; }

        [JsonProperty("3")]
        public string DeviceName { get; set; }

        [JsonProperty("4")]
        public string DevicePnPID { get; set; }

        [JsonProperty("5")]
        public string DeviceService { get; set; }

        [JsonProperty("6")]
        public string DeviceConfigurationError { get; set; }

        [JsonProperty("7")]
        public string DeviceStatus { get; set; }

        /// <summary>
        /// Joins the version and the six fields with "; ", and a null field shows as empty text.
        /// </summary>
        public override string ToString()
        {
            return ClassVersion + "; " + Detected + 
                                "; " + DeviceName +
                                "; " + DevicePnPID +
                                "; " + DeviceService +
                                "; " + DeviceConfigurationError +
                                "; " + DeviceStatus;
        }

        /// <summary>
        /// The exact runtime type must match, so an instance of a subclass never equals a
        /// PnPDeviceDataClass. String fields compare ordinally, and two nulls count as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || this.GetType() != obj.GetType())
                return false;

            PnPDeviceDataClass other = (PnPDeviceDataClass)obj;

            if (this.Detected != other.Detected)
                return false;

            if (this.DeviceName != other.DeviceName)
                return false;

            if (this.DevicePnPID != other.DevicePnPID)
                return false;

            if (this.DeviceService != other.DeviceService)
                return false;

            if (this.DeviceConfigurationError != other.DeviceConfigurationError)
                return false;

            if (this.DeviceStatus != other.DeviceStatus)
                return false;

            return true;
        }

        /// <summary>
        /// Uses the same six fields as Equals, which keeps equal objects at equal hashes. Each null
        /// field adds 0, so all-null fields give 13·7⁶ = 1529437. Larger values wrap on overflow in
        /// the default unchecked context.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 13;
            var prime = 7;

            hash = (hash * prime) + (this.Detected == null ? 0 : this.Detected.GetHashCode());
            hash = (hash * prime) + (this.DeviceName == null ? 0 : this.DeviceName.GetHashCode());
            hash = (hash * prime) + (this.DevicePnPID == null ? 0 : this.DevicePnPID.GetHashCode());
            hash = (hash * prime) + (this.DeviceService == null ? 0 : this.DeviceService.GetHashCode());
            hash = (hash * prime) + (this.DeviceConfigurationError == null ? 0 : this.DeviceConfigurationError.GetHashCode());
            hash = (hash * prime) + (this.DeviceStatus == null ? 0 : this.DeviceStatus.GetHashCode());

            return hash;
        }
    }
}
