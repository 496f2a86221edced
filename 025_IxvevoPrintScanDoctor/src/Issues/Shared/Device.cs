/*
 * Holds a device's identity, addresses, host names, vendor and product ids and connection type as
 * settable properties with no logic, so every field stays null or zero until a caller fills it in.
 */
using Ixvevo.PrintScanDoctor.Enums;

namespace Ixvevo.PrintScanDoctor.Issues.Shared
{
    internal class Device
    {
        internal string ModelName { get; set; }
        internal string FullName { get; set; }
        internal string SerialNumber { get; set; }
        internal string ProductNumber { get; set; }
        internal string IpAddress { get; set; }
        internal string Ipv6Address { get; set; }
        internal string Ipv4Address { get; set; }
        internal string HostName { get; set; }
        internal string MdnsHostName { get; set; }
        internal string ContainerId { get; set; }
        internal uint VendorId { get; set; }
        internal uint ProductId { get; set; }
        internal string VidPidString { get; set; }
        internal DeviceConnectionType ConnectionType { get; set; }
    }
}
