/*
 * Declares the queries a device implementation answers, grouped into management and network
 * configuration, then resource status and lifecycle. Every method reports its request outcome
 * through an out UIOResponse. Per-adapter answers are dictionaries keyed by adapter label.
 */
using System;
using System.Collections.Generic;

namespace HPUIODataProvider
{
    public interface IHPDevice
    {
        #region Management and Configuration

        string GetFWVersion(out UIOResponse uIOResponse);

        Dictionary<string, string> GetAdapterName(out UIOResponse uIOResponse);

        Dictionary<string, string> GetAdapterType(out UIOResponse uIOResponse);

        Dictionary<string, Boolean> GetIPV4Status(out UIOResponse uIOResponse);

        Dictionary<string, Boolean> GetIPV6Status(out UIOResponse uIOResponse);

        Dictionary<string, string> GetConnectionState(out UIOResponse uIOResponse);

        Dictionary<string, string> GetSignalStrength(out UIOResponse uIOResponse);

        string GetActiveWiFiSsid(out UIOResponse uIOResponse);

        string GetActiveWiFiBssid(out UIOResponse uIOResponse);

        string GetActiveWiFiChannel(out UIOResponse uIOResponse);

        string GetActiveWiFiBand(out UIOResponse uIOResponse);
        #endregion


        #region Resource status and lifecycle management

        /// <summary>
        /// An implementation may answer these queries with a not-supported status and a null
        /// result, as the device-model implementation does.
        /// </summary>
        Dictionary<string, string> GetPrinterStatus(out UIOResponse uIOResponse);

        Dictionary<string, string> GetSuppliesStatus(out UIOResponse uIOResponse);

        Dictionary<string, string> GetInkLevel(out UIOResponse uIOResponse);

        string GetDeviceWarrantyStatus(out UIOResponse uIOResponse);

        Dictionary<string, string> GetSupplyWarrantyStatus(out UIOResponse uIOResponse);

        string GetOnlineCartridgeVerification(out UIOResponse uIOResponse);

        string GetBornOnDate(out UIOResponse uIOResponse);

        Dictionary<string, string> GetProductInformation(out UIOResponse uIOResponse);

        string GetServiceID(out UIOResponse uIOResponse);

        #endregion

    }
}
