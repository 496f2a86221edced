using IXVEVO.SUDFClient.ScanResult;
using System;

namespace IXVEVO.SUDFClient.Model
{
    /// <summary>
    /// Printer update item built from PrinterUpdate. None of the extra fields here take part in
    /// equality, so items differing only in these are treated as duplicates.
    /// </summary>
    public class SUDFPrinterUpdate: SwlsObject
    {
        /// <summary>
        /// Set from the response ModelName; the inherited FriendlyName is left empty.
        /// </summary>
        public string ModelName { get; set; }

        /// <summary>
        /// Upgrade code
        /// </summary>
        public string Identifier { get; set; }

        /// <summary>
        /// Identifier type: upgrade_Code
        /// </summary>
        public string IdentifierType { get; set; }

        public bool VersionAsText { get; set; }

        public int FileSize { get; set; }


        public int LegacyOsId { get; set; }

        /// <summary>
        /// True if the software has been digitally signed by IXVEVO
        /// </summary>

        public bool ExternalySigned { get; set; }

        public string[] OSDetail { get; set; }


        /// <summary>
        /// IXVEVO Software Type
        /// </summary>
        public string SoarSoftwareType { get; set; }

        /// <summary>
        /// Software sub type
        /// </summary>
        public string SoarSoftwareSubType { get; set; }

        /// <summary>
        /// Command line used to install the software
        /// </summary>
        public string InstallCmd { get; set; }
        public string SilentInstallCmd { get; set; }

        /// <summary>
        /// True to install the software without asking the user
        /// </summary>
        public bool AutoInstall { get; set; }

        /// <summary>
        /// Can be Z-ip
        /// </summary>
        public string CompressionType { get; set; }
    }
}
