/*
 * Offers a caller-facing facade for one printer port that reports each query's outcome as a
 * returned UIOResponse and the value through an out parameter. The constructor validates the port,
 * asks HPDeviceFactory for a device once and stores it, so every later query goes to the same
 * device object without probing again. When no device was found the object still exists, but every
 * query returns null data with a freshly created response, because the null-conditional call is
 * skipped.
 */
using System;
using System.Collections.Generic;

namespace HPUIODataProvider
{
    /// <summary>
    /// To get the printer details of associated port
    /// </summary>
    public class IOServiceHelper
    {
        /// <summary>
        /// Kept only for construction; the queries use the device object, not the port.
        /// </summary>
        private readonly string _port;
        /// <summary>
        /// Null when discovery failed; all query methods tolerate that through the null-conditional
        /// call.
        /// </summary>
        private IHPDevice _hPDeviceType;

        /// <summary>
        /// To fetch the printer details of specified port
        /// </summary>
        /// <param name="port">printer port</param>
        /// <param name="responseStatus">Response Details</param>
        public IOServiceHelper(string port, out UIOResponse responseStatus)
        {
            // Created before validation so the caller's out variable is assigned on every path,
            // including the throw.
            responseStatus = new UIOResponse();
            _port = port;
            if (string.IsNullOrEmpty(_port))
            {
                // Because out arguments refer to the caller's variable, INVALID_PORT is visible
                // there even though the constructor then throws.
                responseStatus.Status = UIOResponse.ResponseStatus.INVALID_PORT;
                throw new ArgumentNullException(nameof(_port), "Invalid port");
            }

            // Construction performs the discovery requests, so its cost includes those network
            // round trips.
            _hPDeviceType = HPDeviceFactory.GetDevice(_port);

            if (_hPDeviceType == null)
            {
                // The constructor returns normally here, so the caller must check this status
                // before relying on queries.
                responseStatus.Status = UIOResponse.ResponseStatus.DEVICE_COMMUNICATION_ERROR;
                return;
            }

            // HTTP_STATUS_OK here only means a device type was found; it says nothing about any
            // later query.
            responseStatus.Status = UIOResponse.ResponseStatus.HTTP_STATUS_OK;
        }

        /// <summary>
        /// To return active wifi network ssid
        /// </summary>
        /// <param name="activeWiFiSsid">wifi network ssid</param>
        /// <returns>request status of printer</returns>
        public UIOResponse GetActiveWiFiSsid(out string activeWiFiSsid)
        {
            // Pre-initialized because the null-conditional call may be skipped, which would leave
            // the out argument unassigned; the language would reject returning it otherwise.
            var uIOResponse = new UIOResponse();
            // With no device, activeWiFiSsid is null and the returned response is the default one
            // built above.
            activeWiFiSsid = _hPDeviceType?.GetActiveWiFiSsid(out uIOResponse);
            return uIOResponse;
        }
        
        /// <summary>
        /// To return network connection state
        /// </summary>
        /// <param name="connectionState">connection state</param>
        /// <returns>request status of printer</returns>
        public UIOResponse GetConnectionState(out Dictionary<string, string> connectionState)
        {
            UIOResponse uIOResponse = new UIOResponse();
            // When a device exists, the returned response is the device's own; otherwise it is the
            // empty instance made above.
            connectionState = _hPDeviceType?.GetConnectionState(out uIOResponse);
            return uIOResponse;
        }

        /// <summary>
        /// To return network adapter name
        /// </summary>
        /// <param name="adapterName">network adapter name</param>
        /// <returns>request status of printer</returns>
        public UIOResponse GetAdapterName(out Dictionary<string, string> adapterName)
        {
            UIOResponse uIOResponse = new UIOResponse();
            // Adapter names arrive keyed as the device reports them, and in the partial case they
            // may come from CDM.
            adapterName = _hPDeviceType?.GetAdapterName(out uIOResponse);
            return uIOResponse;
        }

