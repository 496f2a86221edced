/*
 * Defines the stored record for one battery reading, with each serialized property mapped to a
 * short numeric JSON key. Value equality and the hash cover the same set of fields, and DateTime,
 * ID and ClassVersion are not part of it, so two readings that differ only in collection time
 * compare equal and hash alike.
 */
using System;
using IXVEVO.ActiveHealth.Commons;
using IXVEVO.ActiveHealth.Commons.Interfaces;
using IXVEVO.ActiveHealth.Commons.Json;
using IXVEVO.ActiveHealth.Commons.Objects;
using IXVEVO.ActiveHealth.Commons.Objects.Attributes;
using Newtonsoft.Json;

namespace IXVEVO.ActiveHealth.DataClasses.Battery
{
    [DataClassKey("7.2")]
    public class BatteryDataClass : DataClass, IDetectable
    {
        /// <summary>
        /// ID is the serial number, so a record with a null SerialNumber has a null ID.
        /// </summary>
        public string ID => SerialNumber;
        public override string ClassVersion => "1.3";
        /// <summary>
        /// Excluded from Equals and GetHashCode, so identical readings taken at different times are
        /// equal.
        /// </summary>
        public override DateTime DateTime { get; set; }

        /// <summary>
        /// The JSON keys run from "2" to "28" in declaration order, and renaming one means values
        /// saved under the old key are no longer read into that property. Detected takes part in
        /// equality, so a stored copy marked "missing" never equals a fresh "detected" record with
        /// the same readings.
        /// </summary>
        [JsonProperty("2")]
        public string Detected { get; set; }
        //System properties
        [JsonProperty("3")]
        public int SystemSupported { get; set; }
        [JsonProperty("4")]
        public int InstalledCount { get; set; }
        [JsonProperty("5")]
        public string BatteryInstance { get; set; }
        [JsonProperty("6")]
        public int TestResult { get; set; }
        [JsonProperty("7")]
        public string TestVersion { get; set; }
        //Battery CYB properties
        [JsonProperty("8")]
        public int DesignCapacity { get; set; }
        [JsonProperty("9")]
        public int FullChargeCapacity { get; set; }
        [JsonProperty("10")]
        public int RemainingCapacity { get; set; }
        [JsonProperty("11")]
        public int MaxError { get; set; }
        [JsonProperty("12")]
        public int CycleCount { get; set; }
        [JsonProperty("13")]
        public int Temperature { get; set; }
        [JsonProperty("14")]
        public int Voltage { get; set; }
        [JsonProperty("15")]
        public int Current { get; set; }
        [JsonProperty("16")]
        public int DesignVoltage { get; set; }
        [JsonProperty("17")]
        public int StatusRegister { get; set; }
        [JsonProperty("18")]
        public int CellVoltage1 { get; set; }
        [JsonProperty("19")]
        public int CellVoltage2 { get; set; }
        [JsonProperty("20")]
        public int CellVoltage3 { get; set; }
        [JsonProperty("21")]
        public int CellVoltage4 { get; set; }
        [JsonProperty("22")]
        public string SerialNumber { get; set; }
        [JsonProperty("23")]
        public string Manufacturer { get; set; }
        //CT number
        [JsonProperty("24")]
        public string CTNumber { get; set; }
        [JsonProperty("25")]
        public string CTAssembly { get; set; }
        [JsonProperty("26")]
        public string CTRevision { get; set; }
        [JsonProperty("27")]
        public string CTSupplier { get; set; }
        /// <summary>
        /// The only property with its own converter, ActiveHealthDateTimeConverter, for its JSON
        /// form.
        /// </summary>
        [JsonProperty("28")]
        [JsonConverter(typeof(ActiveHealthDateTimeConverter))]
        public DateTime CTMfgWeek { get; set; }


