/*
 * Exposes one printer through a single interface by forwarding every query to a wrapped device
 * object, and adds a combined variant for printers that speak both protocols. HPDevices holds one
 * IHPDevice and hands back its value and response unchanged. HPPartialCDMDevice wraps the LEDM
 * device as that base target and keeps a CDM device beside it. For the firmware, Wi-Fi and adapter
 * queries it asks LEDM first and asks CDM only when LEDM returns null. Status, supply, warranty
 * and product queries go to LEDM alone because they are not virtual.
 */
using System.Collections.Generic;

namespace HPUIODataProvider
{

    /// <summary>
    /// To implements IHPDevice. To have methods for LEDM and CDM printer
    /// </summary>
    public class HPDevices : IHPDevice
    {
        /// <summary>
        /// Target of every call; the factory passes an LEDM or CDM device, and the partial subclass
        /// passes its LEDM device.
        /// </summary>
        IHPDevice _hPDevice;
        public HPDevices(IHPDevice hPDevice)
        {
            _hPDevice = hPDevice;
        }

        /// <summary>
        /// To return firmware version of the printer
        /// </summary>
        public virtual string GetFWVersion(out UIOResponse uIOResponse)
        {
            // Virtual so the partial subclass can retry on CDM; the out response is whatever the
            // wrapped device wrote.
            return _hPDevice.GetFWVersion(out uIOResponse);
        }

        /// <summary>
        /// To return active wireless network's band to which device is connected to
        /// </summary>
        public virtual string GetActiveWiFiBand(out UIOResponse uIOResponse)
        {
            // The band text is returned exactly as the wrapped device formats it.
            return _hPDevice.GetActiveWiFiBand(out uIOResponse);
        }

        /// <summary>
        /// To return active wireless network's bssid to which device is connected to
        /// </summary>
        public virtual string GetActiveWiFiBssid(out UIOResponse uIOResponse)
        {
            return _hPDevice.GetActiveWiFiBssid(out uIOResponse);
        }

        /// <summary>
        /// To return active wireless network's channel to which device is connected to
        /// </summary>
        public virtual string GetActiveWiFiChannel(out UIOResponse uIOResponse)
        {
            return _hPDevice.GetActiveWiFiChannel(out uIOResponse);
        }

        /// <summary>
        /// To return active wireless network's SSID to which device is connected to
        /// </summary>
        public virtual string GetActiveWiFiSsid(out UIOResponse uIOResponse)
        {
            return _hPDevice.GetActiveWiFiSsid(out uIOResponse);
        }

        /// <summary>
        /// To return network adapter names of all wireless network adapter associated with the printer
        /// </summary>
        public virtual Dictionary<string, string> GetAdapterName(out UIOResponse uIOResponse)
        {
            // Keys of the adapter dictionaries are set by the wrapped device; this layer neither
            // merges nor filters them.
            return _hPDevice.GetAdapterName(out uIOResponse);
        }

        /// <summary>
        /// To returns network adapter's type 
        /// </summary>
        public virtual Dictionary<string, string> GetAdapterType(out UIOResponse uIOResponse)
        {
            return _hPDevice.GetAdapterType(out uIOResponse);
        }

        /// <summary>
        /// To returns network adapter's connection status
        /// </summary>
        public virtual Dictionary<string, string> GetConnectionState(out UIOResponse uIOResponse)
        {
            return _hPDevice.GetConnectionState(out uIOResponse);
        }

        /// <summary>
        /// To returns network's ipv4 status
        /// </summary>
        public virtual Dictionary<string, bool> GetIPV4Status(out UIOResponse uIOResponse)
        {
            // The IPv4 and IPv6 maps carry a bool per key rather than a string, and pass through
            // unchanged.
            return _hPDevice.GetIPV4Status(out uIOResponse);
        }

        /// <summary>
        /// To returns network's ipv6 status
        /// </summary>
        public virtual Dictionary<string, bool> GetIPV6Status(out UIOResponse uIOResponse)
        {
            return _hPDevice.GetIPV6Status(out uIOResponse);
        }

        /// <summary>
        /// To returns network adapter's signal strength 
        /// </summary>
        public virtual Dictionary<string, string> GetSignalStrength(out UIOResponse uIOResponse)
        {
            return _hPDevice.GetSignalStrength(out uIOResponse);
        }

        /// <summary>
        /// To returns printer status
        /// </summary>
        /// <param name="uIOResponse">Response Details</param>
        /// <returns>the printer status</returns>
        public Dictionary<string, string> GetPrinterStatus(out UIOResponse uIOResponse)
        {
            // Not virtual, so in an HPPartialCDMDevice this reads from the LEDM device only and
            // never reaches CDM.
            return _hPDevice.GetPrinterStatus(out uIOResponse);
        }

