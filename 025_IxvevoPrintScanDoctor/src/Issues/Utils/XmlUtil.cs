/*
 * Queries a printer's HTTPS device-management XML resources and extracts identity and network
 * details from them with LINQ to XML. Model name, serial number and product number come from
 * ProductConfigDyn.xml, and each of those readers first asks HttpUtil whether that resource is
 * supported. Address lookups start from the adapters list. For IPv6, each wired or wireless
 * adapter's Protocols resource is tried until a link-local address appears. For the full IP list,
 * addresses are collected from every qualifying adapter's Protocols resource, with a fallback to
 * its active profiles only when that finds nothing. Failures become an empty string, false or
 * null, and the class keeps no state between calls.
 */
using System.Collections.Generic;
using Ixvevo.DataCollection;
using System;
using System.Linq;
using System.Xml.Linq;

namespace Ixvevo.PrintScanDoctor.Issues.Utils
{
    internal class XmlUtil
    {
        /// <summary>
        /// Namespaces are written in the {uri} form that LINQ to XML accepts, so dd + "Name"
        /// converts to a namespace-qualified XName; lookups match only when the device document
        /// uses exactly these namespaces.
        /// </summary>
        private const string dd = "{http://www.hp.com/schemas/imaging/con/dictionaries/1.0/}";
        private const string io = "{http://www.hp.com/schemas/imaging/con/ledm/iomgmt/2008/11/30}";
        private const string map = "{http://www.hp.com/schemas/imaging/con/ledm/resourcemap/2009/01/27}";
        /// <summary>
        /// Each type name serves both as the element holding a protocol's enabled state and as the
        /// prefix of its address element names; for example, IPv4 gives IPv4Addresses, IPv4Address
        /// and IPv4Network.
        /// </summary>
        private const string ipv4 = "IPv4";
        private const string ipv6 = "IPv6";
        private const string eth0 = "eth0";
        private const string wifi0 = "wifi0";
        private const string hardwareConfig = "HardwareConfig";
        /// <summary>
        /// ethernet is compared against the lowercased port type, but the two wifi values keep
        /// their mixed case and must match the device text exactly.
        /// </summary>
        private const string ethernet = "ethernet";
        private const string wifiEmbedded = "wifiEmbedded";
        private const string wifiAccessory = "wifiAccessory";

