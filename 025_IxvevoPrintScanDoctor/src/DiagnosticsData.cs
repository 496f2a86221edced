/*
 * What a test reads of a print queue before (PrintQueueData, PrintSubSystem) and after
 * (finalPrintQueueData, finalPrintSubSystem) its fixes, and the device that a fix found.
 */
using System;
using Ixvevo.PrintScanDoctor.Issues.Shared;
using Ixvevo.PrintScanDoctor.Issues.Utils;

namespace Ixvevo.PrintScanDoctor
{
    internal class DiagnosticsData
    {
        internal PrintQueue PrintQueueData { get; private set; }
        internal PrintQueue finalPrintQueueData { get; private set; }
        internal PrintSubSystemData PrintSubSystem { get; } = new PrintSubSystemData();
        internal PrintSubSystemData finalPrintSubSystem { get; } = new PrintSubSystemData();
        /// <summary>The device that a fix found for the queue.</summary>
        internal Device RealDeviceData { get; private set; } = new Device();
        /// <summary>The queue's port when the test began.</summary>
        internal string InitialPort { get; set; }
        /// <summary>Why the queue's data could not be read; the checks then do not run.</summary>
        internal Exception diagnosticDataException { get; private set; }

        /// <summary>Reads the queue's device data, its port's address, and the port it was made with (its PnP device's).</summary>
        internal DiagnosticsData(string printQueueName)
        {
            try
            {
                PrintQueueData = CommonUtil.GetDeviceContainerProperties(printQueueName) ?? new PrintQueue { QueueName = printQueueName };
                PrintQueueData.QueueCreationTimePortName = PortUtil.GetPortNameFromPnpDeviceInstanceId(printQueueName);
                PrintQueueData.PortName = PrintQueueData.PortName ?? PrintQueueData.QueueCreationTimePortName;
                PrintQueueData.IpAddress = PortUtil.ReadPrinterPortIpAddress(PrintQueueData.PortName);
            }
            catch (Exception e)
            {
                LoggerUtil.LogException(e);
                diagnosticDataException = e;
                PrintQueueData = PrintQueueData ?? new PrintQueue { QueueName = printQueueName };
                PrintQueueData.QueueCreationTimePortName = PrintQueueData.QueueCreationTimePortName ?? string.Empty;
            }
            finalPrintQueueData = PrintQueueData.ShallowCopy();
        }

        /// <summary>The queue now prints to the port: its address is read again.</summary>
        internal void UpdatePortData(string portName)
        {
            PrintQueueData.PortName = portName;
            PrintQueueData.IpAddress = PortUtil.ReadPrinterPortIpAddress(portName);
            finalPrintQueueData.IpAddress = PrintQueueData.IpAddress;
        }

        internal void UpdateDeviceData(Device device)
        {
            RealDeviceData = device;
        }
    }

    /// <summary>The spooler's view of the queue, as "true"/"false" texts and its status in hex.</summary>
    internal class PrintSubSystemData
    {
        internal string printerState { get; set; }
        internal string foundPortMismatch { get; set; }
        internal string isPrinterAttributeOffline { get; set; }
        internal string isPrinterStatusOffline { get; set; }
        internal string isSpoolerRunning { get; set; }
        internal string isDeviceNodeEnabled { get; set; }
    }

    /// <summary>A queue as the spooler reports it (the SDK's printer information).</summary>
    internal class PrintQueueInfo
    {
        internal string PrinterName;
        internal string portName;
        internal string driverName;
        internal int jobsCount;
        internal int status;
        internal int attributes;
        internal bool isRoamQueue;
        internal string roamQueuePortName;
        internal string printerOfflineFixPortName;
        internal string diagonoseAndFixSuccessInfo;
    }

    /// <summary>An installed queue as the doctor lists it to its callers.</summary>
    public class SystemPrintQueue
    {
        public string Name { get; set; }
        public string DxpModelName { get; set; }
        public string DriverName { get; set; }
        public string PortName { get; set; }
        public string PortNamePnPData { get; set; }
        public bool IsDefault { get; set; }
        public bool IsShared { get; set; }
        public string Manufacturer { get; set; }
        public string HardwareIDs { get; set; }
        public string CompatibleIDs { get; set; }
        public string ContainerIDPnPData { get; set; }
        public bool IsRoamQueue { get; set; }
        public string DiagonoseAndFixSuccessInfo { get; set; }
    }

    /// <summary>A software package that the software lookup service offers for a printer.</summary>
    public class SoftwarePackage
    {
        public SoftwarePackage(string title, SoftwarePackageType packageType, string fileName, string description, string version, Uri ftpUrl,
            Uri helpUrl, double fileSize, string productBrand, string modelName, string sha1)
        {
            Title = title;
            PackageType = packageType;
            FileName = fileName;
            Description = description;
            Version = version;
            FtpUrl = ftpUrl;
            HelpUrl = helpUrl;
            FileSize = fileSize;
            ProductBrand = productBrand;
            ModelName = modelName;
            Sha1 = sha1;
        }

        public string Title { get; }
        public SoftwarePackageType PackageType { get; }
        public string FileName { get; }
        public string Description { get; }
        public string Version { get; }
        public Uri FtpUrl { get; }
        public Uri HelpUrl { get; }
        public double FileSize { get; }
        public string ProductBrand { get; }
        public string ModelName { get; }
        public string Sha1 { get; }

        public override string ToString()
        {
            return string.Format("{0} [{1}] {2} {3}", Title, PackageType, Version, FtpUrl);
        }
    }

    /// <summary>A package as the software lookup service's JSON gives it.</summary>
    public class SoftwareLookupPackageData
    {
        public string Title { get; set; }
        public string Type { get; set; }
        public string Description { get; set; }
        public string Version { get; set; }
        public string FtpURL { get; set; }
        public string HelpURL { get; set; }
        public string Identifier { get; set; }
        public string PID { get; set; }
        public string ModelName { get; set; }
    }
}