        /// <summary>
        /// To returns consumable status
        /// </summary>
        /// <param name="uIOResponse">Response Details</param>
        /// <returns>the consumable status</returns>
        public Dictionary<string, string> GetSuppliesStatus(out UIOResponse uIOResponse)
        {
            // Also LEDM-only in the partial case; a null from LEDM is returned as is.
            return _hPDevice.GetSuppliesStatus(out uIOResponse);
        }

        /// <summary>
        /// To returns ink levels of supply cartridges 
        /// </summary>
        /// <param name="uIOResponse">Response Details</param>
        /// <returns>the ink levels</returns>
        public Dictionary<string, string> GetInkLevel(out UIOResponse uIOResponse)
        {
            // Ink levels come back as strings keyed by the wrapped device; no parsing or range
            // check happens here.
            return _hPDevice.GetInkLevel(out uIOResponse);
        }

        /// <summary>
        /// To returns device's warranty status
        /// </summary>
        /// <param name="uIOResponse">Response Details</param>
        /// <returns>the warranty status</returns>
        public string GetDeviceWarrantyStatus(out UIOResponse uIOResponse)
        {
            // Non-virtual like the other warranty queries, so the partial variant has no CDM
            // fallback for it.
            return _hPDevice.GetDeviceWarrantyStatus(out uIOResponse);
        }

        /// <summary>
        /// To returns supply cartridges' warranty status
        /// </summary>
        /// <param name="uIOResponse">Response Details</param>
        /// <returns>the warranty status</returns>
        public Dictionary<string, string> GetSupplyWarrantyStatus(out UIOResponse uIOResponse)
        {
            // Per-supply warranty results come from the wrapped device, keyed as it chooses.
            return _hPDevice.GetSupplyWarrantyStatus(out uIOResponse);
        }

        /// <summary>
        /// To returns online cartridge verification status
        /// </summary>
        /// <param name="uIOResponse">Response Details</param>
        /// <returns>the online cartridge verification status</returns>
        public string GetOnlineCartridgeVerification(out UIOResponse uIOResponse)
        {
            return _hPDevice.GetOnlineCartridgeVerification(out uIOResponse);
        }

        /// <summary>
        /// To returns supply cartridge's date of manufacturing
        /// </summary>
        /// <param name="uIOResponse">Response Details</param>
        /// <returns>the born on date</returns>
        public string GetBornOnDate(out UIOResponse uIOResponse)
        {
            // The date text is passed through without reformatting.
            return _hPDevice.GetBornOnDate(out uIOResponse);
        }

        /// <summary>
        /// To returns printer's service identification number
        /// </summary>
        /// <param name="uIOResponse">Response Details</param>
        /// <returns>the service identification number</returns>
        public string GetServiceID(out UIOResponse uIOResponse)
        {
            return _hPDevice.GetServiceID(out uIOResponse);
        }

        /// <summary>
        /// To fetch IXVEVO SKU Details from the printer
        /// </summary>
        /// <returns>IXVEVO SKU details</returns>
        public Dictionary<string, string> GetProductInformation(out UIOResponse uIOResponse)
        {
            // Last of the non-virtual queries; in the partial variant, product details are read
            // from LEDM alone.
            return _hPDevice.GetProductInformation(out uIOResponse);
        }
    }

    /// <summary>
    /// To fetch details from partial CDM and LEDM method of Hp devices
    /// </summary>
    public class HPPartialCDMDevice : HPDevices
    {
        /// <summary>
        /// Fallback device, consulted only by the overridden members and only after the LEDM result
        /// is null.
        /// </summary>
        IHPDevice _hpCDMDevice;

        /// <summary>
        /// Order matters: the first argument becomes the primary target in the base class and the
        /// second the fallback.
        /// </summary>
        public HPPartialCDMDevice(IHPDevice hpLEDMDevice, IHPDevice hpCDMDevice) : base(hpLEDMDevice)
        {
            _hpCDMDevice = hpCDMDevice;
        }

        /// <summary>
        /// To return firmware version of the printer
        /// </summary>
        public override string GetFWVersion(out UIOResponse uIOResponse)
        {
            // The base call fills uIOResponse from LEDM first; that response is what the caller
            // sees unless the fallback runs.
            var firmwareVersion = base.GetFWVersion(out uIOResponse);
            // When the fallback runs, the CDM call overwrites uIOResponse, so the LEDM failure
            // status is lost and the caller sees CDM's status. Example: LEDM returns null with a
            // non-OK status and CDM returns "2.1" with 200, so the caller gets "2.1" and the 200
            // status.
            return firmwareVersion ?? _hpCDMDevice.GetFWVersion(out uIOResponse);
        }

