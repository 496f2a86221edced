using IXVEVO.ActiveHealth.Commons;
using IXVEVO.ActiveHealth.Commons.Objects;
using IXVEVO.ActiveHealth.Commons.Objects.Attributes;
using Newtonsoft.Json;
using System;

namespace IXVEVO.ActiveHealth.DataClasses.MemoryPhysical
{
    /// <summary>
    /// Key under which this data class is registered; the JSON property names "1" to "14" below are
    /// its compact wire fields, so renumbering them breaks reading of stored state.
    /// </summary>
    [DataClassKey("7.16")]
    public class MemoryPhysicalDataClass : DataClass, IDetectable
    {
        /// <summary>
        /// DataClass version
        /// </summary>
        public override string ClassVersion
        {
            get
            {
                // Version of the serialized shape; bump it together with any change to the
                // numbered JSON fields.
                return "1.1";
            }
        }

        /// <summary>
        /// Time of the measurement
        /// </summary>
        public override DateTime DateTime { get; set; }

        /// <summary>
        /// Detects ID corresponding to primary key used in database
        /// </summary>
        public string ID { get { return MemorySn; } }

        /// <summary>
        /// Memory Bank this device is Populated
        /// </summary>
        [JsonProperty("1")]
        public string BankLabel { get; set; }

        /// <summary>
        /// Capacity of this physical memory inMB        
        /// </summary>
        [JsonProperty("2")]
        public ulong Capacity { get; set; }

        /// <summary>
        /// Data width in bits
        /// </summary>
        [JsonProperty("3")]
        public UInt16 DataWidth { get; set; }

        /// <summary>
        /// Name of the slot the memory module is attached to        
        /// </summary>
        [JsonProperty("4")]
        public string DeviceLocator { get; set; }

        /// <summary>
        /// Shape of the physical memory device
        /// </summary>
        [JsonProperty("5")]
        public UInt16 FormFactor { get; set; }

        /// <summary>
        /// Manufacturer of memory module
        /// </summary>
        [JsonProperty("6")]
        public string Manufacturer { get; set; }

        /// <summary>
        /// Type of physical memory
        /// </summary>
        [JsonProperty("7")]
        public UInt16 MemoryType { get; set; }

        /// <summary>
        /// Memory stick part number        
        /// </summary>
        [JsonProperty("8")]
        public string PartNumber { get; set; }

        /// <summary>
        /// Physical-position information of this memory module within a row 
        /// </summary>
        [JsonProperty("9")]
        public UInt32 PositionInRow { get; set; }

        /// <summary>
        /// Serial Number of Memory module
        /// </summary>
        [JsonProperty("10")]
        public string MemorySn { get; set; }

        /// <summary>
        /// Speed of memory stick
        /// </summary>
        [JsonProperty("11")]
        public UInt32 Speed { get; set; }

        /// <summary>
        /// Total width in bits, including check bits
        /// </summary>
        [JsonProperty("12")]
        public UInt16 TotalWidth { get; set; }

        /// <summary>
        /// Detailed memory type
        /// </summary>
        [JsonProperty("13")]
        public UInt16 TypeDetail { get; set; }
        
        /// <summary>
        /// Holds "detected" for modules read from WMI in this run; the agent also treats "missing"
        /// as a marker for modules no longer reported.
        /// </summary>
        [JsonProperty("14")]
        public string Detected { get; set; }

        /// <summary>
        /// Tests if the given object is equal to this one
        /// </summary>
        /// <remarks>
        /// Note that we'll silently ignore the timestamp.
        /// </remarks>
        /// <param name="obj">Object to compare to</param>
        /// <returns>True if objects are equal by their standards, False otherwise</returns>
        public override bool Equals(object obj)
        {
            // Exact type match, so a subclass instance never equals a base instance even with
            // identical fields.
            if (obj == null || this.GetType() != obj.GetType())
            {
                return false;
            }
            MemoryPhysicalDataClass other = (MemoryPhysicalDataClass)obj;
            // Serial number goes first because it is also the ID, so records for different modules
            // fail fast.
            if (this.MemorySn != other.MemorySn)
            {
                return false;
            }
            if (this.MemoryType != other.MemoryType)
            {
                return false;
            }
            if (this.BankLabel != other.BankLabel)
            {
                return false;
            }
            if (this.Capacity != other.Capacity)
            {
                return false;
            }
            if (this.DataWidth != other.DataWidth)
            {
                return false;
            }
            if (this.DeviceLocator != other.DeviceLocator)
            {
                return false;
            }
            if (this.FormFactor != other.FormFactor)
            {
                return false;
            }
            if (this.Manufacturer != other.Manufacturer)
            {
                return false;
            }
            if (this.PartNumber != other.PartNumber)
            {
                return false;
            }
            if (this.PositionInRow != other.PositionInRow)
            {
                return false;
            }
            if (this.Speed != other.Speed)
            {
                return false;
            }
            if (this.TotalWidth != other.TotalWidth)
            {
                return false;
            }
            if (this.TypeDetail != other.TypeDetail)
            {
                return false;
            }
            // Detected takes part in equality, so a module changing between "detected" and
            // "missing" counts as a change even when its hardware fields match.
            if (this.Detected != other.Detected)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Hashcode is generated using prime number multiplication
        /// </summary>
        /// <remarks>
        /// HashCode is a numeric representation of the DataClass object.
        /// It is used to detect any changes made in the DataClass object.
        /// A non-null value of HashCode represents unique identity for a given DataClass object
        /// </remarks>
        public override int GetHashCode()
        {
            // Uses the same fields as Equals and leaves out DateTime, so equal records hash
            // equally even when measured at different times.
            int hash = 13;
            // Throws if MemorySn is null; the same holds for BankLabel, DeviceLocator,
            // Manufacturer, PartNumber and Detected below.
            hash = (hash * 7) + MemorySn.GetHashCode();
            hash = (hash * 7) + MemoryType.GetHashCode();
            hash = (hash * 7) + BankLabel.GetHashCode();
            hash = (hash * 7) + Capacity.GetHashCode();
            hash = (hash * 7) + DataWidth.GetHashCode();
            hash = (hash * 7) + DeviceLocator.GetHashCode();
            hash = (hash * 7) + FormFactor.GetHashCode();
            hash = (hash * 7) + Manufacturer.GetHashCode();
            hash = (hash * 7) + PartNumber.GetHashCode();
            hash = (hash * 7) + PositionInRow.GetHashCode();
            hash = (hash * 7) + Speed.GetHashCode();
            hash = (hash * 7) + TotalWidth.GetHashCode();
            hash = (hash * 7) + TypeDetail.GetHashCode();
            hash = (hash * 7) + Detected.GetHashCode();
            // Arithmetic is unchecked by default, so the repeated multiply by 7 wraps around on
            // overflow instead of throwing.
            return hash;
        }

    }

}
