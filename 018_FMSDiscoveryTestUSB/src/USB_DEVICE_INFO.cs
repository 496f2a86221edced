/*
 * Plain data holder for one device from the USB stack enumeration; USBPrinterDetecter formats the
 * two IDs as lowercase hex to match device paths.
 */
using System;
namespace FMSDiscoveryTest.USB
{
    //USB设备信息
    internal class USB_DEVICE_INFO
    {
        internal string szDeviceName { get; set; }
        internal UInt16 usProductID { get; set; }
        internal UInt16 usVendorID { get; set; }

        internal string szManufacturer { get; set; }

        internal string szSerialNumber { get; set; }

        internal bool bIsLemd { get; set; }
    }
}
