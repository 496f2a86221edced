/*
 * Resolves which port a print queue uses, reads printer IP addresses and friendly names from the
 * registry, checks whether the printer answers, and creates and assigns a TCP/IP port to an
 * offline queue. The readers choose their path from the port name's prefix: "usb" ports are
 * handled by device discovery or skipped, "WSD-" ports go through GetWsdPortContainerId and then
 * the container keys, and other names are checked against the TCP/IP port list. Most readers log
 * exceptions and return an empty string rather than throwing. CreateAndAssignPort first records
 * the online result, then derives the port name and address with GetIpOrHostNameForCreatePort,
 * creates the port only if it is missing, and switches the queue to it through SetPrinterPort. The
 * only static field is the portPrefixes array.
 */
using Ixvevo.PrintScanDoctor.Enums;
using Ixvevo.PrintScanDoctor.Helpers;
using Ixvevo.PrintScanDoctor.Issues.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;

namespace Ixvevo.PrintScanDoctor.Issues.Utils
{
    /// <summary>
    /// Port util for port related operations
    /// </summary>
    internal static class PortUtil
    {
        #region Public Methods


        /// <summary>
        /// Gets the port name from pnp device instance identifier.
        /// </summary>
        /// <param name="strPrinterName">Name of the string printer.</param>
        /// <returns></returns>
        internal static string GetPortNameFromPnpDeviceInstanceId(string strPrinterName)
        {
            LoggerUtil.LogEntry("strPrinterName=" + strPrinterName);

            string portName = string.Empty;
            // Empty names and queues that PrintQueueHelper treats as standard OS queues return an
            // empty string before any device instance ID is looked up.
            if (string.IsNullOrEmpty(strPrinterName) || PrintQueueHelper.IsStandardOSPrintQueue(strPrinterName))
            {
                LoggerUtil.LogInfo("Skipping standard or empty Print queue name. [" + strPrinterName + "]");
                return portName;
            }
            try
            {

                string deviceInstanceId = CommonUtil.GetDeviceInstanceId(strPrinterName);

                LoggerUtil.LogInfo("Fetch Device Instance Id, deviceInstanceId=" + deviceInstanceId);

                if (!string.IsNullOrEmpty(deviceInstanceId))
                {
                    // The "usb" test is case-insensitive. A USB ID is split on '&' and its fourth
                    // segment is taken, so "USB\A&B&C&D" gives "D". Any other ID is split on '\'
                    // and its third segment is taken, so "SWD\PRINTENUM\X" gives "X".
                    if (deviceInstanceId.ToLower().StartsWith("usb"))
                    {
                        // An ID with too few segments throws IndexOutOfRangeException, which the
                        // catch below turns into an empty port name.
                        portName = deviceInstanceId.Split('&')[3];
                    }
                    else
                    {
                        portName = deviceInstanceId.Split('\\')[2];
                    }
                }
            }
            catch (Exception e)
            {
                portName = string.Empty;
                LoggerUtil.LogException(e);
            }
            LoggerUtil.LogExit("portName=" + portName);
            return portName;
        }


        /// <summary>
        /// Checks the printer connection. For an IP printer ping the printer to see if it is connected.
        /// </summary>
        /// <param name="diagnosticData">The diagnostic data.</param>
        /// <returns>Returns true if the printer is reachable at the port</returns>>
        internal static bool CheckPrinterConnection(DiagnosticsData diagnosticData, string matchingPortname = null)
        {
            LoggerUtil.LogEntry();

            bool deviceReachable = false;

            // Roam queues count as reachable without any probe. PrintQueueData.PortName must not
            // be null for the USB test that follows.
            if (diagnosticData.PrintQueueData.IsRoamQueue)
            {
                deviceReachable = true;
                return deviceReachable;
            }

            // A port starting with "usb" in any case counts as reachable only if
            // DeviceDiscoveryUtil finds a matching USB device. Every other port is pinged.
            if (diagnosticData.PrintQueueData.PortName.ToLower().StartsWith("usb"))
            {
                DeviceDiscoveryUtil deviceDiscover = new DeviceDiscoveryUtil();
                if (deviceDiscover.DiscoverMatchingUsbDevice(diagnosticData) != null)
                {
                    deviceReachable = true;
                }
            }
            else
            {
                LoggerUtil.LogInfo("Pinging the device. IpAddress=" + diagnosticData.PrintQueueData.IpAddress);
                // When a matching port name is given, the address to ping is read from the
                // registry for that port, and the queue's stored IpAddress is ignored. An empty
                // registry result is passed to Ping as it is.
                if (!string.IsNullOrEmpty(matchingPortname))
                {
                    deviceReachable = HttpUtil.Ping(ReadPrinterPortIpAddress(matchingPortname));
                }
                else
                {
                    deviceReachable = HttpUtil.Ping(diagnosticData.PrintQueueData.IpAddress);
                }
            }
            LoggerUtil.LogInfo(string.Format("Method Exit. deviceReachable={0}", deviceReachable));
            return deviceReachable;
        }


