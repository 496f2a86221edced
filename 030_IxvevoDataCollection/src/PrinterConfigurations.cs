using System.Collections.Generic;

namespace Ixvevo.DataCollection.Enums
{
    /// <summary>How the printer's LEDM names (lower-cased) read in the collected data.</summary>
    internal static class PrinterConfigurations
    {
        /// <summary>Adapter name to connection type.</summary>
        internal static readonly Dictionary<string, string> ConnectionType = new Dictionary<string, string>
        {
            { "eth0", "wired" }, { "wifi0", "wireless" }, { "wifi1", "wifidirect" }, { "usb", "usb" }
        };

        /// <summary>Automatic firmware update setting to on or off.</summary>
        internal static readonly Dictionary<string, string> FirmwareUpdate = new Dictionary<string, string>
        {
            { "enabled", "on" }, { "disabled", "off" }, { "true", "on" }, { "false", "off" }
        };

        /// <summary>I/O resource type to the interface's name.</summary>
        internal static readonly Dictionary<string, string> NetworkInterfaceNameMap = new Dictionary<string, string>
        {
            { "ethernet", "Ethernet" }, { "wifi", "Wi-Fi" }, { "wifidirect", "Wi-Fi Direct" }
        };

        /// <summary>I/O resource type to wired or wireless.</summary>
        internal static readonly Dictionary<string, string> NetworkInterfaceTypeMap = new Dictionary<string, string>
        {
            { "ethernet", "wired" }, { "wifi", "wireless" }, { "wifidirect", "wireless" }
        };
    }
}
