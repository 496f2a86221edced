using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace IXVEVO.SUDFClient.Model
{
    /// <summary>
    /// Parsed from the cached file by the detect task and from the web response by the download
    /// task. A non-empty FaultItemList marks a service error.
    /// </summary>
    [DataContract]
    public class GetPrinterUpdatesResponse
    {
        [DataMember(Name = "Sequence")]
        // <summary>
        /// SUDF transfer sequences
        /// </summary>
        public int Sequence { get; set; }

        // <summary>
        /// Info about SWLS cloud service call
        /// </summary>
        [DataMember(Name = "PrinterUpdates")]
        public List<PrinterUpdate> PrinterUpdates { get; set; }

        [DataMember(Name = "FaultItemList")]
        public List<FaultResponse> FaultItemList { get; set; }

    }

    /// <summary>
    /// This class has no DataContract attribute; only the parent type carries one.
    /// </summary>
    public class PrinterUpdate
    {
        /// <summary>
        /// IXVEVO software Id 
        /// </summary>
        [DataMember(Name = "SoftwareId")]
        public string SoftwareId { get; set; }

        /// <summary>
        /// Product SKU number
        /// </summary>
        [DataMember(Name = "ProductNumber")]
        public string ProductNumber { get; set; }
        /// <summary>
        /// Product ID
        /// </summary>
        [DataMember(Name = "PID")]
        public string[] PID { get; set; }

        /// <summary>
        /// Printer model name
        /// </summary>
        [DataMember(Name = "ModelName")]
        public string ModelName { get; set; }
        /// <summary>
        /// Response Language Code
        /// </summary>
        [DataMember(Name = "lc")]
        public string lc { get; set; }

        /// <summary>
        /// Response Country Code
        /// </summary>
        [DataMember(Name = "cc")]
        public string cc { get; set; }

        /// <summary>
        /// Update info type: firmware, Branding, IA
        /// </summary>
        [DataMember(Name = "Type")]
        public string Type { get; set; }

        /// <summary>
        /// Upgrade code
        /// </summary>
        [DataMember(Name = "Identifier")]
        public string Identifier { get; set; }

        /// <summary>
        /// Identifier type: upgrade_Code
        /// </summary>
        [DataMember(Name = "IdentifierType")]
        public string IdentifierType { get; set; }

        /// <summary>
        /// Upgrade version
        /// </summary>
        [DataMember(Name = "Version")]
        public string Version { get; set; }

        /// <summary>
        /// A bool in the response model, copied unchanged to SUDFPrinterUpdate.
        /// </summary>
        [DataMember(Name = "VersionAsText")]

        public bool VersionAsText { get; set; }

        [DataMember(Name = "MinVersion")]
        public string MinVersion { get; set; }

        /// <summary>
        /// Function: Product, Web.
        /// </summary>
        [DataMember(Name = "Function")]
        public string Function { get; set; }

        /// <summary>
        /// Download information
        /// </summary>
        [DataMember(Name = "FileSize")]
        public int FileSize { get; set; }


        /// <summary>
        /// An integer, unlike the string OS values in the request.
        /// </summary>
        [DataMember(Name = "LegacyOsId")]
        public int LegacyOsId { get; set; }

        /// <summary>
        /// Update method install
        /// </summary>
        [DataMember(Name = "Title")]
        public string Title { get; set; }

        [DataMember(Name = "Description")]
        public string Description { get; set; }

        /// <summary>
        /// In case the updates are saved somewhere in a IXVEVO servers, the URL of the file
        /// </summary>
        [DataMember(Name = "FtpURL")]
        public string FtpURL { get; set; }


        /// <summary>
        /// Not copied to SUDFPrinterUpdate; only FtpURL and HelpURL are carried over.
        /// </summary>
        [DataMember(Name = "HttpURL")]
        public string HttpURL { get; set; }

        /// <summary>
        /// URL opening a web indicating how to manually install the update
        /// </summary>
        [DataMember(Name = "HelpURL")]
        public string HelpURL { get; set; }

        /// <summary>
        /// True if the software has been digitally signed by IXVEVO
        /// </summary>

        [DataMember(Name = "ExternalySigned")]
        public bool ExternalySigned { get; set; }

        [DataMember(Name = "OSDetail")]
        public string[] OSDetail { get; set; }


        /// <summary>
        /// IXVEVO Software Type
        /// </summary>
        [DataMember(Name = "SoarSoftwareType")]
        public string SoarSoftwareType { get; set; }

        /// <summary>
        /// Software sub type
        /// </summary>
        [DataMember(Name = "SoarSoftwareSubType")]
        public string SoarSoftwareSubType { get; set; }

        /// <summary>
        /// Command line used to install the software
        /// </summary>
        [DataMember(Name = "InstallCmd")]
        public string InstallCmd { get; set; }

        [DataMember(Name = "SilentInstallCmd")]
        public string SilentInstallCmd { get; set; }

        /// <summary>
        /// True to install the software without asking the user
        /// </summary>
        [DataMember(Name = "AutoInstall")]
        public bool AutoInstall { get; set; }

        /// <summary>
        /// Can be Z-ip
        /// </summary>
        [DataMember(Name = "CompressionType")]
        public string CompressionType { get; set; }


    }
}