        /// <summary>
        /// To return network adapter type
        /// </summary>
        /// <param name="adapterType">network adapter type</param>
        /// <returns>request status of printer</returns>
        public UIOResponse GetAdapterType(out Dictionary<string, string> adapterType)
        {
            UIOResponse uIOResponse = new UIOResponse();
            // Adapter type follows the same pattern: the value comes from the device, and the
            // status from the device's out response.
            adapterType = _hPDeviceType?.GetAdapterType(out uIOResponse);
            return uIOResponse;
        }

        /// <summary>
        /// To return active network ipv4 status
        /// </summary>
        /// <param name="ipv4Status">network ip status</param>
        /// <returns>request status of printer</returns>
        public UIOResponse GetIPV4Status(out Dictionary<string, bool> ipv4Status)
        {
            UIOResponse uIOResponse = new UIOResponse();
            // ipv4Status maps keys to bool; with no device it is null, not an empty map.
            ipv4Status = _hPDeviceType?.GetIPV4Status(out uIOResponse);
            return uIOResponse;
        }

        /// <summary>
        /// To return active network ipv6 status
        /// </summary>
        /// <param name="ipv6Status">network ip status</param>
        /// <returns>request status of printer</returns>
        public UIOResponse GetIPV6Status(out Dictionary<string, bool> ipv6Status)
        {
            UIOResponse uIOResponse = new UIOResponse();
            // The IPv6 query mirrors the IPv4 one, including the null result without a device.
            ipv6Status = _hPDeviceType?.GetIPV6Status(out uIOResponse);
            return uIOResponse;
        }

        /// <summary>
        /// To return network signal strength
        /// </summary>
        /// <param name="signalStrength">signal strength</param>
        /// <returns>request status of printer</returns>

        public UIOResponse GetSignalStrength(out Dictionary<string, string> signalStrength)
        {
            UIOResponse uIOResponse = new UIOResponse();
            // Signal strength values are strings as the device returns them; no numeric conversion
            // happens here.
            signalStrength = _hPDeviceType?.GetSignalStrength(out uIOResponse);
            return uIOResponse;
        }

        /// <summary>
        /// To return bssid of active network to which printer is connected 
        /// </summary>
        /// <param name="activeWiFiBssid">bssid</param>
        /// <returns>request status of printer</returns>
        public UIOResponse GetActiveWiFiBssid(out string activeWiFiBssid)
        {
            UIOResponse uIOResponse = new UIOResponse();
            // For a partial CDM printer, the bssid may come from CDM when LEDM yields null, and
            // CDM's status is then returned.
            activeWiFiBssid = _hPDeviceType?.GetActiveWiFiBssid(out uIOResponse);
            return uIOResponse;
        }

        /// <summary>
        /// To return active wireless network's channel to which device is connected to
        /// </summary>
        public UIOResponse GetActiveWiFiChannel(out string activeWiFiChannel)
        {
            UIOResponse uIOResponse = new UIOResponse();
            // Channel text goes to the out parameter; the status in the returned object belongs to
            // whichever device answered last.
            activeWiFiChannel = _hPDeviceType?.GetActiveWiFiChannel(out uIOResponse);
            return uIOResponse;
        }

        /// <summary>
        /// To return active network band to which printer is connected
        /// </summary>
        /// <param name="activeWiFiBand">active wifi band</param>
        /// <returns>request status of printer</returns>
        public UIOResponse GetActiveWiFiBand(out string activeWiFiBand)
        {
            UIOResponse uIOResponse = new UIOResponse();
            activeWiFiBand = _hPDeviceType?.GetActiveWiFiBand(out uIOResponse);
            return uIOResponse;
        }

        /// <summary>
        /// To returns firmware version of printer 
        /// </summary>
        /// <param name="fwVersion">firmware version</param>
        /// <returns>request status of printer</returns>
        public UIOResponse GetFWVersion(out string fwVersion)
        {
            UIOResponse uIOResponse = new UIOResponse();
            // Firmware version is one of the queries with a CDM fallback in the partial case.
            fwVersion = _hPDeviceType?.GetFWVersion(out uIOResponse);
            return uIOResponse;
        }

