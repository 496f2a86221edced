using IXVEVO.SUDFClient.ScanResult;
using System;

namespace IXVEVO.SUDFClient.Model
{
    /// <summary>
    /// Common base for update results. Equals and GetHashCode define the duplicate rule used by
    /// Distinct in the detect task.
    /// </summary>
    public class SwlsObject : IScanResult
    {

        /// <summary>
        /// IXVEVO software Id 
        /// </summary>
        public string SoftwareId { get; set; }

        /// <summary>
        /// Product ID
        /// </summary>
        public string PID { get; set; }

        /// <summary>
        /// Product SKU number
        /// </summary>
        public string ProductNumber { get; set; }

        /// <summary>
        /// Printer model name
        /// </summary>
        public string FriendlyName { get; set; }
        /// <summary>
        /// Response Language Code
        /// </summary>
        public string LC { get; set; }

        /// <summary>
        /// Response Country Code
        /// </summary>
        public string CC { get; set; }

        /// <summary>
        /// Update info type: firmware, Branding, IA
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Upgrade code
        /// </summary>
        public string UpgradeCode { get; set; }

        /// <summary>
        /// Upgrade version
        /// </summary>
        public string Version { get; set; }

        public string MinVersion { get; set; }

        /// <summary>
        /// Function: Product, Web.
        /// </summary>
        public string Function { get; set; }

        /// <summary>
        /// In case the updates are saved somewhere in a IXVEVO servers, the URL of the file
        /// </summary>
        public string FtpURL { get; set; }
        /// <summary>
        /// URL opening a web indicating how to manually install the update
        /// </summary>
        public string HelpURL { get; set; }

        /// <summary>
        /// Update method install
        /// </summary>
        public string Title { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// Indicate the update status
        /// not installed //The update should be installed.
        /// obsolete//The update is already installed and should not be installed.
        /// newer//The update is not applicable and should not be installed.
        /// not applicable//The update is not applicable and should not be installed.
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// OldVersion of this update
        /// </summary>
        public string OldVersion { get; set; }

        /// <summary>
        /// All listed base fields, Status and OldVersion included, must match for two items to be
        /// equal. Fields declared in subclasses are ignored.
        /// </summary>
        public override bool Equals(object obj)
        {
            SwlsObject swlsObj = obj as SwlsObject;
            if (swlsObj != null &&
                swlsObj.SoftwareId == this.SoftwareId &&
                swlsObj.PID == this.PID &&
                swlsObj.ProductNumber == this.ProductNumber &&
                swlsObj.FriendlyName == this.FriendlyName &&
                swlsObj.LC == this.LC &&
                swlsObj.CC == this.CC &&
                swlsObj.Type == this.Type &&
                swlsObj.UpgradeCode == this.UpgradeCode &&
                swlsObj.Version == this.Version &&
                swlsObj.MinVersion == this.MinVersion &&
                swlsObj.Function == this.Function &&
                swlsObj.FtpURL == this.FtpURL &&
                swlsObj.HelpURL == this.HelpURL &&
                swlsObj.Title == this.Title &&
                swlsObj.Description == this.Description &&
                swlsObj.Status == this.Status &&
                swlsObj.OldVersion == this.OldVersion
                )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The hash uses a subset of the fields that Equals compares. Equal objects therefore
        /// always hash equal, and unequal ones may collide. Any field added here must also be
        /// compared in Equals.
        /// </summary>
        public override int GetHashCode()
        {
            string hashStr = string.Format("{0}•{1}•{2}•{3}•{4}•{5}•{6}",
                SoftwareId, ProductNumber, LC, CC, UpgradeCode, FtpURL, Title);
            return hashStr.GetHashCode();
        }
    }
}