        /// <summary>
        /// Finds the matching printer port varible from all print queues
        /// Updates the ip address variable
        /// </summary>
        /// <param name="diagnosticData">The diagnostic data.</param>
        /// <returns>Returns the matching port name</returns>
        internal static string FindMatchingPrinterPort(DiagnosticsData diagnosticData)
        {
            string matchingPortName = string.Empty;

            // All lookups and IP assignments below work on this copy of the queue data, and only
            // the port name is returned to the caller. The IP chosen for the copy appears only in
            // the exit log.
            PrintQueue queueData = diagnosticData.PrintQueueData.ShallowCopy();

            LoggerUtil.LogEntry();

            // Priority order: the roam queue port first, then the offline-fix port, and only if
            // both of those are absent, the port recorded when the queue was created.
            if (queueData.IsRoamQueue)
            {
                matchingPortName = queueData.RoamQueuePortName;
            }
            else if (!string.IsNullOrWhiteSpace(queueData.PrinterOfflineFixPortName) && !string.IsNullOrWhiteSpace(queueData.PrinterOfflineFixPortIPAddress))
            {
                matchingPortName = queueData.PrinterOfflineFixPortName;
                queueData.IpAddress = queueData.PrinterOfflineFixPortIPAddress;
            }
            else
            {
                LoggerUtil.LogInfo("QueueCreationTimePortName=" + queueData.QueueCreationTimePortName);

                // Only creation-time ports starting with "usb" or "wsd-" (in any case) are
                // matched. A TCP/IP or other creation-time port leaves the result empty.
                if (!string.IsNullOrEmpty(queueData.QueueCreationTimePortName))
                {
                    if (queueData.QueueCreationTimePortName.ToLower().StartsWith("usb"))
                    {
                        matchingPortName = queueData.QueueCreationTimePortName;
                    }
                    else if (queueData.QueueCreationTimePortName.ToLower().StartsWith("wsd-"))
                    {
                        matchingPortName = queueData.QueueCreationTimePortName;
                        // The WSD address is re-read from the registry when the copy has no IP or
                        // when the creation-time port differs from the current port (compared
                        // case-insensitively). The stored IP is kept only when it belongs to that
                        // same port.
                        if (string.IsNullOrEmpty(queueData.IpAddress) || !matchingPortName.ToLower().Equals(queueData.PortName.ToLower()))
                        {
                            queueData.IpAddress = ReadWsdPortIPAddress(matchingPortName);
                        }
                    }
                }
            }
            LoggerUtil.LogExit("matchingPortName = " + matchingPortName + ", IP Address = " + queueData.IpAddress);
            return matchingPortName;
        }


        /// <summary>
        /// Reads the friendly name from the given container registry path
        /// </summary>
        /// <param name="containerIdRegPath">Container registry path</param>
        /// <param name="excludeHostName">if set to <c>true</c> [exclude host name].</param>
        /// <returns>Returns the friendly name</returns>
        internal static string TryReadContainerIdFriendlyName(string containerIdRegPath, bool excludeHostName = true)
        {
            LoggerUtil.LogEntry("containerIdRegPath = [" + containerIdRegPath + "]");

            string friendlyName = string.Empty;
            // A null or empty path returns an empty string without touching the registry.
            if (string.IsNullOrEmpty(containerIdRegPath))
            {
                return friendlyName;
            }
            try
            {
                friendlyName = RegistryUtil.GetRegistryValue(containerIdRegPath, "FriendlyName");

                // With excludeHostName set, a value containing "(" keeps the text inside the
                // parentheses, so "A (B)" gives "B". Otherwise a value containing "[" keeps the
                // text before the bracket, so "A [B]" gives "A". Parentheses are checked first, so
                // a value with both is handled by the "(" rule.
                if (excludeHostName && !string.IsNullOrEmpty(friendlyName))
                {
                    if (friendlyName.Contains("("))
                    {
                        char[] charSeperator = new char[] { '(', ')' };
                        friendlyName = friendlyName.Split(charSeperator)[1].Trim();
                    }
                    else if (friendlyName.Contains("["))
                    {
                        char[] charSeperator = new char[] { '[', ']' };
                        friendlyName = friendlyName.Split(charSeperator)[0].Trim();
                    }
                }
            }
            catch (Exception e)
            {
                LoggerUtil.LogException(e);
            }
            LoggerUtil.LogEntry("friendlyName = [" + friendlyName + "]");
            return friendlyName;
        }


