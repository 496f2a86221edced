/*
 * Finds HP csiInstaller records for a LaserJet on the local Windows machine and loads the install
 * information for the matching product. FusionHarvester first parses every hpbcsiInstaller*.xml
 * file in the ProgramData csiInstaller folder into FusionInstallData records. It picks the records
 * whose product name or instance id matches the caller's values. For each match it looks for XML
 * files in that product's Installer folder under Program Files. The first one that parses becomes
 * a FusionInstallInformation, whose properties read child elements of the XML on demand.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.XPath;

namespace FusionHarvester
{
    public class FusionHarvester
    {
        /// <summary>
        /// Appended to both the Program Files and the ProgramData folders to form the two base
        /// paths.
        /// </summary>
        private const string CsiInstallerRelDir = @"HP\csiInstaller";
        private readonly string _programFilesBasePath;
        private readonly string _programDataBasePath;

        #region Public Methods and Operators

        /// <summary>
        /// Both base paths are worked out once here, so construction throws
        /// DirectoryNotFoundException when either parent folder is missing, before any lookup runs.
        /// </summary>
        public FusionHarvester()
        {
            _programFilesBasePath = GetProgramFilesBasePath();
            _programDataBasePath = GetProgramDataBasePath();
        }

        /// <summary>
        /// Returns the first installer XML that loads for a matching product, or null when nothing
        /// matches or no file loads.
        /// </summary>
        public FusionInstallInformation HarvestLaserJetInformation(string code, string modelName)
        {
            var instanceId = string.Empty;

            if (code != null)
            {
                // Braces are removed so a GUID-style code such as "{AB12}" compares equal to the
                // file-derived id "AB12".
                instanceId = code.Replace("{", string.Empty).Replace("}", string.Empty);
            }

            var installedProducts =
                this.GetInstalledProducts().Where(x => x.ProductName == modelName || x.InstanceId.Equals(instanceId, StringComparison.OrdinalIgnoreCase));
            var filePaths = new string[0];

            foreach (var product in installedProducts)
            {
                // Builds "<csiInstaller base>\<InstanceId>/Installer" because the format string
                // swaps the argument order.
                string installerDir = Path.Combine(_programFilesBasePath, string.Format("{1}/{0}", "Installer", product.InstanceId));

                if (Directory.Exists(installerDir))
                {
                    try
                    {
                        filePaths = Directory.GetFiles(installerDir);
                    }
                    catch (Exception)
                    {
                        // An unreadable directory moves on to the next matching product.
                        continue;
                    }
                    
                }

                foreach (var filePath in filePaths.Where(x => x.EndsWith(".xml", StringComparison.OrdinalIgnoreCase)))
                {
                    try
                    {
                        var fusionInstallInformation = new FusionInstallInformation(filePath);
                        return fusionInstallInformation;
                    }
                    catch (Exception)
                    {
                        // An unreadable or malformed XML file is skipped so that the next file
                        // or product is tried.
                        continue;
                    }
                }
            }

            return null;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns an empty list when the csiInstaller data folder does not exist, so the caller
        /// then finds no products and returns null.
        /// </summary>
        private IEnumerable<FusionInstallData> GetInstalledProducts()
        {
            if (!Directory.Exists(_programDataBasePath))
            {
                return new List<FusionInstallData>();
            }

            // GetFiles pattern matching ignores case and so does this suffix check, so a file
            // ending in ".XML" is kept here.
            var csiInstallerFiles = Directory.GetFiles(_programDataBasePath, "hpbcsiInstaller*").Where(x => x.EndsWith(".xml", StringComparison.OrdinalIgnoreCase));

            var installDataList = new List<FusionInstallData>();

            foreach (var csiInstallerFile in csiInstallerFiles)
            {
                try
                {
                    var installData = new FusionInstallData(csiInstallerFile);
                    installDataList.Add(installData);
                }
                catch (Exception)
                {
                    // A file that cannot be opened or parsed is left out of the list rather than
                    // stopping the scan.
                    continue;
                }        
            }

            return installDataList;
        }

        private static string GetProgramFilesBasePath()
        {
            string filesDir = GetProgramFilesx86Dir();

            // This checks only the Program Files folder itself; the csiInstaller subfolder below
            // it is tested later for each product.
            if (!Directory.Exists(filesDir))
            {
                // If the environment variable is unset, filesDir is null, Directory.Exists returns
                // false, and this exception is raised with an empty name.
                throw new DirectoryNotFoundException(
                    string.Format("Program Files Folder not found. Directory '{0}' not found", filesDir));
            }

            string programFilesBasePath = Path.Combine(filesDir, CsiInstallerRelDir);
            return programFilesBasePath;
        }

        private static string GetProgramDataBasePath()
        {
            string dataDir = GetProgramDataDir();

            if (!Directory.Exists(dataDir))
            {
                throw new DirectoryNotFoundException(
                    string.Format("Program data Folder not found. Directory '{0}' not found", dataDir));
            }

            string programDataBasePath = Path.Combine(dataDir, CsiInstallerRelDir);
            return programDataBasePath;
        }

        private static string GetProgramDataDir()
        {
            var dataDirectory = Environment.GetEnvironmentVariable("ProgramData");
            // Falls back to the default Windows location when the ProgramData variable is not set.
            return dataDirectory ?? "C:\\ProgramData";
        }

        private static string GetProgramFilesx86Dir()
        {
            // A 64-bit process has 8-byte pointers, and PROCESSOR_ARCHITEW6432 is set for a 32-bit
            // process under WOW64, so either case means 64-bit Windows, where 32-bit programs live
            // under the "(x86)" folder.
            if (8 == IntPtr.Size || (!String.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432"))))
            {
                return Environment.GetEnvironmentVariable("ProgramFiles(x86)");
            }

            return Environment.GetEnvironmentVariable("ProgramFiles");
        }
        #endregion
    }

    /// <summary>
    /// Reads version, name and build fields from one product installer XML file; the file is fully
    /// loaded in the constructor, so parse errors surface there.
    /// </summary>
    public class FusionInstallInformation
    {
        private readonly XPathNavigator _navigator;

        #region Constructors and Destructors
        public FusionInstallInformation(string filePath)
        {
            using (FileStream fs = File.OpenRead(filePath))
            {
                using (XmlReader xmlReader = XmlReader.Create(fs))
                {
                    var xPathDoc = new XPathDocument(xmlReader);
                    _navigator = xPathDoc.CreateNavigator();
                    // The two moves step down two levels from the document root, so the element
                    // names used by GetNodeOrDefault resolve as children of the node reached at
                    // that depth.
                    _navigator.MoveToFirstChild();
                    _navigator.MoveToFirstChild();       
                }
            }
            
        }
        #endregion

        #region Public Properties

        public string InstanceVersion
        {
            get
            {
                return GetNodeOrDefault("InstanceVersion");
            }
        }

        public string InstantiationName
        {
            get
            {
                return GetNodeOrDefault("InstantiationName");
            }
        }

        public string InstanceBuildName
        {
            get
            {
                return GetNodeOrDefault("InstanceBuildName");
            }
        }

        /// <summary>
        /// The checks run in order and the first match wins; for example, "X_BWP_SI" has neither
        /// "_CD" nor "_FWP", then matches "_BWP", and so gives "BASICCSI".
        /// </summary>
        public string Type
        {
            get
            {
                if (InstantiationName.Contains("_CD"))
                {
                    return "FULLCSI";
                }
                if (InstantiationName.Contains("_FWP"))
                {
                    return "FULLCSI";
                }
                if (InstantiationName.Contains("_BWP"))
                {
                    return "BASICCSI";
                }
                if (InstantiationName.Contains("_SI"))
                {
                    return "FULLCSI";
                }

                // An instantiation name with none of the four markers yields an empty string.
                return "";
            }
        }

        #endregion

        /// <summary>
        /// Returns the element's text with surrounding whitespace trimmed, so " srv " becomes
        /// "srv", or null when no such child element exists.
        /// </summary>
        private string GetNodeOrDefault(string elem)
        {
            XPathNavigator navigator = _navigator.SelectSingleNode(elem);
            return navigator == null ? null : navigator.ToString().Trim();
        }
    }

    /// <summary>
    /// Holds one hpbcsiInstaller*.xml record; the instance id comes from the file name and the
    /// other fields are read from the XML.
    /// </summary>
    internal class FusionInstallData
    {
        private readonly XPathNavigator _navigator;

        #region Constructors and Destructors

        public FusionInstallData(string filePath)
        {
            using (FileStream fs = File.OpenRead(filePath))
            {
                using (XmlReader xmlReader = XmlReader.Create(fs))
                {
                    var xPathDoc = new XPathDocument(xmlReader);
                    _navigator = xPathDoc.CreateNavigator();
                    // Same two-level descent as in FusionInstallInformation, so field names are
                    // looked up at the same depth.
                    _navigator.MoveToFirstChild();
                    _navigator.MoveToFirstChild();
                }
            }

            var fileName = Path.GetFileNameWithoutExtension(filePath);

            if (fileName != null)
            {
                // The name is known to start with the 15-character prefix because of the GetFiles
                // pattern, so "hpbcsiInstaller1234" becomes "1234" whatever its letter case.
                InstanceId = fileName.Remove(0, "hpbcsiInstaller".Length);
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Always returns DateTime.MinValue; nothing is read from the file.
        /// </summary>
        public DateTime TimeStamp
        {
            get
            {
                return new DateTime();
            }
        }

        public string ConnectionType
        {
            get
            {
                return this.GetNodeOrDefault("ConnectionType");
            }
        }

        public string PrinterFriendlyName
        {
            get
            {
                return this.GetNodeOrDefault("PrinterFriendlyName");
            }
        }

        public string IpAddress
        {
            get
            {
                return this.GetNodeOrDefault("IPAddress");
            }
        }

        public string MacAddress
        {
            get
            {
                return this.GetNodeOrDefault("MACAddress");
            }
        }

        public string HostName
        {
            get
            {
                return this.GetNodeOrDefault("HostName");
            }
        }

        public string WebServicesOptInSelection
        {
            get
            {
                return this.GetNodeOrDefault("WebServicesOptInSelection");
            }
        }

        public string PrinterPortName
        {
            get
            {
                return this.GetNodeOrDefault("PrinterPortName");
            }
        }

        public string ProductName
        {
            get
            {
                return this.GetNodeOrDefault("ProductName");
            }
        }

        public string UploadInstallReportSelection
        {
            get
            {
                return this.GetNodeOrDefault("UploadInstallReportSelection");
            }
        }

        public string InstanceId { get; set; }

        #endregion

        /// <summary>
        /// Yields null for a missing element, which in ProductName simply fails the name comparison
        /// in HarvestLaserJetInformation.
        /// </summary>
        private string GetNodeOrDefault(string elem)
        {
            XPathNavigator navigator = _navigator.SelectSingleNode(elem);
            return navigator == null ? null : navigator.ToString().Trim();
        }
    }
}
