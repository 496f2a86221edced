/*
 * Holds one logical disk snapshot: device ID, label, serial number, file system, size and free
 * space in MiB, compression, and encryption. Its JSON property names are numeric strings. ID
 * exposes LogicalID for IDetectable. Equality and hashing compare every content field except
 * DateTime, so two snapshots of an unchanged disk taken at different times are equal.
 */
using IXVEVO.ActiveHealth.Commons;
using IXVEVO.ActiveHealth.Commons.Interfaces;
using IXVEVO.ActiveHealth.Commons.Objects;
using IXVEVO.ActiveHealth.Commons.Objects.Attributes;
using Newtonsoft.Json;
using System;

namespace IXVEVO.ActiveHealth.DataClasses.DiskLogical
{

    /// <summary>
    /// The attribute tags this class with the key "7.10".
    /// </summary>
    [DataClassKey("7.10")]

    public class DiskLogicalDataClass : DataClass, IDetectable
    {
        public override string ClassVersion
        {
            get { return "1.2"; }
        }

        /// <summary>
        /// Excluded from Equals, GetHashCode and ToString.
        /// </summary>
        public override DateTime DateTime { get; set; }

        /// <summary>
        /// Read-only and derived from LogicalID, so a disk's identity follows its device ID.
        /// </summary>
        public string ID
        {
            get { return LogicalID; }
        }

        /// <summary>
        /// The agent reads its previous state file back with these names, so changing them would
        /// stop stored entries from deserializing into these fields.
        /// </summary>
        [JsonProperty("2")]
        public string Detected { get; set; }
        [JsonProperty("3")]
        public string LogicalID { get; set; }       //device ID
        [JsonProperty("4")]
        public string VolumeName { get; set; }
        [JsonProperty("5")]
        public string DiskSN { get; set; }          //serial number
        [JsonProperty("6")]
        public string FileSystem { get; set; }
        [JsonProperty("7")]
        public long Size { get; set; }              //disk size
        [JsonProperty("8")]
        public long FreeSpace { get; set; }         //free space on disk
        [JsonProperty("9")]
        public bool Compressed { get; set; }
        /// <summary>
        /// Nullable, although the agent always assigns true or false through VolumeIsEncrypted.
        /// </summary>
        [JsonProperty("10")]
        public bool? Encryption { get; set; }

        /// <summary>
        /// Joins the version and every field except DateTime with "; ".
        /// </summary>
        public override string ToString()
        {
            return ClassVersion + "; " + Detected + "; " + LogicalID + "; " + VolumeName + "; " + DiskSN + "; " + FileSystem + "; " + Size + "; " + FreeSpace + "; " + Compressed + "; " + Encryption;
        }

        /// <summary>
        /// Expects a non-null argument; the public override checks for null before calling it.
        /// </summary>
        protected bool Equals(DiskLogicalDataClass other)
        {
            return
                string.Equals(Detected, other.Detected) &&
                string.Equals(LogicalID, other.LogicalID) &&
                string.Equals(VolumeName, other.VolumeName) &&
                string.Equals(DiskSN, other.DiskSN) &&
                string.Equals(FileSystem, other.FileSystem) &&
                Size == other.Size &&
                FreeSpace == other.FreeSpace &&
                Compressed == other.Compressed &&
                Encryption == other.Encryption;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires an exact type match, so an instance of a subclass never equals a base
            // instance.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((DiskLogicalDataClass)obj);
        }

        public override int GetHashCode()
        {
            // Mixes the same fields that Equals compares, using multiply by 397 and XOR, and null
            // strings count as 0. Multiplications wrap on overflow in the default unchecked
            // context. A field added to Equals must also be added here.
            int hashCode = Detected != null ? Detected.GetHashCode() : 0;
            hashCode = (hashCode * 397) ^ (LogicalID != null ? LogicalID.GetHashCode() : 0);
            hashCode = (hashCode * 397) ^ (VolumeName != null ? VolumeName.GetHashCode() : 0);
            hashCode = (hashCode * 397) ^ (DiskSN != null ? DiskSN.GetHashCode() : 0);
            hashCode = (hashCode * 397) ^ (FileSystem != null ? FileSystem.GetHashCode() : 0);
            hashCode = (hashCode * 397) ^ Size.GetHashCode();
            hashCode = (hashCode * 397) ^ FreeSpace.GetHashCode();
            hashCode = (hashCode * 397) ^ Compressed.GetHashCode();
            hashCode = (hashCode * 397) ^ Encryption.GetHashCode();
            return hashCode;
        }
    }
}