        /// <summary>
        /// Gets the container ID from Windows Registry and returns corresponding friendly
        /// </summary>
        /// <param name="containerID">The container ID.</param>
        /// <param name="excludeHostName">if set to <c>true</c> [exclude host name].</param>
        /// <returns></returns>
        internal static string GetContainerIdFriendlyName(string containerID, bool excludeHostName)
        {
            string friendlyName = string.Empty;
            // Three registry locations are tried in order, and the first non-blank name wins. The
            // IPP location is the last resort, and its result is returned even when it is blank.
            friendlyName = TryReadContainerIdFriendlyName("HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Enum\\SWD\\DAFWSDProvider\\urn:uuid:" + containerID, excludeHostName);
            if (!string.IsNullOrWhiteSpace(friendlyName))
            {
                return friendlyName;
            }

            friendlyName = TryReadContainerIdFriendlyName("HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Enum\\SWD\\DAFWSDProvider\\urn:" + containerID, excludeHostName);
            if (!string.IsNullOrWhiteSpace(friendlyName))
            {
                return friendlyName;
            }

            friendlyName = TryReadContainerIdFriendlyName("HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Enum\\SWD\\IPP\\" + containerID, excludeHostName);
            return friendlyName;
        }


        /// <summary>
        /// Reads the print queue port friendly name. The friendly name is read from Registry
        /// <para>HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Enum\SWD\PRINTENUM\WSD-a1f93fd7-45b6-4c03-b6ab-a5de4885826b</para>
        /// <para>HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Enum\SWD\DAFWSDProvider\urn:uuid:a27bd7df-04dc-48e6-b71c-26e0c269ab69</para>
        /// <para>HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Enum\SWD\DAFWSDProvider\urn:a27bd7df-04dc-48e6-b71c-26e0c269ab69</para>
        /// <para>HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Enum\SWD\IPP\a27bd7df-04dc-48e6-b71c-26e0c269ab69</para>
        /// </summary>
        /// <param name="portName">Port name from Printer Queue </param>
        /// <returns>Friendly name of printer</returns>
        internal static string ReadWsdPortFriendlyName(string portName, bool excludeHostName = true)
        {
            LoggerUtil.LogEntry("portName=" + portName);
            string friendlyName = string.Empty;
            // The "WSD-" prefix check is case-sensitive here, so a port written as "wsd-..."
            // returns an empty name. FindMatchingPrinterPort compares the same prefix
            // case-insensitively.
            if (string.IsNullOrEmpty(portName) || !portName.StartsWith("WSD-"))
            {
                return friendlyName;
            }
            // An empty container ID means the PRINTENUM entry could not be read or parsed, so no
            // container key is queried.
            string containerID = GetWsdPortContainerId(portName);
            if (string.IsNullOrEmpty(containerID))
            {
                return friendlyName;
            }

            friendlyName = GetContainerIdFriendlyName(containerID, excludeHostName);

            LoggerUtil.LogExit("friendlyName=" + friendlyName);
            return friendlyName;
        }


