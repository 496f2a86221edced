/*
 * Finds the device of a print queue among those that Windows' device enumeration reports: a
 * printer discovered on the network over WSD, or one connected over USB, whose model matches the
 * queue's.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixvevo.PrintScanDoctor.Enums;
using Ixvevo.PrintScanDoctor.Issues.Shared;
using Windows.Devices.Enumeration;

namespace Ixvevo.PrintScanDoctor.Issues.Utils
{
    internal class DeviceDiscoveryUtil
    {
        /// <summary>The WSD print devices (association endpoints of the WSD protocol).</summary>
        private const string WsdSelector = "System.Devices.Aep.ProtocolId:=\"{782232aa-a2f9-4993-971b-aedc551346b0}\"";
        /// <summary>The USB printing interface class.</summary>
        private const string UsbSelector = "System.Devices.InterfaceClassGuid:=\"{28d78fad-5a12-11d1-ae5b-0000f803a8c2}\"";

        internal Device DiscoverMatchingWsdDevice(DiagnosticsData diagnosticsData)
        {
            return Discover(WsdSelector, DeviceConnectionType.Network, diagnosticsData);
        }

        internal Device DiscoverMatchingUsbDevice(DiagnosticsData diagnosticsData)
        {
            return Discover(UsbSelector, DeviceConnectionType.Usb, diagnosticsData);
        }

        private static Device Discover(string selector, DeviceConnectionType connectionType, DiagnosticsData diagnosticsData)
        {
            LoggerUtil.LogEntry("selector=" + selector);
            Task<DeviceInformationCollection> find = Task.Run(async () => await DeviceInformation.FindAllAsync(selector, DeviceInfoVocabulary.RequestedDeviceProperties));
            find.Wait();
            foreach (DeviceInformation deviceInfo in find.Result ?? Enumerable.Empty<DeviceInformation>())
            {
                string fullName = CommonUtil.ReadDeviceInfoPropertyStringValue(deviceInfo, "System.ItemNameDisplay");
                string modelName = CommonUtil.ExtractModelNameAndHostName(fullName, out string hostName, out string mdnsHostName);
                if (!CommonUtil.IsModelMatchingWithPrintQueueData(diagnosticsData.PrintQueueData, modelName))
                    continue;
                deviceInfo.Properties.TryGetValue("System.Devices.IpAddress", out object addresses);
                string ipAddress = (addresses as IEnumerable<string>)?.FirstOrDefault() ?? string.Empty;
                Device device = new Device
                {
                    FullName = fullName,
                    ModelName = modelName,
                    HostName = hostName,
                    MdnsHostName = mdnsHostName,
                    IpAddress = ipAddress,
                    Ipv4Address = ipAddress.Contains(":") ? string.Empty : ipAddress,
                    Ipv6Address = ipAddress.Contains(":") ? ipAddress : string.Empty,
                    ContainerId = CommonUtil.ReadDeviceInfoPropertyStringValue(deviceInfo, "System.Devices.ContainerId").Trim('{', '}'),
                    ConnectionType = connectionType
                };
                LoggerUtil.LogExit("found " + fullName);
                return device;
            }
            LoggerUtil.LogExit("none");
            return null;
        }
    }

    /// <summary>The device properties that the doctor asks Windows' device enumeration for.</summary>
    internal static class DeviceInfoVocabulary
    {
        internal static readonly string[] RequestedPrintQueueAdditionalProperties =
        {
            "System.Devices.DeviceInstanceId", "System.Devices.ContainerId", "System.ItemNameDisplay",
            "System.DeviceInterface.PrinterDriverName", "System.DeviceInterface.PrinterPortName"
        };

        internal static readonly string[] RequestedPrintQueuePnPAdditionalProperties =
        {
            "System.Devices.Parent", "System.Devices.IsNetworkConnected", "System.Devices.CategoryIds",
            "System.Devices.DeviceHasProblem", "System.Devices.NotWorkingProperly", "System.DeviceInterface.PrinterDriverDirectory",
            "{A45C254E-DF1C-4EFD-8020-67D146A850E0},9", "{A45C254E-DF1C-4EFD-8020-67D146A850E0},10", "{A45C254E-DF1C-4EFD-8020-67D146A850E0},13",
            "{A45C254E-DF1C-4EFD-8020-67D146A850E0},14", "{A45C254E-DF1C-4EFD-8020-67D146A850E0},36",
            "{A8B865DD-2E3D-4094-AD97-E593A70C75D6},2", "{A8B865DD-2E3D-4094-AD97-E593A70C75D6},3", "{A8B865DD-2E3D-4094-AD97-E593A70C75D6},4",
            "{A8B865DD-2E3D-4094-AD97-E593A70C75D6},5", "{A8B865DD-2E3D-4094-AD97-E593A70C75D6},8", "{A8B865DD-2E3D-4094-AD97-E593A70C75D6},9"
        };

        internal static readonly string[] RequestedContainerPnpProperties = { "System.Devices.ModelName", "System.Devices.ModelNumber" };

        internal static readonly string[] RequestedDeviceProperties = { "System.ItemNameDisplay", "System.Devices.IpAddress", "System.Devices.ContainerId" };
    }
}