        /// <summary>
        /// To retrieve printer status from the printer
        /// </summary>
        /// <param name="printerStatus">the printer status</param>
        /// <returns>Response status of the printer</returns>
        public UIOResponse GetPrinterStatus(out Dictionary<string, string> printerStatus)
        {
            UIOResponse uIOResponse = new UIOResponse();
            // Printer status always comes from the primary device, even for a partial CDM printer.
            printerStatus = _hPDeviceType?.GetPrinterStatus(out uIOResponse);
            return uIOResponse;
        }

        /// <summary>
        ///  To retrieve ink levels of cartridges from the printer
        /// </summary>
        /// <param name="inkLevel">the ink level</param>
        /// <returns>Response status of the printer</returns>
        public UIOResponse GetInkLevel(out Dictionary<string, string> inkLevel)
        {
            UIOResponse uIOResponse = new UIOResponse();
            // Ink levels likewise come only from the primary device, and the dictionary may be
            // null.
            inkLevel = _hPDeviceType?.GetInkLevel(out uIOResponse);
            return uIOResponse;
        }

        /// <summary>
        ///  To retrieve born on date of supply cartridge from the printer
        /// </summary>
        /// <param name="bornOnDate">date format is "MM/yyyy"</param>
        /// <returns>Response status of the printer</returns>
        public UIOResponse GetBornOnDate(out string bornOnDate)
        {
            UIOResponse uIOResponse = new UIOResponse();
            // The MM/yyyy format described above is produced by the device, not checked here.
            bornOnDate = _hPDeviceType?.GetBornOnDate(out uIOResponse);
            return uIOResponse;
        }

        /// <summary>
        /// To returns supply cartridge's warranty status
        /// </summary>
        /// <param name="supplyWarrantyStatus">the warranty status</param>
        /// <returns>Response status of the printer</returns>
        public UIOResponse GetSupplyWarrantyStatus(out Dictionary<string, string> supplyWarrantyStatus)
        {
            UIOResponse uIOResponse = new UIOResponse();
            supplyWarrantyStatus = _hPDeviceType?.GetSupplyWarrantyStatus(out uIOResponse);
            return uIOResponse;
        }

        /// <summary>
        /// To retrieve supplies status from the printer
        /// </summary>
        /// <param name="suppliesStatus">the supply status</param>
        /// <returns>Response status of the printer</returns>
        public UIOResponse GetSuppliesStatus(out Dictionary<string, string> suppliesStatus)
        {
            UIOResponse uIOResponse = new UIOResponse();
            // Supplies status is another query answered only by the primary device.
            suppliesStatus = _hPDeviceType?.GetSuppliesStatus(out uIOResponse);
            return uIOResponse;
        }

        /// <summary>
        /// To retrieve warranty status of device from the printer
        /// </summary>
        /// <param name="warrantyStatus">the printer warranty status</param>
        /// <returns>Response status of the printer</returns>
        public UIOResponse GetDeviceWarrantyStatus(out string warrantyStatus)
        {
            UIOResponse uIOResponse = new UIOResponse();
            // Warranty status is returned as a single string rather than a map.
            warrantyStatus = _hPDeviceType?.GetDeviceWarrantyStatus(out uIOResponse);
            return uIOResponse;
        }

        /// <summary>
        ///  To retrieve product information from the printer
        /// </summary>
        /// <param name="productInformation">product details</param>
        /// <returns>Response status of the printer</returns>
        public UIOResponse GetProductInformation(out Dictionary<string, string> productInformation)
        {
            UIOResponse uIOResponse = new UIOResponse();
            // Product details also come only from the primary device; the response object is
            // returned even when productInformation is null.
            productInformation = _hPDeviceType?.GetProductInformation(out uIOResponse);
            return uIOResponse;
        }
    }
}