        /// <summary>
        /// Reads the container identifier friendly name from Windows registry using container ID
        /// <para>HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Enum\SWD\PRINTENUM\WSD-a1f93fd7-45b6-4c03-b6ab-a5de4885826b</para>
        /// <para>HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Enum\SWD\DAFWSDProvider\urn:uuid:a27bd7df-04dc-48e6-b71c-26e0c269ab69</para>
        /// <para>HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Enum\SWD\DAFWSDProvider\urn:a27bd7df-04dc-48e6-b71c-26e0c269ab69</para>
        /// <para>HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Enum\SWD\IPP\a27bd7df-04dc-48e6-b71c-26e0c269ab69</para>
        /// </summary>
        /// <param name="containerID">The container identifier.</param>
        /// <param name="excludeHostName">if set to <c>true</c> [exclude host name].</param>
        /// <returns>Printer friendly name</returns>
        internal static string ReadContainerIdFriendlyName(string containerID, bool excludeHostName = true)
        {
            LoggerUtil.LogEntry("ContainerID=" + containerID);
            string friendlyName = string.Empty;
            // This takes the container ID directly and skips the PRINTENUM lookup that
            // ReadWsdPortFriendlyName does first. The later lookup steps are the same.
            if (string.IsNullOrEmpty(containerID))
            {
                return friendlyName;
            }

            friendlyName = GetContainerIdFriendlyName(containerID, excludeHostName);

            LoggerUtil.LogExit("friendlyName=" + friendlyName);
            return friendlyName;
        }


        /// <summary>
        /// Gets the WSD port container identifier.
        /// If portName does not start with 'WSD-' returns Empty String
        /// if port name is WSD-2A1F07BB-2857-4F40-A6E9-34C581FCAF96
        /// retuns 2A1F07BB-2857-4F40-A6E9-34C581FCAF96
        /// </summary>
        /// <param name="portName">Name of the port.</param>
        /// <returns>Container ID</returns>
        internal static string GetWsdPortContainerId(string portName)
        {
            LoggerUtil.LogEntry("portName=" + portName);
            string containerID = string.Empty;
            // The "WSD-" prefix is checked case-sensitively. Any other name returns an empty
            // string without reading the registry.
            if (string.IsNullOrEmpty(portName) || !portName.StartsWith("WSD-"))
            {
                return containerID;
            }

            try
            {
                containerID = RegistryUtil.GetRegistryValue("HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Enum\\SWD\\PRINTENUM\\" + portName, "ContainerID");
                char[] charSeperator = new char[] { '{', '}' };
                // The registry value is stored with braces. Splitting "{X}" on '{' and '}' gives
                // "", "X" and "", so index 1 is the bare ID. A value without braces throws, and
                // the catch turns that into an empty ID.
                containerID = containerID.Split(charSeperator)[1];

            }
            catch (Exception e)
            {
                containerID = string.Empty;
                LoggerUtil.LogException(e);
            }
            LoggerUtil.LogExit("containerID=" + containerID);
            return containerID;
        }


        /// <summary>
        /// Reads the print queue port IP address
        ///<para>HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Enum\SWD\PRINTENUM\USB Ports</para>
        ///<para>HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Enum\SWD\PRINTENUM\WSD-3c84a73d-5179-4dad-8ed4-0c3f356208b5</para>
        ///<para>HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Print\Monitors\Standard TCP/IP Port\Ports\</para>
        ///<para>HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Enum\SWD\DAFWSDProvider\urn:uuid:a27bd7df-04dc-48e6-b71c-26e0c269ab69</para>
        /// </summary>
        /// <param name="portName">Port name from Printer Queue </param>
        /// <returns>IP Address</returns>
        internal static string ReadPrinterPortIpAddress(string portName)
        {
            LoggerUtil.LogEntry("portName=" + portName);
            string ipAddress = string.Empty;

            // Ports containing "usb" anywhere in the name (in any case) have no IP and return
            // empty. WSD ports are resolved through their container key. Names found in the TCP/IP
            // port list read the port's HostName. Any other port returns an empty string.
            if (!string.IsNullOrEmpty(portName) && !portName.ToLower().Contains("usb"))
            {
                if (portName.StartsWith("WSD-"))
                {
                    ipAddress = ReadWsdPortIPAddress(portName);
                }
                else if (IsTcpIpPrinterPort(portName))
                {
                    // This branch returns straight away, so the exit log below records only the
                    // WSD and empty results.
                    return ReadTcpIpPortIpAddress(portName);
                }
            }
            LoggerUtil.LogExit("ipAddress=" + ipAddress);
            return ipAddress;
        }


