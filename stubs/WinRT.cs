// Stand-in for the Windows Runtime device and system APIs that the print/scan doctor (025) uses,
// which this host lacks: print queues come from WMI's Win32_Printer (the WMI stand-in's
// repository); no other device enumeration (WSD, USB, PnP objects) is available here, so those
// queries find nothing; the OS version is this system's.
namespace Windows.Devices.Enumeration
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Collections.ObjectModel;
    using global::System.Management;
    using global::System.Threading.Tasks;

    public class DeviceInformation
    {
        private const string PrintQueueInterface = "{0ecef634-6ef0-472a-8085-5ad023ecbccd}";

        public IReadOnlyDictionary<string, object> Properties { get; private set; }
        public bool IsDefault { get; private set; }

        /// <summary>The print queues (the printer interface class's selector), from Win32_Printer; nothing for another selector.</summary>
        public static Task<DeviceInformationCollection> FindAllAsync(string selector, IEnumerable<string> additionalProperties)
        {
            var devices = new List<DeviceInformation>();
            if (selector.IndexOf(PrintQueueInterface, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                foreach (ManagementBaseObject printer in new ManagementObjectSearcher(@"root\cimv2", "SELECT * FROM Win32_Printer").Get())
                {
                    devices.Add(new DeviceInformation
                    {
                        IsDefault = printer["Default"] is bool isDefault && isDefault,
                        Properties = new Dictionary<string, object>
                        {
                            { "System.ItemNameDisplay", printer["Name"] },
                            { "System.DeviceInterface.PrinterDriverName", printer["DriverName"] },
                            { "System.DeviceInterface.PrinterPortName", printer["PortName"] },
                            { "System.Devices.DeviceInstanceId", printer["PNPDeviceID"] },
                            { "System.Devices.ContainerId", string.Empty }
                        }
                    });
                }
            }
            return Task.FromResult(new DeviceInformationCollection(devices));
        }
    }

    public class DeviceInformationCollection : ReadOnlyCollection<DeviceInformation>
    {
        public DeviceInformationCollection(IList<DeviceInformation> devices) : base(devices) { }
    }
}

namespace Windows.Devices.Enumeration.Pnp
{
    using global::System.Collections.Generic;
    using global::System.Threading.Tasks;

    public enum PnpObjectType
    {
        Device,
        DeviceContainer
    }

    public class PnpObject
    {
        public IReadOnlyDictionary<string, object> Properties { get; } = new Dictionary<string, object>();

        /// <summary>No PnP store here: nothing is found.</summary>
        public static Task<IReadOnlyList<PnpObject>> FindAllAsync(PnpObjectType type, IEnumerable<string> requestedProperties, string filter)
        {
            return Task.FromResult<IReadOnlyList<PnpObject>>(new List<PnpObject>());
        }

        /// <summary>No PnP store here: the object has no properties.</summary>
        public static Task<PnpObject> CreateFromIdAsync(PnpObjectType type, string id, IEnumerable<string> requestedProperties)
        {
            return Task.FromResult(new PnpObject());
        }
    }
}

namespace Windows.System.Profile
{
    public static class AnalyticsInfo
    {
        public static AnalyticsVersionInfo VersionInfo { get; } = new AnalyticsVersionInfo();
    }

    public class AnalyticsVersionInfo
    {
        /// <summary>This system's version as Windows packs it: major, minor, build and revision, 16 bits each.</summary>
        public string DeviceFamilyVersion
        {
            get
            {
                global::System.Version v = global::System.Environment.OSVersion.Version;
                ulong packed = ((ulong)v.Major << 48) | ((ulong)v.Minor << 32) | ((ulong)global::System.Math.Max(v.Build, 0) << 16) | (ulong)global::System.Math.Max(v.Revision, 0);
                return packed.ToString();
            }
        }
    }
}
