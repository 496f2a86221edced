/*
 * Holds one physical disk's inventory record as written to the agent state file and passed to
 * collectors, using short numeric JSON keys instead of property names. Equality and hashing cover
 * every stored field except DateTime. A disk collected again with unchanged values therefore
 * compares equal to its stored copy, whenever each was read.
 */
using IXVEVO.ActiveHealth.Commons;
using IXVEVO.ActiveHealth.Commons.Objects;
using IXVEVO.ActiveHealth.Commons.Objects.Attributes;
using System;
using Newtonsoft.Json;

namespace IXVEVO.ActiveHealth.DataClasses.DiskPhysical
{
    [DataClassKey("7.11")]
    public class DiskPhysicalDataClass : DataClass, IDetectable
    {
        /// <summary>
        /// Exposes Name as the identity required by IDetectable.
        /// </summary>
        public string ID => Name;

        public override string ClassVersion => "1.2";
        public override DateTime DateTime { get; set; }

        /// <summary>
        /// Values are stored under these numeric keys, so renaming a property keeps older state
        /// files readable, but changing a key number leaves that value unread from them.
        /// </summary>
        [JsonProperty("2")]
        public string Detected { get; set; }
        [JsonProperty("3")]
        public string Name { get; set; }
        [JsonProperty("4")]
        public string Manufacturer { get; set; }
        [JsonProperty("5")]
        public string Model { get; set; }
        /// <summary>
        /// Size in mebibytes, as computed by integer division in the agent.
        /// </summary>
        [JsonProperty("6")]
        public long Size { get; set; }
        /// <summary>
        /// Filled from SMART data, not WMI; null when no SMART entry matched the disk index.
        /// </summary>
        [JsonProperty("7")]
        public string DriveSN { get; set; }
        [JsonProperty("8")]
        public int Index { get; set; }
        [JsonProperty("9")]
        public string FirmwareRevision { get; set; }
        /// <summary>
        /// Drive type from SMART data; null when no SMART entry matched.
        /// </summary>
        [JsonProperty("10")]
        public string Type { get; set; }
        [JsonProperty("11")]
        public string InterfaceType { get; set; }
        [JsonProperty("12")]
        public string DriveStatus { get; set; }
        [JsonProperty("13")]
        public int Partitions { get; set; }
        [JsonProperty("14")]
        public int SectorsPerTrack { get; set; }
        [JsonProperty("15")]
        public long TotalCylinders { get; set; }
        [JsonProperty("16")]
        public int TotalHeads { get; set; }
        [JsonProperty("17")]
        public long TotalSectors { get; set; }
        [JsonProperty("18")]
        public long TotalTracks { get; set; }
        [JsonProperty("19")]
        public int TracksPerCylinder { get; set; }
        /// <summary>
        /// Includes only the version, detection state, name, vendor, model and size, not serial or
        /// geometry.
        /// </summary>
        public override string ToString()
        {
            return ClassVersion + "; " + Detected + "; " + Name + "; " + Manufacturer + "; " + Model + "; " + Size + "; ";
        }


        /// <summary>
        /// Checks for equality, but not <c>DateTime</c>.
        /// </summary>
        /// <param name="obj">Object to compare with.</param>
        /// <returns><see langword="true"/> if all fields are equal, <c>false</c> otherwise.</returns>
        public override bool Equals(Object obj)
        {
            // An exact runtime type match is required, so an instance of a derived type never
            // equals a base instance.
            if (obj == null || this.GetType() != obj.GetType()) return false;

            DiskPhysicalDataClass other = (DiskPhysicalDataClass)obj;

            // String fields compare by value with ==, and null equals only null.
            if (this.Detected != other.Detected) return false;
            if (this.Name != other.Name) return false;
            if (this.Manufacturer != other.Manufacturer) return false;
            if (this.Model != other.Model) return false;
            if (this.Size != other.Size) return false;
            if (this.DriveSN != other.DriveSN) return false;
            if (this.Index != other.Index) return false;
            if (this.FirmwareRevision != other.FirmwareRevision) return false;
            if (this.Type != other.Type) return false;
            if (this.InterfaceType != other.InterfaceType) return false;
            if (this.DriveStatus != other.DriveStatus) return false;
            if (this.Partitions != other.Partitions) return false;
            if (this.SectorsPerTrack != other.SectorsPerTrack) return false;
            if (this.TotalCylinders != other.TotalCylinders) return false;
            if (this.TotalHeads != other.TotalHeads) return false;
            if (this.TotalSectors != other.TotalSectors) return false;
            if (this.TotalTracks != other.TotalTracks) return false;
            if (this.TracksPerCylinder != other.TracksPerCylinder) return false;

            // DateTime is not compared, so two reads of an unchanged disk at different times are
            // equal.
            return true;
        }

        public override int GetHashCode()
        {
            // Folds the same fields as Equals, so equal objects hash equally. Null strings add 0,
            // and overflow wraps in the default unchecked context. Example: if Detected hashes to
            // 5, the first step gives 13 * 7 + 5 = 96.
            int result = 13;
            result = result * 7 + (Detected?.GetHashCode() ?? 0);
            result = result * 7 + (Name?.GetHashCode() ?? 0);
            result = result * 7 + (Manufacturer?.GetHashCode() ?? 0);
            result = result * 7 + (Model?.GetHashCode() ?? 0);
            result = result * 7 + Size.GetHashCode();
            result = result * 7 + (DriveSN?.GetHashCode() ?? 0);
            result = result * 7 + Index.GetHashCode();
            result = result * 7 + (FirmwareRevision?.GetHashCode() ?? 0);
            result = result * 7 + (Type?.GetHashCode() ?? 0);
            result = result * 7 + (InterfaceType?.GetHashCode() ?? 0);
            result = result * 7 + (DriveStatus?.GetHashCode() ?? 0);
            result = result * 7 + Partitions.GetHashCode();
            result = result * 7 + SectorsPerTrack.GetHashCode();
            result = result * 7 + TotalCylinders.GetHashCode();
            result = result * 7 + TotalHeads.GetHashCode();
            result = result * 7 + TotalSectors.GetHashCode();
            result = result * 7 + TotalTracks.GetHashCode();
            result = result * 7 + TracksPerCylinder.GetHashCode();

            return result;
        }
    }
}