        /// <summary>
        /// Get the print queue TCP/IP IP Address from the UI registry
        /// <para>HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Print\Monitors\Standard TCP/IP Port\Ports\</para>
        /// </summary>
        /// <param name="portName">TCP/IP port name</param>
        /// <returns>TCP/IP IP Address read from registry</returns>
        internal static string ReadTcpIpPortIpAddress(string portName)
        {
            LoggerUtil.LogEntry("portName=" + portName);
            string ipAddress = string.Empty;
            try
            {
                // The HostName value of the Standard TCP/IP port key is returned unchanged unless
                // it contains a colon. A colon is taken to mean an IPv6 address, which CommonUtil
                // reformats.
                ipAddress = RegistryUtil.GetRegistryValue("HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Control\\Print\\Monitors\\Standard TCP/IP Port\\Ports\\" + portName, "HostName");

                if (ipAddress.Contains(':'))
                {
                    ipAddress = CommonUtil.GetFormattedIpv6Address(ipAddress);
                }
            }
            catch (Exception e)
            {
                LoggerUtil.LogException(e);
            }
            LoggerUtil.LogExit("ipAddress=" + ipAddress);
            return ipAddress;
        }


        /// <summary>
        /// Read WSD port IP Address by reading the Print Queue Port IP Address from WSD container registry
        /// <para>HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Enum\SWD\PRINTENUM\WSD-a1f93fd7-45b6-4c03-b6ab-a5de4885826b</para>
        /// <para>HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Enum\SWD\DAFWSDProvider\urn:uuid:a27bd7df-04dc-48e6-b71c-26e0c269ab69</para>
        /// </summary>
        /// <param name="portName">Port name from Printer Queue </param>
        /// <returns>WSD Port IP Address read from registry </returns>
        internal static string ReadWsdPortIPAddress(string portName)
        {
            LoggerUtil.LogEntry("portName=" + portName);
            string ipAddress = string.Empty;

            // A WSD address can be read only after the port's container ID is known. Without one,
            // the method returns empty before building the DAFWSDProvider path.
            string containerIDExValue = GetWsdPortContainerId(portName);
            if (string.IsNullOrEmpty(containerIDExValue))
            {
                return ipAddress;
            }

            // Only the "urn:uuid:" form of the container key is read here, unlike the
            // friendly-name lookup, which also tries "urn:" and IPP.
            string deviceContainerPath = "HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Enum\\SWD\\DAFWSDProvider\\urn:uuid:" + containerIDExValue;

            try
            {
                string deviceLocation = RegistryUtil.GetRegistryValue(deviceContainerPath, "LocationInformation");

                if (deviceLocation.Contains("["))//IsIPv6
                {
                    //[fe80::d502:9412:61ec:d4df%14]:5357/?12
                    ipAddress = CommonUtil.GetFormattedIpv6Address(deviceLocation);
                }
                else
                {
                    char[] charSeperator = new char[] { '/', ':' };
                    ipAddress = deviceLocation.Split(charSeperator)[3];
                }
            }
            catch (Exception e)
            {
                ipAddress = string.Empty;
                LoggerUtil.LogException(e);
            }
            LoggerUtil.LogExit("ipAddress=" + ipAddress);
            return ipAddress;
        }


        /// <summary>
        /// Determines whether the port is a TCP/IP printer port
        /// </summary>
        /// <param name="portName">Port Name</param>
        /// <returns>
        ///   <c>true</c> if port name is TCP/IP port; otherwise, <c>false</c>.
        /// </returns>
        internal static bool IsTcpIpPrinterPort(string portName)
        {
            LoggerUtil.LogEntry("portName=" + portName);
            bool isTcpIpPort = false;
            // USB and WSD names are ruled out before the TCP/IP port list is fetched. Null or
            // empty names return false.
            if (string.IsNullOrEmpty(portName) || portName.ToLower().Contains("usb") || portName.ToLower().StartsWith("wsd-"))
            {
                return isTcpIpPort;
            }

            List<string> tcpipPortsList = PrintUtil.GetTcpIpPrinterPortsList();

            if (tcpipPortsList != null)
            {
                // Matching is exact and case-sensitive. A null list or null entries simply leave
                // the result false.
                foreach (string tcpipPort in tcpipPortsList)
                {
                    if (tcpipPort != null && tcpipPort.Equals(portName))
                    {
                        isTcpIpPort = true;
                        break;
                    }
                }
            }

            LoggerUtil.LogExit(string.Format("isTcpIpPort={0}", isTcpIpPort));
            return isTcpIpPort;
        }

