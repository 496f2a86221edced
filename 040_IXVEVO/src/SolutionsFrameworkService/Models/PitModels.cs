/*
 * Data models for the software lookup: PitArgs carries the device fields sent as query parameters,
 * and SwlsObject holds one entry from the service's JSON list, with Status and OldVersion filled
 * in locally after the installed version is compared.
 */
using System;
using System.Collections.Generic;

namespace SolutionsFrameworkService.Models
{
    /// <summary>
    /// Represents SWLS object
    /// </summary>
    public class SwlsObject
    {
        public string SoftwareId { get; set; }
        public string PID { get; set; }
        public string ProductNumber { get; set; }
        public string FriendlyName { get; set; }
        public string LC { get; set; }
        public string CC { get; set; }
        public string Type { get; set; }
        public string UpgradeCode { get; set; }
        /// <summary>
        /// When an installed version is found, this is parsed with System.Version, so it needs a
        /// dotted numeric form such as "2.1.0".
        /// </summary>
        public String Version { get; set; }
        public String MinVersion { get; set; }
        public string Function { get; set; }
        public String FtpURL { get; set; }
        public String HelpURL { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Set to "out of date", "current" or "not installed", and left empty when the installed
        /// version is newer.
        /// </summary>
        public string Status { get; set; }
        public string OldVersion { get; set; }

    }

    public class PitArgs
    {
        public String ProductNumber { get; set; }
        public String FriendlyName { get; set; }
        public String Client { get; set; }
        public String LC { get; set; }
        public String CC { get; set; }
        public String PID { get; set; }
        public String OS { get; set; }

        public List<SwlsObject> SwslResult { get; set; }

        /// <summary>
        /// Gets  the key representing this host by this args.
        /// </summary>
        /// <returns>String</returns>
        public string GetKey()
        {
            // SwslResult is not part of the key; for example, ProductNumber "A1" with every other
            // field empty gives ".A1......".
            return String.Format(".{0}.{1}.{2}.{3}.{4}.{5}.{6}", ProductNumber, FriendlyName, LC, CC, PID, OS, Client);
        }
    }
}