        /// <summary>
        /// Compares all 27 JSON-mapped properties, using ordinal comparison for strings, where two
        /// null strings count as equal. Protected, so outside callers reach it only through
        /// Equals(object), which has already ruled out null and a different type.
        /// </summary>
        protected bool Equals(BatteryDataClass other)
        {
            return
                string.Equals(Detected, other.Detected) &&
                SystemSupported == other.SystemSupported &&
                InstalledCount == other.InstalledCount &&
                string.Equals(BatteryInstance, other.BatteryInstance) &&
                TestResult == other.TestResult &&
                string.Equals(TestVersion, other.TestVersion) &&
                DesignCapacity == other.DesignCapacity &&
                FullChargeCapacity == other.FullChargeCapacity &&
                RemainingCapacity == other.RemainingCapacity &&
                MaxError == other.MaxError &&
                CycleCount == other.CycleCount &&
                Temperature == other.Temperature &&
                Voltage == other.Voltage &&
                Current == other.Current &&
                DesignVoltage == other.DesignVoltage &&
                StatusRegister == other.StatusRegister &&
                CellVoltage1 == other.CellVoltage1 &&
                CellVoltage2 == other.CellVoltage2 &&
                CellVoltage3 == other.CellVoltage3 &&
                CellVoltage4 == other.CellVoltage4 &&
                string.Equals(SerialNumber, other.SerialNumber) &&
                string.Equals(Manufacturer, other.Manufacturer) &&
                string.Equals(CTNumber, other.CTNumber) &&
                string.Equals(CTAssembly, other.CTAssembly) &&
                string.Equals(CTRevision, other.CTRevision) &&
                string.Equals(CTSupplier, other.CTSupplier) &&
                CTMfgWeek.Equals(other.CTMfgWeek);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Needs an exact runtime type match, so an instance of a subclass never equals a
            // BatteryDataClass with the same values, and the result is the same in both
            // directions.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((BatteryDataClass)obj);
        }

        /// <summary>
        /// Folds the same 27 fields as Equals, in the same order, by multiplying by 397 and XORing
        /// in each value, with null strings adding 0. Example: Detected null gives 0,
        /// SystemSupported 1 gives (0 * 397) ^ 1 = 1, then InstalledCount 2 gives (1 * 397) ^ 2 =
        /// 399. unchecked lets the multiplication wrap on overflow instead of throwing in a checked
        /// build.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = (Detected != null ? Detected.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ SystemSupported;
                hashCode = (hashCode * 397) ^ InstalledCount;
                hashCode = (hashCode * 397) ^ (BatteryInstance != null ? BatteryInstance.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ TestResult;
                hashCode = (hashCode * 397) ^ (TestVersion != null ? TestVersion.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ DesignCapacity;
                hashCode = (hashCode * 397) ^ FullChargeCapacity;
                hashCode = (hashCode * 397) ^ RemainingCapacity;
                hashCode = (hashCode * 397) ^ MaxError;
                hashCode = (hashCode * 397) ^ CycleCount;
                hashCode = (hashCode * 397) ^ Temperature;
                hashCode = (hashCode * 397) ^ Voltage;
                hashCode = (hashCode * 397) ^ Current;
                hashCode = (hashCode * 397) ^ DesignVoltage;
                hashCode = (hashCode * 397) ^ StatusRegister;
                hashCode = (hashCode * 397) ^ CellVoltage1;
                hashCode = (hashCode * 397) ^ CellVoltage2;
                hashCode = (hashCode * 397) ^ CellVoltage3;
                hashCode = (hashCode * 397) ^ CellVoltage4;
                hashCode = (hashCode * 397) ^ (SerialNumber != null ? SerialNumber.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Manufacturer != null ? Manufacturer.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (CTNumber != null ? CTNumber.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (CTAssembly != null ? CTAssembly.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (CTRevision != null ? CTRevision.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (CTSupplier != null ? CTSupplier.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ CTMfgWeek.GetHashCode();
                return hashCode;
            }
        }
    }
}