        #endregion Public Methods

        /// <summary>
        /// Known port-name prefixes. The IP6_ and IP4_ forms are the ones
        /// GetIpOrHostNameForCreatePort builds.
        /// </summary>
        private static string[] portPrefixes = { "IPH_", "IP6_", "IP4_" };

        /// <summary>
        /// Gets the Ip-Address or host name and port name.
        /// </summary>
        /// <param name="diagnosticsData">The diagnostics data.</param>
        /// <param name="modelName">Name of the model.</param>
        /// <param name="PortName">Name of the port.</param>
        /// <returns></returns>
        internal static string GetIpOrHostNameForCreatePort(DiagnosticsData diagnosticsData, string modelName, out string PortName)
        {
            LoggerUtil.LogEntry("modelName=" + modelName);
            // Manually return the deviceIpAddress. As of now we cant fetch the ipv6 address. 
            // Because we dont know the netmask and gateway ip-address.
            string deviceIpAddress = diagnosticsData.RealDeviceData.IpAddress;
            string hostname = diagnosticsData.RealDeviceData.HostName;
            // A device address that already contains a colon is treated as IPv6 and returned
            // unchanged. Its port name is "IP6_" plus the container ID, so the name does not
            // change when the address does. RealDeviceData.IpAddress must not be null.
            if (deviceIpAddress.Contains(":"))
            {
                PortName = "IP6_" + diagnosticsData.RealDeviceData.ContainerId;
                return deviceIpAddress;
            }
            // For an IPv4 device, a link-local IPv6 address is looked up from the XML data. That
            // address is used only if it answers a ping, called here with the argument 2.
            string linkLocalIP6 = XmlUtil.GetIpV6LinkLocalAddress(deviceIpAddress);

            if (!string.IsNullOrEmpty(linkLocalIP6) && HttpUtil.Ping(linkLocalIP6, 2))
            {
                PortName = "IP6_" + diagnosticsData.RealDeviceData.ContainerId;
                return linkLocalIP6;
            }

            // The fallback keeps IPv4. For example, container ID "abc" and address "n.n.n.n" give
            // the port name "IP4_abc_n.n.n.n". The modelName parameter is used only in the entry
            // log.
            PortName = "IP4_" + diagnosticsData.RealDeviceData.ContainerId + '_' + deviceIpAddress;
            LoggerUtil.LogExit("deviceIpAddress=" + deviceIpAddress);
            return deviceIpAddress;
        }


        /// <summary>
        /// Create and assign port
        /// </summary>
        /// <param name="issue">The issue.</param>
        /// <param name="device">The device.</param>
        /// <param name="diagnosticsData">The diagnostic data.</param>
        /// <returns></returns>
        internal static bool CreateAndAssignPort(Issue issue, Device device, DiagnosticsData diagnosticsData)
        {
            LoggerUtil.LogEntry();

            bool deviceFixed = false;
            //Update the IpAddress and serial number into queue data
            diagnosticsData.UpdateDeviceData(device);

            // The online check is recorded as successful, together with the found device's name
            // and IP, before any port work starts.
            string result = Messages.ActionMessages[FixActionId.CheckDeviceOnline] + " (Result: Found device [" + device.FullName + "] with IP [" + device.IpAddress + "]";
            issue.UpdateFixResultInfo(true, DetectedProblemId.PrinterStateOffline, FixActionId.CheckDeviceOnline, result);
            issue.UpdateFixResultInfo(device.IpAddress);

            //Create and assign port to the queue
            string ipOrHostName = GetIpOrHostNameForCreatePort(diagnosticsData, device.FullName, out string newPortName); 
            LoggerUtil.LogInfo("ipOrHostName=" + ipOrHostName + ", newPortName=" + newPortName);

            //check the port is already created, If the port is not created then go for creation of the port.
            if (!PrintUtil.CheckPortExists(newPortName))
            {
                bool isPortCreated = PrintUtil.CreateTcpIpPort(newPortName, ipOrHostName);
                string formattedResult = ">>" + "Created " + newPortName;
                // Dots in the result text become dashes, so "Created IP4_abc_n.n.n.n" is recorded
                // as "Created IP4_abc_n-n-n-n".
                formattedResult = formattedResult.Replace('.', '-');

                issue.UpdateFixResultInfo(isPortCreated, DetectedProblemId.PrinterStateOffline, FixActionId.CreateTcpIpPort, formattedResult);
            }
            // When the queue already uses this port (compared case-insensitively), no assignment
            // is made and the method returns false.
            if (!newPortName.ToLower().Equals(diagnosticsData.PrintQueueData.PortName.ToLower()))
            {
                deviceFixed = SetPrinterPort(diagnosticsData.PrintQueueData, newPortName);

                string formattedResult = ">>" + diagnosticsData.PrintQueueData.PortName + ">>" + newPortName;
                formattedResult = formattedResult.Replace('.', '-');

                issue.UpdateFixResultInfo(deviceFixed, DetectedProblemId.PrinterStateOffline, FixActionId.AssignNewPrinterPort, formattedResult);

                //Update ipv6 address and mac address to NdpTable
                if (newPortName.StartsWith("IP6_"))
                {
                    CommonUtil.CheckAndAddIpv6DetailsToNDPTable(ipOrHostName, issue, diagnosticsData);
                }
            }
            // The final queue data records the new port name whether or not creation or assignment
            // succeeded.
            diagnosticsData.finalPrintQueueData.PortName = newPortName;
            LoggerUtil.LogExit();
            return deviceFixed;
        }

