/*
 * Queries a printer's embedded web service over HTTPS and extracts single values from its XML
 * resources. Each getter returns true on success and passes the value back through an out
 * parameter. Most getters first confirm through HttpUtil.IsLedmUriSupported that the product
 * configuration resource answers, then fetch that resource, the I/O adapter list, or an adapter's
 * active profile. GetConnectedAdapters and GetActiveProfiles are the shared fetch helpers. The
 * Wi-Fi getters take the first connected adapter resource whose URI is not usb and read its active
 * profile. Nothing is cached, so every call issues fresh requests, and every getter logs and
 * swallows its own exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using static Ixvevo.PrintScanDoctor.Issues.Utils.HttpUtil;
using Ixvevo.PrintScanDoctor.Issues.Utils;
using System.Net.NetworkInformation;
using Ixvevo.DataCollection.Enums;
using System.Threading.Tasks;

namespace Ixvevo.DataCollection
{
    static class PrinterInfoLedmHelper
    {
        /// <summary>
        /// Namespaces are written in the "{namespace}local" expanded-name form, so concatenating a
        /// local name yields a string that converts implicitly to XName for Element and Descendants
        /// lookups. This one qualifies shared dictionary elements such as Name, IsConnected,
        /// ResourceURI and SerialNumber.
        /// </summary>
        private const string dd = "{http://www.hp.com/schemas/imaging/con/dictionaries/1.0/}";
        /// <summary>
        /// Qualifies I/O management elements such as Adapter, HardwareConfig, AdapterProfile,
        /// WifiProfile and Protocol.
        /// </summary>
        private const string io = "{http://www.hp.com/schemas/imaging/con/ledm/iomgmt/2008/11/30}";
        /// <summary>
        /// Qualifies resource map elements such as ResourceNode, ResourceType and ResourceLink,
        /// which describe where each adapter's sub-resources live.
        /// </summary>
        private const string map = "{http://www.hp.com/schemas/imaging/con/ledm/resourcemap/2009/01/27}";

        /// <summary>
        /// Shared static flag that GetFamilyModelName reads instead of probing the printer itself.
        /// It defaults to false, so that method reports failure until a caller sets it to true.
        /// </summary>
        public static bool isPrinterLedmSupported { get; set; }

        /// <summary>
        /// Maps the Name of the first connected adapter's HardwareConfig to a connection type
        /// through PrinterConfigurations.ConnectionType. Returns false on an empty address, when
        /// the adapter list can't be fetched, or when any lookup throws.
        /// </summary>
        internal static bool GetPrinterConnectionType(string ipAddress, out string connectionType)
        {
            LoggerUtil.LogEntry();
            // Preset before the address check, so the out value is "unknown" on every failure
            // path, including the early return.
            connectionType = "unknown";
            bool status = false;
            if (string.IsNullOrEmpty(ipAddress))
            {
                return false;
            }
            try
            {
                IEnumerable<XElement> connectedAdapters = GetConnectedAdapters(ipAddress);
                if (connectedAdapters != null)
                {
                    // No usb filter is applied here, so the first connected adapter in document
                    // order decides. If no adapter is connected, FirstOrDefault yields null and
                    // .Value throws. The catch below then reports false.
                    string cType = connectedAdapters.Descendants(io + "HardwareConfig").Descendants(dd + "Name").FirstOrDefault().Value;
                    // The key is lower-cased before the lookup, so matching is against the
                    // lower-case form of the adapter name. A failed lookup can leave null, which
                    // the next line turns back into "unknown".
                    PrinterConfigurations.ConnectionType.TryGetValue(cType.ToLower(), out connectionType);
                    connectionType = connectionType ?? "unknown";
                    status = true;
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
                status = false;
            }
            LoggerUtil.LogExit($"connectionType={connectionType}, status={status}");
            return status;
        }

        /// <summary>
        /// Reads ProductInformation/Version/Revision from the product configuration resource and
        /// succeeds only when that revision text is non-empty.
        /// </summary>
        internal static bool GetFirmwareVersion(string ipAddress, out string fwVersion)
        {
            LoggerUtil.LogEntry();
            fwVersion = string.Empty;
            bool status = false;
            if (string.IsNullOrEmpty(ipAddress))
            {
                return false;
            }
            try
            {
                // Probes support first so that printers without this resource return false without
                // the full fetch and parse.
                if (HttpUtil.IsLedmUriSupported(ipAddress, "/DevMgmt/ProductConfigDyn.xml"))
                {
                    string url = "https://" + ipAddress + "/DevMgmt/ProductConfigDyn.xml";
                    XElement xelement = XElement.Parse(ReadData(url));
                    // Descendants is used at every level, so the Revision element is found at any
                    // depth under the first matching chain. A missing element makes .Value throw,
                    // and the catch reports false.
                    fwVersion = xelement.Descendants("{http://www.hp.com/schemas/imaging/con/ledm/productconfigdyn/2007/11/05}ProductInformation").Descendants("{http://www.hp.com/schemas/imaging/con/dictionaries/1.0/}Version").Descendants("{http://www.hp.com/schemas/imaging/con/dictionaries/1.0/}Revision").FirstOrDefault().Value;
                    if (!string.IsNullOrEmpty(fwVersion))
                    {
                        status = true;
                    }
                }
                   
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
                status = false;
            }
            LoggerUtil.LogExit($"fwVersion={fwVersion}, status={status}");
            return status;
        }

        /// <summary>
        /// Finds the SSID of the active Wi-Fi profile on the first connected non-usb adapter and
        /// decodes it from hexadecimal text to ASCII. The decoded name is left out of the exit log;
        /// only status is logged.
        /// </summary>
        internal static bool GetSSID(string ipAddress, out string ssid)
        {
            LoggerUtil.LogEntry();
            string hexSSID = string.Empty;
            ssid = string.Empty;
            bool status = false;
            if (string.IsNullOrEmpty(ipAddress))
            {
                return false;
            }
            try
            {
                IEnumerable<XElement> connectedAdapters = GetConnectedAdapters(ipAddress);
                if (connectedAdapters != null)
                {
                    // Picks the first connected adapter resource whose URI text is not "usb"
                    // (case-insensitive). That URI is the base path for the adapter's profile
                    // resources.
                    string resourceUri = connectedAdapters.Descendants(dd + "ResourceURI").Where(x => x.Value.ToLower() != "usb").FirstOrDefault().Value;
                    // GetActiveProfiles returns null when the URI is empty or the fetch fails, so
                    // the null check below turns both cases into a false result without an
                    // exception.
                    XElement xELement = GetActiveProfiles(ipAddress, resourceUri);
                    if (xELement != null)
                    {
                        // The profile stores the SSID as hex digits. A missing SSID element throws
                        // on .Value and ends in the catch.
                        hexSSID = xELement.Descendants(io + "AdapterProfile").Descendants(io + "WifiProfile").Descendants("{http://www.hp.com/schemas/imaging/con/wifi/2009/06/26}SSID").FirstOrDefault().Value;
                        // Status becomes true even when decoding yields an empty string, for
                        // example on odd-length hex that ConvertHexToAscii rejects. Callers such
                        // as IsConnectedToGuestNetwork check for emptiness themselves.
                        ssid = ConvertHexToAscii(hexSSID);
                        status = true;
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
                status = false;
            }
            LoggerUtil.LogExit($"status={status}");
            return status;
        }

        /// <summary>
        /// Reads the BSSID of the active Wi-Fi profile on the first connected non-usb adapter and
        /// returns it colon-separated. An empty BSSID gives false.
        /// </summary>
        internal static bool GetBSSID(string ipAddress, out string associatedBssid)
        {
            LoggerUtil.LogEntry();
            associatedBssid = string.Empty;
            bool status = false;
            if (string.IsNullOrEmpty(ipAddress))
            {
                return false;
            }
            try
            {
                IEnumerable<XElement> connectedAdapters = GetConnectedAdapters(ipAddress);
                if (connectedAdapters != null)
                {
                    string resourceUri = connectedAdapters.Descendants(dd + "ResourceURI").Where(x => x.Value.ToLower() != "usb").FirstOrDefault().Value;
                    XElement xELement = GetActiveProfiles(ipAddress, resourceUri);
                    if (xELement != null)
                    {
                        associatedBssid = xELement.Descendants(io + "AdapterProfile").Descendants(io + "WifiProfile").Descendants("{http://www.hp.com/schemas/imaging/con/wifi/2009/06/26}BSSID").FirstOrDefault().Value;
                        if (!string.IsNullOrEmpty(associatedBssid))
                        {
                            // Values that already contain colons are returned untouched. Only a
                            // bare run of hex digits is reformatted.
                            if (!associatedBssid.Contains(":"))
                            {
                                // The pattern matches every two characters not at the end of the
                                // string and appends a colon after each match. For example,
                                // "a1b2c3d4e5f6" becomes "a1:b2:c3:d4:e5:f6". An odd length leaves
                                // a single trailing character with no colon after the last full
                                // pair.
                                associatedBssid = System.Text.RegularExpressions.Regex.Replace(associatedBssid, "..(?!$)", "$0:");
                            }
                            status = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
                status = false;
            }
            LoggerUtil.LogExit($"status={status}");
            return status;
        }

        /// <summary>
        /// Returns the Channel text of the active Wi-Fi profile as-is, with no numeric parsing, so
        /// any text the printer reports counts as success.
        /// </summary>
        internal static bool GetChannel(string ipAddress, out string channel)
        {
            LoggerUtil.LogEntry();
            channel = string.Empty;
            bool status = false;
            if (string.IsNullOrEmpty(ipAddress))
            {
                return false;
            }
            try
            {
                IEnumerable<XElement> connectedAdapters = GetConnectedAdapters(ipAddress);
                if (connectedAdapters != null)
                {
                    string resourceUri = connectedAdapters.Descendants(dd + "ResourceURI").Where(x => x.Value.ToLower() != "usb").FirstOrDefault().Value;
                    XElement xELement = GetActiveProfiles(ipAddress, resourceUri);
                    if (xELement != null)
                    {
                        channel = xELement.Descendants(io + "AdapterProfile").Descendants(io + "WifiProfile").Descendants("{http://www.hp.com/schemas/imaging/con/wifi/2009/06/26}Channel").FirstOrDefault().Value;
                        status = true;
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
                status = false;
            }
            LoggerUtil.LogExit($"channel={channel}, status={status}");
            return status;
        }

        /// <summary>
        /// Reads the first dBm value under WifiNetwork/SignalInfo of the connected adapters'
        /// hardware configuration, rather than from the active profile. The raw text is returned
        /// unconverted. When no connected adapter carries signal info, .Value on null throws and
        /// the result is false.
        /// </summary>
        internal static bool GetSignalStrength(string ipAddress, out string signalStrength)
        {
            LoggerUtil.LogEntry();
            signalStrength = string.Empty;
            bool status = false;
            if (string.IsNullOrEmpty(ipAddress))
            {
                return false;
            }
            try
            {
                IEnumerable<XElement> connectedAdapters = GetConnectedAdapters(ipAddress);
                if (connectedAdapters != null)
                {
                    signalStrength = connectedAdapters.Descendants(io + "HardwareConfig")
                                        .Descendants(io + "WifiNetwork")
                                        .Descendants(io + "SignalInfo")
                                        .Descendants("{http://www.hp.com/schemas/imaging/con/wifi/2009/06/26}dBm")
                                        .Where(x => x.Value.ToLower() != "usb").FirstOrDefault().Value;
                    status = true;
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
                status = false;
            }
            LoggerUtil.LogExit($"signalStrength={signalStrength}, status={status}");
            return status;
        }

        /// <summary>
        /// Normalises the active profile's FrequencyBand into "2.4GHz", "5GHz", "both" or
        /// "unknown". Only the first two forms and "both" count as success.
        /// </summary>
        internal static bool GetFrequencyBand(string ipAddress, out string frequencyBand)
        {
            LoggerUtil.LogEntry("ipAddress=" + ipAddress);
            frequencyBand = "unknown";
            bool status = false;
            if (string.IsNullOrEmpty(ipAddress))
            {
                return false;
            }
            try
            {
                IEnumerable<XElement> connectedAdapters = GetConnectedAdapters(ipAddress);
                if (connectedAdapters != null)
                {
                    string resourceUri = connectedAdapters.Descendants(dd + "ResourceURI")
                            .Where(x => x.Value.ToLower() != "usb")
                            .FirstOrDefault().Value;
                    XElement xELement = GetActiveProfiles(ipAddress, resourceUri);
                    if (xELement != null)
                    {
                        string freqBand = xELement.Descendants(io + "AdapterProfile").Descendants(io + "WifiProfile").Descendants(io + "FrequencyBand").FirstOrDefault().Value;
                        // Contains is case-sensitive, so the text must include "2.4GHz" or "5GHz"
                        // exactly. A value containing either is passed through whole, not trimmed
                        // to the marker.
                        if (freqBand.Contains("2.4GHz") || freqBand.Contains("5GHz"))
                        {
                            frequencyBand = freqBand;
                            status = true;
                        }
                        else if (freqBand.Contains("auto"))
                        {
                            frequencyBand = "both";
                            status = true;
                        }   
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
                status = false;
            }
            LoggerUtil.LogExit($"frequencyBand={frequencyBand}, status={status}");
            return status;
        }

        /// <summary>
        /// Reports the printer's automatic firmware update setting. It reads the firmware update
        /// capability document, then fetches the Config of whichever update service that document
        /// mentions.
        /// </summary>
        internal static bool IsAutoFirmwareUpdateEnabled(string ipAddress, out string autoFWUpdate)
        {
            LoggerUtil.LogEntry("ipAddress=" + ipAddress);
            autoFWUpdate = "unknown";
            bool status = false;
            if (string.IsNullOrEmpty(ipAddress))
            {
                return false;
            }
            try
            {
                // Support is probed with the product configuration resource, not with the firmware
                // update path fetched next.
                if (HttpUtil.IsLedmUriSupported(ipAddress, "/DevMgmt/ProductConfigDyn.xml"))
                {
                    string url = "https://" + ipAddress + "/FirmwareUpdate/FirmwareUpdateDyn.xml";
                    string response = ReadData(url);
                    // The raw response text is searched before any parsing. WebFWUpdate takes
                    // precedence when both names appear, and a response naming neither leaves
                    // "unknown" with status false.
                    if (!string.IsNullOrEmpty(response) && response.Contains("WebFWUpdate"))
                    {
                        url = "https://" + ipAddress + "/FirmwareUpdate/WebFWUpdate/Config";
                        string jobResp = ReadData(url);
                        XElement xelement = XElement.Parse(jobResp);
                        // First, not FirstOrDefault, is used, so a Config without AutomaticUpdate
                        // throws InvalidOperationException. The catch below then reports false.
                        string value = xelement.Descendants("{http://www.hp.com/schemas/imaging/con/ledm/firmwareupdatedyn/2010/12/12}AutomaticUpdate").First().Value;
                        if (!string.IsNullOrEmpty(value))
                        {
                            // The lower-cased setting is mapped through
                            // PrinterConfigurations.FirmwareUpdate. A failed mapping can leave
                            // null, which is reset to "unknown", but status still becomes true
                            // because a value was read.
                            PrinterConfigurations.FirmwareUpdate.TryGetValue(value.ToLower(), out autoFWUpdate);
                            autoFWUpdate = autoFWUpdate ?? "unknown";
                            status = true;
                        }
                    }
                    else if (!string.IsNullOrEmpty(response) && response.Contains("FWUpdateJob"))
                    {
                        url = "https://" + ipAddress + "/FirmwareUpdate/FWUpdateJob/Config";
                        string jobResp = ReadData(url);
                        XElement xelement = XElement.Parse(jobResp);
                        string value = xelement.Descendants("{http://www.hp.com/schemas/imaging/con/ledm/firmwareupdatedyn/2010/12/12}AutomaticUpdate").First().Value;
                        if (!string.IsNullOrEmpty(value))
                        {
                            PrinterConfigurations.FirmwareUpdate.TryGetValue(value.ToLower(), out autoFWUpdate);
                            autoFWUpdate = autoFWUpdate ?? "unknown";
                            status = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
                status = false;
            }
            LoggerUtil.LogExit($"autoFWUpdate={autoFWUpdate}, status={status}");
            return status;
        }

        /// <summary>
        /// Succeeds when at least one adapter is connected. The out value is then "connected".
        /// </summary>
        internal static bool GetConnectionState(string ipAddress, out string isConnected)
        {
            LoggerUtil.LogEntry("ipAddress=" + ipAddress);
            isConnected = "unknown";
            bool status = false;
            if (string.IsNullOrEmpty(ipAddress))
            {
                return false;
            }
            try
            {
                IEnumerable<XElement> connectedAdapters = GetConnectedAdapters(ipAddress);
                if (connectedAdapters != null)
                {
                    // GetConnectedAdapters has already kept only adapters whose IsConnected is
                    // "true". This read therefore serves as an existence check: with no connected
                    // adapter, .Value on null throws and the result is false.
                    isConnected = connectedAdapters.Descendants(io + "HardwareConfig")
                                            .Descendants(dd + "IsConnected")
                                            .FirstOrDefault().Value;
                    // Overwrites whatever was read, so on success the output is always the literal
                    // "connected", never the raw XML value.
                    isConnected = "connected";
                    status = true;
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
                status = false;
            }
            LoggerUtil.LogExit($"isConnected={isConnected}, status={status}");
            return status;
        }

        /// <summary>
        /// Maps the first non-usb HardwareConfig Name among connected adapters through
        /// PrinterConfigurations.NetworkInterfaceNameMap. A failed lookup gives "unknown", but
        /// still counts as success.
        /// </summary>
        internal static bool GetNetworkInterfaceName(string ipAddress, out string networkInterfaceName)
        {
            LoggerUtil.LogEntry("ipAddress=" + ipAddress);
            bool status = false;
            networkInterfaceName = "unknown";
            if (string.IsNullOrEmpty(ipAddress)) return status;
            try
            {
                IEnumerable<XElement> connectedAdapters = GetConnectedAdapters(ipAddress);
                if (connectedAdapters != null)
                {
                    string connectionType = connectedAdapters.Descendants(io + "HardwareConfig")
                                .Descendants(dd + "Name")
                                .Where(x => x.Value.ToLower() != "usb")
                                .FirstOrDefault().Value;
                    PrinterConfigurations.NetworkInterfaceNameMap.TryGetValue(connectionType.ToLower(), out networkInterfaceName);
                    networkInterfaceName = networkInterfaceName ?? "unknown";
                    status = true;
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
                status = false;
            }
            LoggerUtil.LogExit($"status = {status}");
            return status;
        }

        /// <summary>
        /// Reads the I/O resource type of the first connected adapter's resource map entry whose
        /// text is not "usb". It then maps the type through
        /// PrinterConfigurations.NetworkInterfaceTypeMap, with "unknown" when unmapped.
        /// </summary>
        internal static bool GetNetworkInterfaceType(string ipAddress, out string networkInterfaceType)
        {
            LoggerUtil.LogEntry("ipAddress=" + ipAddress);
            bool status = false;
            networkInterfaceType = "unknown";
            if (string.IsNullOrEmpty(ipAddress)) return status;
            try
            {
                IEnumerable<XElement> connectedAdapters = GetConnectedAdapters(ipAddress);
                if (connectedAdapters != null)
                {
                    string type = connectedAdapters.Descendants(map + "ResourceNode").Descendants(map + "ResourceType").Descendants(io + "IoMgmtResourceType")
                    .Where(x => x.Value.ToLower() != "usb").FirstOrDefault().Value;                  
                    PrinterConfigurations.NetworkInterfaceTypeMap.TryGetValue(type.ToLower(), out networkInterfaceType);
                    networkInterfaceType = networkInterfaceType ?? "unknown";
                    status = true;
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
                status = false;
            }
            LoggerUtil.LogExit($"status = {status}");
            return status;
        }

        /// <summary>
        /// Reads the status text of one IP protocol version from the first connected non-usb
        /// adapter's Protocols resource. ipVersion is used verbatim as the element's local name in
        /// the dictionaries namespace, so it must match the element name exactly, including case.
        /// </summary>
        internal static bool CheckInternetProtocolStatus(string ipAddress, string ipVersion, out string protocolStatus)
        {
            LoggerUtil.LogEntry("ipAddress=" + ipAddress + ", ipVersion=" + ipVersion);
            bool status = false;
            protocolStatus = "unknown";
            if (string.IsNullOrEmpty(ipAddress)) return status;
            try
            {
                IEnumerable<XElement> connectedAdapters = GetConnectedAdapters(ipAddress);
                if (connectedAdapters != null)
                {
                    // The URI comes from the adapter's ResourceNode/ResourceLink entry. Appending
                    // "/Protocols" addresses the adapter's protocol settings.
                    string wsdUri = connectedAdapters.Descendants(map + "ResourceNode").Descendants(map + "ResourceLink").Descendants(dd + "ResourceURI")
                    .Where(x => x.Value.ToLower() != "usb").FirstOrDefault().Value;
                    string url = "https://" + ipAddress + wsdUri + "/Protocols";
                    XElement xELement = XElement.Parse(ReadData(url));
                    if (xELement != null)
                    {
                        // If no element named after ipVersion exists, xProtocol is null and the
                        // next line throws, which results in false rather than "unknown" with
                        // success.
                        XElement xProtocol = xELement.Descendants(io + "Protocol")
                                .Descendants(dd + ipVersion)
                                .FirstOrDefault();
                        protocolStatus = xProtocol.Value;
                        status = true;
                    }
                }

            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
                status = false;
            }
            LoggerUtil.LogExit($"status = {status}");
            return status;
        }

        /// <summary>
        /// Reads SerialNumber from the product configuration resource. Elements is used, so
        /// ProductInformation must be a direct child of the root element, unlike the depth-agnostic
        /// search in GetFirmwareVersion.
        /// </summary>
        internal static bool GetSerialNumber(string ipAddress, out string serialNumber)
        {
            LoggerUtil.LogEntry("ipAddress=" + ipAddress);
            bool status = false;
            serialNumber = string.Empty;
            if (string.IsNullOrEmpty(ipAddress)) return status;
            try
            {
                if (HttpUtil.IsLedmUriSupported(ipAddress, "/DevMgmt/ProductConfigDyn.xml"))
                {
                    string url = "https://" + ipAddress + "/DevMgmt/ProductConfigDyn.xml";
                    XElement xELement = XElement.Parse(ReadData(url));
                    if (xELement != null)
                    {
                        serialNumber = xELement.Elements("{http://www.hp.com/schemas/imaging/con/ledm/productconfigdyn/2007/11/05}ProductInformation")
                            .Descendants(dd + "SerialNumber").FirstOrDefault().Value;
                        status = true;
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
                status = false;
            }
            LoggerUtil.LogExit($"status = {status}");
            return status;
        }

        /// <summary>
        /// Reads the UUID from the product configuration resource. It skips the support probe and
        /// retries on failure instead.
        /// </summary>
        internal static bool GetPrinterUuid(string ipAddress, out string printerUUid)
        {
            LoggerUtil.LogEntry("ipAddress=" + ipAddress);
            bool status = false;
            printerUUid = string.Empty;
            // The loop test uses post-decrement, so it passes for retry values 3, 2, 1 and 0. That
            // gives up to four attempts, after which retry is -2.
            int retry = 3;
            if (string.IsNullOrEmpty(ipAddress)) return status;
            while (retry-- >= 0)
            {
                // An exception from the fetch, the parse or a missing UUID is logged and the loop
                // immediately tries again, with no delay. Only the first successful read ends the
                // loop early.
                try
                {
                    string url = "https://" + ipAddress + "/DevMgmt/ProductConfigDyn.xml";
                    XElement xELement = XElement.Parse(ReadData(url));
                    if (xELement != null)
                    {
                        printerUUid = xELement.Elements("{http://www.hp.com/schemas/imaging/con/ledm/productconfigdyn/2007/11/05}ProductInformation")
                            .Descendants(dd + "UUID").FirstOrDefault().Value;
                        status = true;
                        break;
                    }
                    else
                    {
                        // Blocks the calling thread for about 500 ms before the next attempt by
                        // waiting synchronously on a delay task.
                        Task.Run(async () => { await Task.Delay(500); }).Wait();
                    }
                }
                catch (Exception ex)
                {
                    LoggerUtil.LogException(ex);
                    status = false;
                }
            }
            LoggerUtil.LogExit($"status = {status}");
            return status;
        }

        /// <summary>
        /// Reads Hostname from the I/O configuration resource. The host name element lives in a
        /// different dictionaries namespace from dd, so it is spelled out in full here.
        /// </summary>
        internal static bool GetHostName(string ipAddress, out string hostName)
        {
            LoggerUtil.LogEntry("ipAddress=" + ipAddress);
            bool status = false;
            hostName = string.Empty;
            if (string.IsNullOrEmpty(ipAddress)) return status;
            try
            {
                // Support is gated on the product configuration resource, even though the host
                // name comes from IoConfig.xml.
                if (HttpUtil.IsLedmUriSupported(ipAddress, "/DevMgmt/ProductConfigDyn.xml"))
                {
                    string url = "https://" + ipAddress + "/IoMgmt/IoConfig.xml";
                    XElement xELement = XElement.Parse(ReadData(url));
                    if (xELement != null)
                    {
                        hostName = xELement.Elements(io + "IoDeviceConfig")
                            .Descendants("{http://www.hp.com/schemas/imaging/con/dictionaries/2009/04/06}Hostname").FirstOrDefault().Value;
                        status = true;
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
                status = false;
            }
            LoggerUtil.LogExit($"status = {status}");
            return status;
        }

        /// <summary>
        /// Fetches the adapter list and returns only Adapter elements having a HardwareConfig whose
        /// IsConnected text is exactly "true". Returns null when support is missing or the fetch or
        /// parse fails.
        /// </summary>
        static IEnumerable<XElement> GetConnectedAdapters(string ipAddress)
        {
            IEnumerable<XElement> connectedAdapter = null;
            try
            {
                if (HttpUtil.IsLedmUriSupported(ipAddress, "/DevMgmt/ProductConfigDyn.xml"))
                {
                    string url = "https://" + ipAddress + "/IoMgmt/Adapters";
                    XElement ioAdapters = XElement.Parse(ReadData(url));
                    if (ioAdapters != null)
                    {
                        // The Where is deferred, so it runs only when a caller enumerates the
                        // result, inside that caller's try block. A HardwareConfig without
                        // IsConnected makes Element return null and throws there, not here. The
                        // comparison is case-sensitive, so "True" would not count.
                        connectedAdapter = ioAdapters.Elements(io + "Adapter").Where(hwConfig =>
                             hwConfig.Elements(io + "HardwareConfig").Any(isConnected => (isConnected.Element(dd + "IsConnected").Value == "true")));
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }
            return connectedAdapter;
        }

        /// <summary>
        /// Fetches resourceUri plus "/Profiles/Active" and returns the parsed root element. Returns
        /// null when either argument is empty or when fetching or parsing throws.
        /// </summary>
        static XElement GetActiveProfiles(string ipAddress, string resourceUri)
        {
            XElement xELement = null;
            try
            {
                if (!string.IsNullOrEmpty(ipAddress) && !string.IsNullOrEmpty(resourceUri))
                {
                    string url = "https://" + ipAddress + resourceUri + "/Profiles/Active";
                    xELement = XElement.Parse(ReadData(url));
                }

            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }
            return xELement;
        }

        /// <summary>
        /// Reports whether the printer's SSID contains "guest", ignoring case. Status is true only
        /// in that case, so a false return means either a non-guest network or a failure, and the
        /// out flag is false for both.
        /// </summary>
        internal static bool IsConnectedToGuestNetwork(string ipAddress, out bool IsConnectedToGuestNetwork)
        {
            LoggerUtil.LogEntry();
            string ssid = string.Empty;
            IsConnectedToGuestNetwork = false;
            bool status = false;
            if (string.IsNullOrEmpty(ipAddress))
            {
                return false;
            }
            try
            {
                // Reuses GetSSID, which makes its own adapter and profile requests. An empty
                // decoded SSID is treated like a failure.
                if (GetSSID(ipAddress, out ssid) && !string.IsNullOrEmpty(ssid))
                {
                    ssid = ssid.ToLower();
                    if (ssid.Contains("guest"))
                    {
                        IsConnectedToGuestNetwork = true;
                        status = true;
                    }
                }
            }
            catch (Exception ex)
            {
                IsConnectedToGuestNetwork = false;
                LoggerUtil.LogException(ex);
                status = false;
            }
            LoggerUtil.LogExit($"status = {status}");
            return status;
        }

        /// <summary>
        /// Reads ProductNumber from the product configuration resource with the same four-attempt
        /// retry loop as GetPrinterUuid: retry passes as 3, 2, 1 and 0.
        /// </summary>
        internal static bool GetProductNumber(string ipAddress, out string productNumber)
        {
            LoggerUtil.LogEntry("ipAddress=" + ipAddress);
            bool status = false;
            productNumber = string.Empty;
            int retry = 3;
            if (string.IsNullOrEmpty(ipAddress)) return status;
            // An exception moves straight to the next attempt without waiting. The 500 ms pause
            // applies only to the else branch.
            while (retry-- >= 0)
            {
                try
                {
                    string url = "https://" + ipAddress + "/DevMgmt/ProductConfigDyn.xml";
                    XElement xELement = XElement.Parse(ReadData(url));
                    if (xELement != null)
                    {
                        productNumber = xELement.Elements("{http://www.hp.com/schemas/imaging/con/ledm/productconfigdyn/2007/11/05}ProductInformation")
                            .Descendants(dd + "ProductNumber").FirstOrDefault().Value;
                        status = true;
                        break;
                    }
                    else
                    {
                        Task.Run(async () => { await Task.Delay(500); }).Wait();
                    }
                }
                catch (Exception ex)
                {
                    LoggerUtil.LogException(ex);
                    status = false;
                }
            }
            LoggerUtil.LogExit($"status = {status}");
            return status;
        }

        /// <summary>
        /// Reads MakeAndModelFamily from the product configuration resource. It is gated only by
        /// the static isPrinterLedmSupported flag, so it returns false without any request unless a
        /// caller has set that flag to true.
        /// </summary>
        internal static bool GetFamilyModelName(string ipAddress, out string modelname)
        {
            LoggerUtil.LogEntry("ipAddress=" + ipAddress);
            bool status = false;
            modelname = string.Empty;
            if (string.IsNullOrEmpty(ipAddress)) return status;
            try
            {
                if (isPrinterLedmSupported)
                {
                    string url = "https://" + ipAddress + "/DevMgmt/ProductConfigDyn.xml";
                    XElement xELement = XElement.Parse(ReadData(url));
                    if (xELement != null)
                    {
                        modelname = xELement.Elements("{http://www.hp.com/schemas/imaging/con/ledm/productconfigdyn/2007/11/05}ProductInformation")
                            .Descendants(dd + "MakeAndModelFamily").FirstOrDefault().Value;
                        status = true;
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
                status = false;
            }
            LoggerUtil.LogExit($"status = {status}");
            return status;
        }

        /// <summary>
        /// Decodes a string of hex digit pairs into ASCII text. Returns an empty string for null or
        /// empty input, or when any pair fails to parse.
        /// </summary>
        static string ConvertHexToAscii(string hexString)
        {
            string ascii = string.Empty;
            try
            {
                if (!string.IsNullOrEmpty(hexString))
                {
                    // Each even index starts a two-character slice parsed as base 16. For example,
                    // "4142" gives indexes 0 and 2, bytes 0x41 and 0x42, and the text "AB". An odd
                    // length makes the last Substring run past the end and throw, and a non-hex
                    // character throws a FormatException. Both are caught below.
                    byte[] bytes = Enumerable.Range(0, hexString.Length)
                       .Where(x => x % 2 == 0)
                       .Select(x => Convert.ToByte(hexString.Substring(x, 2), 16))
                       .ToArray();
                    // ASCII decoding replaces any byte above 0x7F with '?', so non-ASCII network
                    // names come back altered rather than failing.
                    ascii = System.Text.Encoding.ASCII.GetString(bytes);
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }
            return ascii;
        }

        /// <summary>
        /// Wraps the product configuration probe with an empty-address check, logging and exception
        /// handling. The result is only returned; isPrinterLedmSupported is left as it is.
        /// </summary>
        internal static bool IsLedmUriSupported(string ipAddress)
        {
            LoggerUtil.LogEntry("ipAddress=" + ipAddress);
            bool status = false;
            if (string.IsNullOrEmpty(ipAddress))
            {
                return status;
            }
            try
            {
                if (HttpUtil.IsLedmUriSupported(ipAddress, "/DevMgmt/ProductConfigDyn.xml"))
                {
                    status = true;
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
                status = false;
            }
            LoggerUtil.LogExit($"status = {status}");
            return status;
        }

        /// <summary>
        /// Returns the hardware address of the first connected adapter whose name contains "eth" or
        /// "wifi", ignoring case. Returns an empty string when none qualifies, when support is
        /// missing, or on any error.
        /// </summary>
        internal static string GetMACAddress(string ipAddress)
        {
            LoggerUtil.LogEntry(" ipAddress=" + ipAddress);
            string MacAddress = "";
            if (string.IsNullOrEmpty(ipAddress))
            {
                return MacAddress;
            }
            try
            {
                string url = "/DevMgmt/ProductConfigDyn.xml";
                var isWiFiSupported = HttpUtil.IsLedmUriSupported(ipAddress, url);
                if (isWiFiSupported)
                {
                    // Parses the adapter list directly instead of using GetConnectedAdapters, so
                    // every HardwareConfig is visited, whether or not it sits under an Adapter
                    // element.
                    string xmlUrl = "https://" + ipAddress + "/IoMgmt/Adapters";
                    string response = ReadData(xmlUrl);
                    foreach (XElement xElm in XElement.Parse(response).Descendants(io + "HardwareConfig"))
                    {
                        string conectionType = xElm.Element(dd + "Name").Value;
                        // Convert.ToBoolean accepts "true" or "false" in any case. Any other text,
                        // or a missing IsConnected element, throws and ends the whole search with
                        // an empty result.
                        if (Convert.ToBoolean(xElm.Element(dd + "IsConnected").Value))
                        {
                           
                            // Connected adapters are checked in document order, and the first
                            // Ethernet or Wi-Fi match wins, so a usb adapter is passed over. A
                            // qualifying entry without a MacAddress element throws and yields an
                            // empty result.
                            if (conectionType.ToLower().Contains("eth") || conectionType.ToLower().Contains("wifi"))
                            {
                                MacAddress = xElm.Element(dd + "MacAddress").Value.ToString();
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }
            LoggerUtil.LogExit("MacAddress=" + MacAddress);
            return MacAddress;
        }
    }
}
