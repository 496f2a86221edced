using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using IXVEVO.SupportFramework.Common.Utilities;

namespace ObvoFen.Models
{
    /// <summary>A printer of the framework's device list and the print queue that prints to it.</summary>
    public class PrinterDevice
    {
        internal string SerialNumber { get; set; }
        internal string FullSerialNumber { get; set; }
        internal string SamsungSerial { get; set; }
        internal string ProductNumber { get; set; }
        internal string ProductLineCode { get; set; }
        public string Name { get; set; }
        internal string Manufacturer { get; set; }
        internal string QueueName { get; set; }
        /// <summary>The printer's network address.</summary>
        internal string Location { get; set; }
        internal string ImageFile { get; set; }
        internal string ImageUri { get; set; }
        internal EPrinterStatus Status { get; set; }
        internal EAutoFirmwareUpdateStatus AutomaticFirmwareUpdateStatus { get; set; }

        /// <summary>Turns the printer's automatic firmware updates on or off through its embedded web service.</summary>
        internal EAutoFirmwareStatusChangedResult EnableAutomaticFirmwareUpdates(bool enable)
        {
            return EmbeddedPrinterService.SetPrinterAutomaticFirmwareUpdate(this, enable) ? EAutoFirmwareStatusChangedResult.Success : EAutoFirmwareStatusChangedResult.Error;
        }
    }

    /// <summary>
    /// The printers of the framework's device list (HPActiveSupport\Devices, one subkey a serial
    /// number) that have a print queue: values QueueName, ProductNumber, ProductName,
    /// ProductLineCode, IpAddress, FullSerialNumber, ImageFile.
    /// </summary>
    internal class PrinterDeviceHandler
    {
        internal static string DevicesKeyPath => @"SOFTWARE\" + DORDALIOCommon.Set64BitPath() + CommonUtils.GetHPPath() + @"\HPActiveSupport\Devices";

        internal List<PrinterDevice> GetPrinters()
        {
            var printers = new List<PrinterDevice>();
            using (RegistryKey devices = Registry.LocalMachine.OpenSubKey(DevicesKeyPath))
            {
                foreach (string serialNumber in devices?.GetSubKeyNames() ?? new string[0])
                {
                    using (RegistryKey device = devices.OpenSubKey(serialNumber))
                    {
                        string queueName = device.GetValue("QueueName", string.Empty).ToString();
                        if (string.IsNullOrEmpty(queueName))
                            continue;
                        printers.Add(new PrinterDevice
                        {
                            SerialNumber = serialNumber,
                            FullSerialNumber = device.GetValue("FullSerialNumber", serialNumber).ToString(),
                            ProductNumber = device.GetValue("ProductNumber", string.Empty).ToString(),
                            ProductLineCode = device.GetValue("ProductLineCode", string.Empty).ToString(),
                            Name = device.GetValue("ProductName", queueName).ToString(),
                            QueueName = queueName,
                            Location = device.GetValue("IpAddress", string.Empty).ToString(),
                            ImageFile = device.GetValue("ImageFile", string.Empty).ToString()
                        });
                    }
                }
            }
            return printers;
        }

        /// <summary>The printer with the serial number; null when the list has none.</summary>
        internal PrinterDevice FindPrinter(string serialNumber)
        {
            return string.IsNullOrEmpty(serialNumber) ? null : GetPrinters().FirstOrDefault(printer => string.Equals(printer.SerialNumber, serialNumber, StringComparison.OrdinalIgnoreCase));
        }
    }
}