        /// <summary>
        /// Updates the port name in the print queue with the given portname
        /// </summary>
        /// <param name="queueData">PrintQueue data from diagnostic data</param>
        /// <param name="portName">New port name</param>
        /// <returns>true if operation successful</returns>
        internal static bool SetPrinterPort(PrintQueue queueData, string portName)
        {
            LoggerUtil.LogEntry("[Portname =" + portName + "]");
            bool result = false;
            // A blank current port or a blank new port returns false without calling PrintUtil.
            if (string.IsNullOrWhiteSpace(queueData.PortName) || string.IsNullOrWhiteSpace(portName))
            {
                return result;
            }

            // Equal names (compared case-insensitively) count as success without any call that
            // changes the queue.
            if (portName.Equals(queueData.PortName, StringComparison.OrdinalIgnoreCase)) //Port nae can be case insensitive
            {
                result = true;
                return result;
            }

            result = PrintUtil.SetPrinterPort(queueData.QueueName, portName);
            LoggerUtil.LogExit(string.Format("[result ={0}]", result));
            return result;
        }

        /// <summary>
        /// Get the IPV6 Address and the Mac Address from the XML file under the IPV6 address.
        /// </summary>
        /// <param name="ipOrHostName">Ip address or Host name</param>
        /// <param name="ipv6Address">The ipv6 address.</param>
        /// <param name="fomattedMacAddress">The fomatted mac address.</param>
        internal static void GetIPV6AddressAndMacAddress(string ipOrHostName, out string ipv6Address, out string fomattedMacAddress)
        {
            LoggerUtil.LogEntry("ipOrHostName=" + ipOrHostName);
            // Both outputs start as null, so callers get null for any input that is not
            // link-local.
            fomattedMacAddress = null;
            ipv6Address = null;
            try
            {
                // Only addresses containing "fe80::" (in any case) are looked up. Brackets are
                // trimmed from the result, so "[fe80::1]" gives "fe80::1".
                if (!string.IsNullOrEmpty(ipOrHostName) && ipOrHostName.ToLower().Contains("fe80::"))
                {

                    string macAddresswPrefix = XmlUtil.GetMACAddress(ipOrHostName);
                    ipv6Address = ipOrHostName.Trim('[', ']');
                    // The MAC stays null when the XML lookup returns nothing. In that case
                    // ipv6Address is still set.
                    if (!string.IsNullOrEmpty(macAddresswPrefix))
                    {
                        fomattedMacAddress = CommonUtil.FormatMacAddress(macAddresswPrefix);
                        LoggerUtil.LogInfo("Adding ipv6 address to routing table , ipV6Address=" + ipv6Address + ", MacAddress=" + fomattedMacAddress);
                    }
                }
            }
            catch (Exception ex)
            {
                fomattedMacAddress = null;
                LoggerUtil.LogException(ex);
            }
        }
    }
}
