/*
 * Holds one disk self-test result and gives it value equality, so two results with the same
 * compared fields are equal and hash alike.
 */
namespace IXVEVO.ActiveHealth.Commons.Objects
{
    public class DiskSelfTestAttributes
    {
        public int Index { get; set; }
        public string DriveSerialNumber { get; set; }
        public string DriveModel { get; set; }
        public string DriveFirmwareRevision { get; set; }
        public string DriveType { get; set; }
        public int TestType { get; set; }
        public int Status { get; set; }
        public long PowerOnHour { get; set; }
        public long Checkpoint { get; set; }
        public long FailLba { get; set; }
        public int Percent { get; set; }
        public string StatusDescription { get; set; }

        /// <summary>
        /// Compares every field except DriveModel and DriveFirmwareRevision. Strings are compared
        /// ordinally and case-sensitively, and the runtime types must match, so an instance of a
        /// derived type never equals a base one.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType()) {
                return false;
            }

            DiskSelfTestAttributes new_obj = (DiskSelfTestAttributes)obj;
            if(Index != new_obj.Index
                || DriveSerialNumber != new_obj.DriveSerialNumber
                || DriveType != new_obj.DriveType
                || TestType != new_obj.TestType
                || Status != new_obj.Status
                || PowerOnHour != new_obj.PowerOnHour
                || FailLba != new_obj.FailLba
                || StatusDescription != new_obj.StatusDescription
                || Percent != new_obj.Percent
                || Checkpoint != new_obj.Checkpoint
            ){
                return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Uses the same ten fields as Equals, so equal objects always get equal hashes. It
                // starts from 91 (13 * 7), and each step multiplies by 7 and adds the next field's
                // hash, with a null string adding 0. unchecked lets overflow wrap instead of
                // throwing.
                return (((((((((13 * 7 + Index.GetHashCode()) * 7 + (DriveSerialNumber != null ? DriveSerialNumber.GetHashCode() : 0)) * 7
                + (DriveType != null ? DriveType.GetHashCode() : 0)) * 7 + TestType.GetHashCode()) * 7 + Status.GetHashCode()) * 7
                + PowerOnHour.GetHashCode()) * 7 + FailLba.GetHashCode()) * 7 + (StatusDescription != null ? StatusDescription.GetHashCode() : 0)) * 7
                + Percent.GetHashCode()) * 7 + Checkpoint.GetHashCode();
            }
        }
    }
}
