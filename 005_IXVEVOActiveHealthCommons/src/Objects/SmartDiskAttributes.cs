namespace IXVEVO.ActiveHealth.Commons.Objects
{
    /// <summary>
    /// One SMART attribute of one disk, as the disk check tool reports it.
    /// </summary>
    public class SmartDiskAttributes
    {
        public int Index { get; set; }
        public string DriveSerialNumber { get; set; }
        public string DriveType { get; set; }
        public int AttributeID { get; set; }
        public long AttributeRawHi { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as SmartDiskAttributes;
            return other != null && Index == other.Index && DriveSerialNumber == other.DriveSerialNumber
                && DriveType == other.DriveType && AttributeID == other.AttributeID && AttributeRawHi == other.AttributeRawHi;
        }

        public override int GetHashCode()
        {
            return Index ^ AttributeID << 8 ^ (DriveSerialNumber ?? "").GetHashCode();
        }
    }
}