        /// <summary>
        /// To return active wireless network's band to which device is connected to
        /// </summary>
        public override string GetActiveWiFiBand(out UIOResponse uIOResponse)
        {
            var activeWifiBand = base.GetActiveWiFiBand(out uIOResponse);
            // An empty string from LEDM is not null, so it is returned and CDM is not asked.
            return activeWifiBand ?? _hpCDMDevice.GetActiveWiFiBand(out uIOResponse);
        }

        /// <summary>
        /// To return active wireless network's bssid to which device is connected to
        /// </summary>
        public override string GetActiveWiFiBssid(out UIOResponse uIOResponse)
        {
            var activeWifiBssid = base.GetActiveWiFiBssid(out uIOResponse);
            // Same null-only test: the bssid comes from CDM only if LEDM produced no value at all.
            return activeWifiBssid ?? _hpCDMDevice.GetActiveWiFiBssid(out uIOResponse);
        }

        /// <summary>
        /// To return active wireless network's channel to which device is connected to
        /// </summary>
        public override string GetActiveWiFiChannel(out UIOResponse uIOResponse)
        {
            var activeWifiChannel = base.GetActiveWiFiChannel(out uIOResponse);
            // Channel is kept as text from whichever device answered; no conversion to a number
            // happens.
            return activeWifiChannel ?? _hpCDMDevice.GetActiveWiFiChannel(out uIOResponse);
        }

        /// <summary>
        /// To return active wireless network's SSID to which device is connected to
        /// </summary>
        public override string GetActiveWiFiSsid(out UIOResponse uIOResponse)
        {
            var activeWifiSsid = base.GetActiveWiFiSsid(out uIOResponse);
            // SSID follows the same LEDM-then-CDM order; two requests are made only when the first
            // yields null.
            return activeWifiSsid ?? _hpCDMDevice.GetActiveWiFiSsid(out uIOResponse);
        }

        /// <summary>
        /// To return network adapter names of all wireless network adapter associated with the printer
        /// </summary>
        public override Dictionary<string, string> GetAdapterName(out UIOResponse uIOResponse)
        {
            var adapterName = base.GetAdapterName(out uIOResponse);
            // An empty adapter dictionary from LEDM counts as an answer, so CDM is never merged
            // in; the result comes wholly from one device.
            return adapterName ?? _hpCDMDevice.GetAdapterName(out uIOResponse);
        }

        /// <summary>
        /// To returns network adapter's type 
        /// </summary>
        public override Dictionary<string, string> GetAdapterType(out UIOResponse uIOResponse)
        {
            var adapterType = base.GetAdapterType(out uIOResponse);
            // Adapter type, like the other dictionaries, is taken whole from one side and never
            // combined key by key.
            return adapterType ?? _hpCDMDevice.GetAdapterType(out uIOResponse);
        }

        /// <summary>
        /// To returns network adapter's connection status
        /// </summary>
        public override Dictionary<string, string> GetConnectionState(out UIOResponse uIOResponse)
        {
            var connectionState = base.GetConnectionState(out uIOResponse);
            return connectionState ?? _hpCDMDevice.GetConnectionState(out uIOResponse);
        }

        /// <summary>
        /// To returns network's ipv4 status
        /// </summary>
        public override Dictionary<string, bool> GetIPV4Status(out UIOResponse uIOResponse)
        {
            var iPV4Status = base.GetIPV4Status(out uIOResponse);
            return iPV4Status ?? _hpCDMDevice.GetIPV4Status(out uIOResponse);
        }

        /// <summary>
        /// To returns network's ipv6 status
        /// </summary>
        public override Dictionary<string, bool> GetIPV6Status(out UIOResponse uIOResponse)
        {
            var IPV6Status = base.GetIPV6Status(out uIOResponse);
            // For IPv6, as for IPv4, a null map from LEDM leads to a second request to the CDM
            // device.
            return IPV6Status ?? _hpCDMDevice.GetIPV6Status(out uIOResponse);
        }

        /// <summary>
        /// To returns network adapter's signal strength 
        /// </summary>
        public override Dictionary<string, string> GetSignalStrength(out UIOResponse uIOResponse)
        {
            var signalStrength = base.GetSignalStrength(out uIOResponse);
            // Signal strength is the last overridden member; any query not overridden here never
            // reaches the CDM device.
            return signalStrength ?? _hpCDMDevice.GetSignalStrength(out uIOResponse);
        }
    }
}