        /// <summary>
        /// Returns the first IPv6Address whose text starts with fe80 in any case (the link-local
        /// prefix), formatted by CommonUtil.GetFormattedIpv6Address. It returns an empty string
        /// when there is no match or when the fetch or parse fails.
        /// </summary>
        private static string ReadIpV6LinkLocalAddress(string protocolURI)
        {
            LoggerUtil.LogEntry($"{nameof(protocolURI)}={protocolURI}");
            var ipV6Address = "";
            try
            {
                var xml = XElement.Parse(HttpUtil.ReadXmlData(protocolURI));
                var ipv6Addresses = xml.Descendants(dd + "IPv6Address");
                foreach (var item in ipv6Addresses)
                {
                    if (item.Value.ToLower().StartsWith("fe80"))
                    {
                        ipV6Address = CommonUtil.GetFormattedIpv6Address(item.Value);
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                ipV6Address = "";
                LoggerUtil.LogException(e, "");
            }

            LoggerUtil.LogExit($"ipV6Address={ipV6Address}");
            return ipV6Address;
        }

        /// <summary>
        /// Takes the first MakeAndModelBase element of ProductConfigDyn.xml. The result is empty
        /// when the address is empty, when the resource is reported unsupported, or when the fetch
        /// or parse fails; First also throws, and so yields empty, when the element is absent.
        /// </summary>
        internal static string ReadModelNameFromDevice(string ipAddress)
        {
            LoggerUtil.LogEntry($"{nameof(ipAddress)}={ipAddress}");

            var modelName = "";
            if (string.IsNullOrEmpty(ipAddress))
            {
                return modelName;
            }
            if (HttpUtil.IsLedmUriSupported(ipAddress, "/DevMgmt/ProductConfigDyn.xml"))
            {
                string uri = "https://" + ipAddress + "/DevMgmt/ProductConfigDyn.xml";

                try
                {
                    modelName = XElement.Parse(HttpUtil.ReadXmlData(uri)).Descendants(dd + "MakeAndModelBase").First().Value;
                }
                catch (Exception e)
                {
                    modelName = "";
                    LoggerUtil.LogException(e, "");
                }
            }

            LoggerUtil.LogExit($"{nameof(modelName)}={modelName}");
            return modelName;
        }

        /// <summary>
        /// Makes the same requests as the name lookup; an empty name from any failure is still
        /// passed on to CommonUtil.ExtractModelNumber.
        /// </summary>
        internal static string ReadModelNumberFromDevice(string ipAddress)
        {
            var modelName = ReadModelNameFromDevice(ipAddress);
            return CommonUtil.ExtractModelNumber(modelName);
        }

        /// <summary>
        /// The ProductConfigDyn.xml support check gates the whole lookup, although only the
        /// adapters list and the protocol resources are read. ResourceURIs containing Eth or Wifi
        /// (case-sensitive) are tried in document order, and the first non-empty link-local address
        /// ends the loop.
        /// </summary>
        internal static string GetIpV6LinkLocalAddress(string deviceIpAddress)
        {
            LoggerUtil.LogEntry($"ipV4Address={deviceIpAddress}");
            var ipV6Address = "";
            if (string.IsNullOrEmpty(deviceIpAddress))
            {
                return ipV6Address;
            }
            try
            {
                if (HttpUtil.IsLedmUriSupported(deviceIpAddress, "/DevMgmt/ProductConfigDyn.xml"))
                {
                    // Errors in fetching or parsing the adapters list reach the outer catch and
                    // give an empty result. Errors for a single adapter are absorbed inside
                    // ReadIpV6LinkLocalAddress, so the loop moves on to the next adapter.
                    var xml = XElement.Parse(HttpUtil.ReadXmlData("https://" + deviceIpAddress + "/IoMgmt/Adapters"));
                    var protocolURIs = xml.Descendants(dd + "ResourceURI");

                    foreach (var item in protocolURIs)
                    {
                        if (item.Value.Contains("Eth") || item.Value.Contains("Wifi"))
                        {
                            ipV6Address = ReadIpV6LinkLocalAddress("https://" + deviceIpAddress + item.Value + "/Protocols");

                            if (!string.IsNullOrEmpty(ipV6Address))
                            {
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex, "");
            }
            LoggerUtil.LogExit($"{nameof(ipV6Address)}={ipV6Address}");
            return ipV6Address;
        }

        /// <summary>
        /// Reads Serial Number And Product Number From Device.
        /// </summary>
        internal static bool ReadSerialNumberAndProductNumberFromDevice(string ipAddress, out string serialNumber, out string productNumber)
        {
            // Both values come from a single fetch of ProductConfigDyn.xml and succeed together or
            // not at all. If either element is missing, First throws, both outputs are reset to
            // empty and false is returned. The outputs are set to empty before the early return,
            // so callers can always read them.
            LoggerUtil.LogEntry($"{nameof(ipAddress)}={ipAddress}");
            serialNumber = string.Empty;
            productNumber = string.Empty;
            var isSuccess = false;
            if (string.IsNullOrEmpty(ipAddress))
            {
                return isSuccess;
            }
            try
            {
                if (HttpUtil.IsLedmUriSupported(ipAddress, "/DevMgmt/ProductConfigDyn.xml"))
                {
                    string uri = "https://" + ipAddress + "/DevMgmt/ProductConfigDyn.xml";

                    try
                    {
                        var xml = XElement.Parse(HttpUtil.ReadXmlData(uri));

                        serialNumber = xml.Descendants(dd + "SerialNumber").First().Value;

                        productNumber = xml.Descendants(dd + "ProductNumber").First().Value;

                        isSuccess = true;
                    }
                    catch (Exception e)
                    {
                        serialNumber = string.Empty;
                        productNumber = string.Empty;
                        isSuccess = false;
                        LoggerUtil.LogException(e, "");
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex, "");
            }
            LoggerUtil.LogExit($"{nameof(serialNumber)}={serialNumber},{nameof(productNumber)}={productNumber}");
            return isSuccess;
        }

        /// <summary>
        /// Uses the same document and lookup as the combined reader but returns only the product
        /// number; on failure it also logs an info line naming the address.
        /// </summary>
        internal static string ReadProductNumberFromDevice(string ipAddress)
        {
            LoggerUtil.LogEntry($"{nameof(ipAddress)}={ipAddress}");
            var productNumber = string.Empty;
            if (string.IsNullOrEmpty(ipAddress))
            {
                return productNumber;
            }
            try
            {
                if (HttpUtil.IsLedmUriSupported(ipAddress, "/DevMgmt/ProductConfigDyn.xml"))
                {
                    string uri = "https://" + ipAddress + "/DevMgmt/ProductConfigDyn.xml";

                    try
                    {
                        var xml = XElement.Parse(HttpUtil.ReadXmlData(uri));
                        productNumber = xml.Descendants(dd + "ProductNumber").First().Value;
                    }
                    catch (Exception e)
                    {
                        productNumber = string.Empty;
                        LoggerUtil.LogInfo($"Unable to retrieve Product number for ipAddress={ipAddress}");
                        LoggerUtil.LogException(e, "");
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex, "");
            }
            LoggerUtil.LogExit($"{nameof(productNumber)}={productNumber}");
            return productNumber;
        }


        /// <summary>
        /// Returns null when the address is empty or the adapters document can't be read; otherwise
        /// it returns a list that may be empty. Only direct Adapter children of the root are
        /// considered, and ParseResourceUri picks the qualifying ones. The /Profiles/Active pass
        /// runs only when the /Protocols pass found no address across all adapters.
        /// </summary>
        internal static List<string> GetIPAddressesFromLEDM(string ipAddress)
        {
            LoggerUtil.LogEntry($"{nameof(ipAddress)}={ipAddress}");
            List<string> ipAddressList = null;
            if (string.IsNullOrEmpty(ipAddress))
            {
                return ipAddressList;
            }
            try
            {
                var adaptersXml = ReadXmlData("https://" + ipAddress + "/IoMgmt/Adapters");
                if (adaptersXml != null)
                {
                    var adapters = from el in adaptersXml.Elements(io + "Adapter")
                                   select el;
                    ipAddressList = new List<string>();
                    if (adapters != null)
                    {
                        foreach (var adapter in adapters)
                        {
                            string resourceUri = ParseResourceUri(adapter);
                            if (!string.IsNullOrEmpty(resourceUri))
                            {
                                resourceUri += "/Protocols";
                                List<string> ipAddressListFromProtocol = GetIPFromProtocol(ipAddress, resourceUri);
                                if (ipAddressListFromProtocol?.Count > 0)
                                {
                                    ipAddressList.AddRange(ipAddressListFromProtocol);
                                }
                            }
                        }
                    }

                    // The adapters query is lazy, so this second loop re-evaluates it over the
                    // document that is already parsed, without making a new request.
                    if (ipAddressList?.Count == 0)
                    {
                        if (adapters != null)
                        {
                            foreach (var adapter in adapters)
                            {
                                string resourceUri = ParseResourceUri(adapter);
                                if (!string.IsNullOrEmpty(resourceUri))
                                {
                                    resourceUri += "/Profiles/Active";
                                    List<string> ipAddressListFromActiveProfiles = GetIPFromActiveProfiles(ipAddress, resourceUri);
                                    if (ipAddressListFromActiveProfiles?.Count > 0)
                                    {
                                        ipAddressList.AddRange(ipAddressListFromActiveProfiles);
                                    }
                                }
                            }
                        }
                    }


                }
            }
            catch (Exception ex)
            {
                // An exception in the middle of the walk, such as one from ParseResourceUri on an
                // adapter that lacks an expected element, stops collection and returns what was
                // added before it.
                LoggerUtil.LogException(ex, "");
            }
            LoggerUtil.LogExit($"");
            return ipAddressList;
        }

        /// <summary>
        /// Delegates to PrinterInfo; any exception it raises is logged and yields an empty string.
        /// </summary>
        internal static string GetMACAddress(string ipAddress)
        {
            LoggerUtil.LogEntry($"{nameof(ipAddress)}={ipAddress}");
            var macAddress = "";

            if (string.IsNullOrEmpty(ipAddress))
            {
                return macAddress;
            }

            try
            {
                var printerInfo = new PrinterInfo(ipAddress);
                macAddress = printerInfo.GetMACAddress();
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex, "");
            }

            LoggerUtil.LogExit($"MacAddress={macAddress}");
            return macAddress;
        }

        /// <summary>
        /// Returns the first ResourceURI under ResourceNode/ResourceLink only when the
        /// HardwareConfig Name is eth0 or wifi0 in any case and the port type qualifies; otherwise
        /// it returns an empty string, which callers skip. There is no catch here: a missing Name,
        /// port type or URI makes FirstOrDefault return null, reading Value then throws, and the
        /// exception reaches GetIPAddressesFromLEDM.
        /// </summary>
        private static string ParseResourceUri(XElement adapter)
        {
            LoggerUtil.LogEntry("");

            var resourceUri = string.Empty;
            string hwdName = adapter.Descendants(io + hardwareConfig).Descendants(dd + "Name").FirstOrDefault().Value;
            LoggerUtil.LogInfo($"{nameof(hwdName)}={hwdName}");
            if (hwdName.ToLower().Equals(eth0) || hwdName.ToLower().Equals(wifi0))
            {
                string deviceConectivityPortType = adapter.Descendants(io + hardwareConfig).Descendants(dd + "DeviceConnectivityPortType").FirstOrDefault().Value;
                LoggerUtil.LogInfo($"DeviceConnectivityPortType={deviceConectivityPortType}");
                if (deviceConectivityPortType.ToLower().Equals(ethernet) ||
                    deviceConectivityPortType.Equals(wifiEmbedded) ||
                    deviceConectivityPortType.Equals(wifiAccessory))
                {
                    resourceUri = adapter.Descendants(map + "ResourceNode")
                            .Descendants(map + "ResourceLink")
                            .Descendants(dd + "ResourceURI").FirstOrDefault().Value;

                    LoggerUtil.LogInfo($"Uri for {deviceConectivityPortType} type is {nameof(resourceUri)}={resourceUri}");
                }
            }
            LoggerUtil.LogExit("");
            return resourceUri;
        }

        /// <summary>
        /// The uri argument is the path after the host. For each direct Protocol child, the IPv4
        /// address is added and then the IPv6 address, each only if that type is enabled. The
        /// method returns null when the document can't be read; otherwise it returns a list that
        /// may be empty.
        /// </summary>
        private static List<string> GetIPFromProtocol(string ipAddress, string uri)
        {
            LoggerUtil.LogEntry($"{nameof(ipAddress)}={ipAddress}, uri={uri}");
            List<string> ipList = null;
            try
            {
                var protocolsXml = ReadXmlData("https://" + ipAddress + uri);
                if (protocolsXml != null)
                {
                    var protocols = from el in protocolsXml.Elements(io + "Protocol")
                                    select el;
                    if (protocols != null)
                    {
                        ipList = new List<string>();
                        foreach (var prt in protocols)
                        {
                            string ipType = ipv4;
                            ReadIpFromProtocolElement(prt, ipList, ipType);
                            ipType = ipv6;
                            ReadIpFromProtocolElement(prt, ipList, ipType);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LoggerUtil.LogException(e, "");
            }
            LoggerUtil.LogExit("");
            return ipList;
        }

        /// <summary>
        /// Follows the same shape as GetIPFromProtocol, but it reads the NetworkProfile children of
        /// the active profiles resource.
        /// </summary>
        private static List<string> GetIPFromActiveProfiles(string ipAddress, string uri)
        {
            LoggerUtil.LogEntry($"{nameof(ipAddress)}={ipAddress}, uri={uri}");
            List<string> ipList = null;
            try
            {
                var profilesXml = ReadXmlData("https://" + ipAddress + uri);
                if (profilesXml != null)
                {
                    var profiles = from el in profilesXml.Elements(io + "NetworkProfile")
                                   select el;
                    if (profiles != null)
                    {
                        ipList = new List<string>();
                        foreach (var profile in profiles)
                        {
                            string ipType = ipv4;
                            ReadIpFromProfileElement(profile, ipList, ipType);
                            ipType = ipv6;
                            ReadIpFromProfileElement(profile, ipList, ipType);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LoggerUtil.LogException(e, "");
            }
            LoggerUtil.LogExit("");
            return ipList;
        }

        /// <summary>
        /// Adds at most one address: the first dd:&lt;type&gt;Address under
        /// Addresses/&lt;type&gt;Addresses/&lt;type&gt;Address, and only when the first
        /// dd:&lt;type&gt; text is exactly enabled (case-sensitive). A missing element throws on
        /// Value; the exception is caught here, so only this type is skipped and the caller still
        /// tries the other one.
        /// </summary>
        private static void ReadIpFromProtocolElement(XElement xElement, List<string> ipList, string ipType)
        {
            LoggerUtil.LogEntry($"{nameof(ipType)}={ipType}");
            try
            {
                var linkState = xElement.Descendants(dd + ipType).FirstOrDefault().Value;
                if ("enabled" == linkState)
                {
                    var otherIpProtocolAddresses = from el in xElement.Elements(io + "Addresses").Elements(io + ipType + "Addresses").Elements(io + ipType + "Address")
                                                   select el;
                    ipList.Add(otherIpProtocolAddresses.Descendants(dd + ipType + "Address").FirstOrDefault().Value);
                    LoggerUtil.LogInfo($"Retrieved IP from protocol element is, ipAddress={ipList[ipList.Count - 1]}");
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex, "");
            }
            LoggerUtil.LogExit("");
        }

        /// <summary>
        /// Reads both the enabled state and dd:IPAddress from under io:&lt;type&gt;Network, for
        /// example IPv4Network. Only the first address is added, and a missing element is caught
        /// here.
        /// </summary>
        private static void ReadIpFromProfileElement(XElement xElement, List<string> ipList, string ipType)
        {
            LoggerUtil.LogEntry($"{nameof(ipType)}={ipType}");
            try
            {
                var linkState = xElement.Descendants(io + ipType + "Network").Descendants(dd + ipType).FirstOrDefault().Value;
                if ("enabled" == linkState)
                {
                    var otherIpProtocolAddresses = from el in xElement.Elements(io + ipType + "Network")
                                                   select el;
                    ipList.Add(otherIpProtocolAddresses.Descendants(dd + "IPAddress").FirstOrDefault().Value);
                    LoggerUtil.LogInfo($"Retrieved IP from profile element is, ipAddress={ipList[ipList.Count - 1]}");
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex, "");
            }
            LoggerUtil.LogExit("");
        }

        /// <summary>
        /// Reports any failure in the request or in the XML as null instead of throwing; the
        /// callers in this class test for null.
        /// </summary>
        private static XElement ReadXmlData(string uri)
        {
            LoggerUtil.LogEntry($"{nameof(uri)}={uri}");

            XElement xml = null;

            try
            {
                xml = XElement.Parse(HttpUtil.ReadXmlData(uri));
            }
            catch (Exception e)
            {
                LoggerUtil.LogException(e, "");
            }
            LoggerUtil.LogExit("");
            return xml;
        }
    }
}
