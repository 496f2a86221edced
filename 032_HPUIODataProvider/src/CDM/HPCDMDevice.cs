/*
 * Answers device queries by sending GET requests to fixed device-model paths through one request
 * helper, parsing the JSON bodies with Json.NET and reshaping them into per-adapter dictionaries
 * or single strings. Every adapter method fetches the adapter-configuration document again, while
 * the system identity is fetched once and then served from an instance cache. Active Wi-Fi details
 * take two steps: the WLAN profiles list supplies the link to the active profile, and that
 * profile's SSID is then matched against each Wi-Fi adapter's station network. The resource-status
 * queries make no request and return null with a not-supported status.
 */
using HPUIODataProvider.Model.AdapterConfigs;
using HPUIODataProvider.Model.AEREvents;
using HPUIODataProvider.Model.PrinterConfig;
using HPUIODataProvider.Model.SystemIdentity;
using HPUIODataProvider.Model.UPIHardware;
using HPUIODataProvider.Model.UPISignals;
using HPUIODataProvider.Model.Version0Info;
using HPUIODataProvider.Model.WlanProfiles;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace HPUIODataProvider.CDM
{
    /// <summary>
    /// One instance is bound to one port, and its identity cache lives as long as the instance.
    /// </summary>
    public class HPCDMDevice : IHPDevice
    {
        /// <summary>
        /// Serves both as the request path and as the key under which GetSystemIdentity caches its
        /// result.
        /// </summary>
        public const string SYSTEM_IDENTITY = "/cdm/system/v1/identity";
        private const string IO_ADAPTER_CONFIGS = "/cdm/ioConfig/v2/adapterConfigs";
        /// <summary>
        /// Also used as the Uri of the not-found responses in the Wi-Fi profile and BSSID methods.
        /// </summary>
        public const string IO_WLAN_PROFILES = "/cdm/ioConfig/v2/wlanProfiles";
         /// <summary>
         /// Every request of this instance goes through this single helper, which is built from the
         /// constructor's port and assigns each out response it is given.
         /// </summary>
         UIORequestHelper _uioRequestHelper;

        /// <summary>
        /// Holds only the system identity under SYSTEM_IDENTITY. Nothing removes entries, so once a
        /// non-empty identity body has been read, that data stays fixed for the life of the
        /// instance.
        /// </summary>
        Dictionary<string, object> _cdmCache = new Dictionary<string, object>();

        public HPCDMDevice(string port)
        {
             // The port is passed through unchanged, and its format is left to the helper.
             _uioRequestHelper = new UIORequestHelper(port);
        }

        /// <summary>
        /// Reads the firmware version from the cached or freshly fetched identity, so only the
        /// first successful call per instance costs a request. It returns null when the identity
        /// body was empty, leaving the helper's response in the out parameter.
        /// </summary>
        public string GetFWVersion(out UIOResponse uIOResponse)
        {
            try
            {
                SystemIdentity systemIdentity = GetSystemIdentity(out uIOResponse);
                if (systemIdentity != null)
                {
                    return systemIdentity.FirmwareVersion;
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the request or from deserialization reach the caller; every
                // fetching method below uses the same catch-and-rethrow shape.
                throw ex;
            }
            return null;           
            
        }

        public SystemIdentity GetSystemIdentity(out UIOResponse uIOResponse)
        {
            try
            {               
                // A cache hit answers with a synthesized OK response that carries only Uri, Status
                // and Message, so ResponseCode stays unset on repeat calls.
                if (_cdmCache.ContainsKey(SYSTEM_IDENTITY))
                {
                    uIOResponse = new UIOResponse() { Uri = SYSTEM_IDENTITY, Status = UIOResponse.ResponseStatus.HTTP_STATUS_OK, Message = UIOResponse.ResponseStatus.HTTP_STATUS_OK.GetDescription() };
                    return (SystemIdentity)_cdmCache[SYSTEM_IDENTITY];
                }
                else
                {
                    // Only a non-empty body is parsed and cached. An empty one falls through to
                    // return null, so the next call sends the request again.
                    string jsonString = _uioRequestHelper.Get(SYSTEM_IDENTITY, out uIOResponse);
                    if (!string.IsNullOrEmpty(jsonString))
                    {
                        SystemIdentity systemIdentity = JsonConvert.DeserializeObject<SystemIdentity>(jsonString);
                        // Add throws on an existing key, but this branch runs only after the key
                        // was found absent.
                        _cdmCache.Add(SYSTEM_IDENTITY, systemIdentity);
                        return systemIdentity;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return null;
        }



        /// <summary>
        /// Maps the fixed labels Eth0, Eth1, Wifi0 and Wifi1 to each present adapter's name text.
        /// For example, a document holding only eth0 and wifi0 yields two keys, and a null document
        /// yields an empty dictionary, never null.
        /// </summary>
        public Dictionary<string, string> GetAdapterName(out UIOResponse uIOResponse)
        {
            try
            {
                AdapterConfigs adapterConfigs = GetAdapterconfigs(out uIOResponse);
                Dictionary<string, string> adapterNames = new Dictionary<string, string>();
                // The null-conditional chain yields null when the configs or that adapter object
                // is null, which the check below relies on. If the property is an enum, ToString
                // gives the member name, not the JSON wire text.
                string eth0 = adapterConfigs?.Eth0?.AdapterName.ToString();
                if (eth0 != null)
                {
                    adapterNames.Add("Eth0", eth0);
                }
                string eth1 = adapterConfigs?.Eth1?.AdapterName.ToString();
                if (eth1 != null)
                {
                    adapterNames.Add("Eth1", eth1);
                }
                string wifeth0 = adapterConfigs?.Wifi0?.AdapterName.ToString();
                if (wifeth0 != null)
                {
                    adapterNames.Add("Wifi0", wifeth0);
                }
                string wifeth1 = adapterConfigs?.Wifi1?.AdapterName.ToString();
                if (wifeth1 != null)
                {
                    adapterNames.Add("Wifi1", wifeth1);
                }
                return adapterNames;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// Fetches the adapter-configuration document on every call with no caching, so each caller
        /// below costs at least one request. An empty body gives null and leaves the helper's
        /// response unchanged.
        /// </summary>
        public AdapterConfigs GetAdapterconfigs(out UIOResponse uIOResponse)
        {
            try
            {
                string jsonString = _uioRequestHelper.Get(IO_ADAPTER_CONFIGS, out uIOResponse);
                if (!string.IsNullOrEmpty(jsonString))
                {
                    return JsonConvert.DeserializeObject<AdapterConfigs>(jsonString);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return null;
        }


        /// <summary>
        /// Same shape as GetAdapterName but reads each adapter's type text. The four labels are
        /// distinct, so Add cannot meet a duplicate key.
        /// </summary>
        public Dictionary<string, string> GetAdapterType(out UIOResponse uIOResponse)
        {
            try
            {
                AdapterConfigs adapterConfigs = GetAdapterconfigs(out uIOResponse);
                Dictionary<string, string> adapterTypes = new Dictionary<string, string>();
                string eth0 = adapterConfigs?.Eth0?.AdapterType.ToString();
                if (eth0 != null)
                {
                    adapterTypes.Add("Eth0", eth0);
                }

                string eth1 = adapterConfigs?.Eth1?.AdapterType.ToString();
                if (eth1 != null)
                {
                    adapterTypes.Add("Eth1", eth1);
                }

                string wifeth0 = adapterConfigs?.Wifi0?.AdapterType.ToString();
                if (wifeth0 != null)
                {
                    adapterTypes.Add("Wifi0", wifeth0);
                }

                string wifeth1 = adapterConfigs?.Wifi1?.AdapterType.ToString();
                if (wifeth1 != null)
                {
                    adapterTypes.Add("Wifi1", wifeth1);
                }
                return adapterTypes;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

       

        /// <summary>
        /// Adds an entry only for a non-empty value, and maps it to true when it equals "true"
        /// ignoring case. "True" gives true, "False" gives false, and a null from a missing adapter
        /// or IP block adds nothing.
        /// </summary>
        private void UpdateIPVersionDictionary(Dictionary<string, bool> dict, string key, string value)
        {
            if (!string.IsNullOrEmpty(value))
                dict.Add(key, string.Equals(value, "true", StringComparison.CurrentCultureIgnoreCase));
        }

        /// <summary>
        /// Reports IPv4 enablement per adapter by turning each Enabled value into text and letting
        /// UpdateIPVersionDictionary parse it back. An adapter without an Ipv4 block gets no key
        /// rather than a false value.
        /// </summary>
        public Dictionary<string, bool> GetIPV4Status(out UIOResponse uIOResponse)
        {
            try
            {
                AdapterConfigs adapterConfigs = GetAdapterconfigs(out uIOResponse);
                Dictionary<string, bool> versionStatus = new Dictionary<string, bool>();
                UpdateIPVersionDictionary(versionStatus, "Eth0", adapterConfigs?.Eth0?.Ipv4?.Enabled.ToString());
                UpdateIPVersionDictionary(versionStatus, "Eth1", adapterConfigs?.Eth1?.Ipv4?.Enabled.ToString());
                UpdateIPVersionDictionary(versionStatus, "Wifi0", adapterConfigs?.Wifi0?.Ipv4?.Enabled.ToString());
                UpdateIPVersionDictionary(versionStatus, "Wifi1", adapterConfigs?.Wifi1?.Ipv4?.Enabled.ToString());
                
                return versionStatus;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// Same as GetIPV4Status but over the Ipv6 blocks, with the same rule that an absent block
        /// means no key.
        /// </summary>
        public Dictionary<string, bool> GetIPV6Status(out UIOResponse uIOResponse)
        {
            try
            {
                AdapterConfigs adapterConfigs = GetAdapterconfigs(out uIOResponse);
                Dictionary<string, bool> versionStatus = new Dictionary<string, bool>();
                UpdateIPVersionDictionary(versionStatus, "Eth0", adapterConfigs?.Eth0?.Ipv6?.Enabled.ToString());
                UpdateIPVersionDictionary(versionStatus, "Eth1", adapterConfigs?.Eth1?.Ipv6?.Enabled.ToString());
                UpdateIPVersionDictionary(versionStatus, "Wifi0", adapterConfigs?.Wifi0?.Ipv6?.Enabled.ToString());
                UpdateIPVersionDictionary(versionStatus, "Wifi1", adapterConfigs?.Wifi1?.Ipv6?.Enabled.ToString());
                return versionStatus;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Maps each present adapter label to its connection-state text from a fresh fetch of the
        /// adapter configs; adapters absent from the document are left out.
        /// </summary>
        public Dictionary<string, string> GetConnectionState(out UIOResponse uIOResponse)
        {
            try
            {
                AdapterConfigs adapterconfigs = GetAdapterconfigs(out uIOResponse);
                Dictionary<string, string> connectionState = new Dictionary<string, string>();
                string eth0 = adapterconfigs?.Eth0?.ConnectionState.ToString();
                if (eth0 != null)
                {
                    connectionState.Add("Eth0", eth0);
                }
                string eth1 = adapterconfigs?.Eth1?.ConnectionState.ToString();
                if (eth1 != null)
                {
                    connectionState.Add("Eth1", eth1);
                }
                string wifeth0 = adapterconfigs?.Wifi0?.ConnectionState.ToString();
                if (wifeth0 != null)
                {
                    connectionState.Add("Wifi0", wifeth0);
                }
                string wifeth1 = adapterconfigs?.Wifi1?.ConnectionState.ToString();
                if ( wifeth1!= null)
                {
                    connectionState.Add("Wifi1", wifeth1);
                }
                return connectionState;
            }
            catch(Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Reads only the two Wi-Fi adapters, through their station configuration's wireless
        /// network. Wired adapters never appear, and a Wi-Fi adapter missing any link in that chain
        /// is left out.
        /// </summary>
        public Dictionary<string, string> GetSignalStrength(out UIOResponse uIOResponse)
        {
            try
            {
                AdapterConfigs adapterconfigs = GetAdapterconfigs(out uIOResponse);
                Dictionary<string, string> SignalStrength = new Dictionary<string, string>();
                string wifeth0 = adapterconfigs?.Wifi0?.WifiStationConfig?.WirelessNetwork?.SignalStrength?.SignalStrength1?.ToString();
                if (wifeth0 != null)
                {
                    SignalStrength.Add("Wifi0", wifeth0);
                }

                string wifeth1 = adapterconfigs?.Wifi1?.WifiStationConfig?.WirelessNetwork?.SignalStrength?.SignalStrength1?.ToString();
                if (wifeth1 != null)
                {
                    SignalStrength.Add("Wifi1", wifeth1);
                }
                return SignalStrength;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }



        /// <summary>
        /// Costs up to two requests: the profiles list, then the active profile. It returns null
        /// whenever either step yields nothing, and the out response describes the last step
        /// reached.
        /// </summary>
        public string GetActiveWiFiSsid(out UIOResponse uIOResponse)
        {
            try
            {
                WlanProfileList wlanProfileList = GetActiveWifiProfile(out uIOResponse);
                return wlanProfileList?.Ssid;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// The out response ends up describing the last step reached: the profiles request, the
        /// active-profile request, or the not-found status written below.
        /// </summary>
        public WlanProfileList GetActiveWifiProfile(out UIOResponse uIOResponse)
        {
            try
            {
                string wifiProfileActive = string.Empty;
                Links links = GetWlanProfile(out uIOResponse)?.Links;
                if (links != null)
                {
                    // Takes the first link whose Rel equals "activeProfile" exactly, case
                    // included. Its Href is then requested as a path, in the same way as the fixed
                    // constants.
                    for (int iCount = 0; iCount < links.Count; iCount++)
                    {
                        if (links[iCount].Rel.Equals("activeProfile"))
                        {
                            wifiProfileActive = links[iCount].Href;
                            break;
                        }
                    }
                }


                if (!string.IsNullOrEmpty(wifiProfileActive))
                {
                    string jsonString = _uioRequestHelper.Get(wifiProfileActive, out uIOResponse);
                    if (!string.IsNullOrEmpty(jsonString))
                    {
                        return JsonConvert.DeserializeObject<WlanProfileList>(jsonString);
                    }
                }
                else
                {
                    // With no active-profile link, the profiles response is overwritten in place
                    // with a not-found status against the profiles path, and ResponseCode is
                    // cleared.
                    uIOResponse.Status = UIOResponse.ResponseStatus.CDM_ELEMENT_DOES_NOT_EXIST;
                    uIOResponse.Uri = IO_WLAN_PROFILES;
                    uIOResponse.Message = UIOResponse.ResponseStatus.CDM_ELEMENT_DOES_NOT_EXIST.GetDescription();
                    uIOResponse.ResponseCode = null;
                }
                return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// An empty profiles body is reported as a not-found element instead of the helper's own
        /// status; a non-empty body is deserialized as it is.
        /// </summary>
        public WlanProfiles GetWlanProfile(out UIOResponse uIOResponse)
        {
            try
            {
                string jsonString = _uioRequestHelper.Get(IO_WLAN_PROFILES, out uIOResponse);
                if (!string.IsNullOrEmpty(jsonString))
                {
                    return JsonConvert.DeserializeObject<WlanProfiles>(jsonString);
                }
                else
                {
                    uIOResponse.Status = UIOResponse.ResponseStatus.CDM_ELEMENT_DOES_NOT_EXIST;
                    uIOResponse.Uri = IO_WLAN_PROFILES;
                    uIOResponse.Message = UIOResponse.ResponseStatus.CDM_ELEMENT_DOES_NOT_EXIST.GetDescription();
                    uIOResponse.ResponseCode = null;
                }
                return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Makes up to three requests: two through GetActiveWiFiSsid and one for the adapter
        /// configs, whose response replaces the earlier one in the out parameter. The BSSID comes
        /// from whichever Wi-Fi adapter's station network SSID equals the active profile's SSID,
        /// and Wifi0 is checked first.
        /// </summary>
        public string GetActiveWiFiBssid(out UIOResponse uIOResponse)
        {
            try
            {
                string strActiveSsid = GetActiveWiFiSsid(out uIOResponse);
                AdapterConfigs adapterconfigs = GetAdapterconfigs(out uIOResponse);
                // Equals here is ordinal and case-sensitive, so an SSID that differs only in case
                // does not match. When neither adapter matches, null comes back with the
                // adapter-config response rather than a not-found status.
                if (adapterconfigs != null && !string.IsNullOrEmpty(strActiveSsid))
                {
                    
                    if (adapterconfigs?.Wifi0?.WifiStationConfig?.WirelessNetwork?.Ssid != null 
                        && adapterconfigs.Wifi0.WifiStationConfig.WirelessNetwork.Ssid.ToString().Equals(strActiveSsid))
                    {
                        return adapterconfigs.Wifi0.WifiStationConfig.WirelessNetwork.Bssid.ToString();
                    }
                   
                    if (adapterconfigs?.Wifi1?.WifiStationConfig?.WirelessNetwork?.Ssid != null 
                        && adapterconfigs.Wifi1.WifiStationConfig.WirelessNetwork.Ssid.ToString().Equals(strActiveSsid))
                    {
                        return adapterconfigs?.Wifi1?.WifiStationConfig?.WirelessNetwork?.Bssid?.ToString();
                    }
                        
                }
                else
                {
                    // Missing configs or an empty active SSID are reported as not found against
                    // the WLAN profiles path.
                    uIOResponse.Status = UIOResponse.ResponseStatus.CDM_ELEMENT_DOES_NOT_EXIST;
                    uIOResponse.Uri = IO_WLAN_PROFILES;
                    uIOResponse.Message = UIOResponse.ResponseStatus.CDM_ELEMENT_DOES_NOT_EXIST.GetDescription();
                    uIOResponse.ResponseCode = null;
                }
                return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Uses the same matching as GetActiveWiFiBssid and returns the matched network's channel
        /// text; failures are reported as not found against the adapter-config path.
        /// </summary>
        public string GetActiveWiFiChannel(out UIOResponse uIOResponse)
        {
            try
            {
                string strActiveSsid = GetActiveWiFiSsid(out uIOResponse);
                AdapterConfigs adapterconfigs = GetAdapterconfigs(out uIOResponse);
                if (adapterconfigs != null && !string.IsNullOrEmpty(strActiveSsid))
                {

                    if (adapterconfigs?.Wifi0?.WifiStationConfig?.WirelessNetwork?.Ssid != null 
                         && adapterconfigs.Wifi0.WifiStationConfig.WirelessNetwork.Ssid.ToString().Equals(strActiveSsid))
                    {
                        return adapterconfigs.Wifi0.WifiStationConfig.WirelessNetwork.Channel.ToString();
                    }

                   
                    if (adapterconfigs?.Wifi1?.WifiStationConfig?.WirelessNetwork?.Ssid != null 
                        && adapterconfigs.Wifi1.WifiStationConfig.WirelessNetwork.Ssid.ToString().Equals(strActiveSsid))
                    {
                        return adapterconfigs?.Wifi1?.WifiStationConfig?.WirelessNetwork?.Channel.ToString();
                    }

                }
                else
                {
                    uIOResponse.Status = UIOResponse.ResponseStatus.CDM_ELEMENT_DOES_NOT_EXIST;
                    uIOResponse.Uri = IO_ADAPTER_CONFIGS;
                    uIOResponse.Message = UIOResponse.ResponseStatus.CDM_ELEMENT_DOES_NOT_EXIST.GetDescription();
                    uIOResponse.ResponseCode = null;
                }
                return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Uses the same matching again, but reads the band from the station configuration itself
        /// rather than from its wireless network.
        /// </summary>
        public string GetActiveWiFiBand(out UIOResponse uIOResponse)
        {
            try
            {
                string strActiveSsid = GetActiveWiFiSsid(out uIOResponse);
                AdapterConfigs adapterconfigs = GetAdapterconfigs(out uIOResponse);
                if (adapterconfigs != null && !string.IsNullOrEmpty(strActiveSsid))
                {
                    if (adapterconfigs?.Wifi0?.WifiStationConfig?.WirelessNetwork?.Ssid != null 
                       && adapterconfigs.Wifi0.WifiStationConfig.WirelessNetwork.Ssid.ToString().Equals(strActiveSsid))
                    {
                        return adapterconfigs?.Wifi0?.WifiStationConfig?.Band.ToString();
                    }
                    if (adapterconfigs?.Wifi1?.WifiStationConfig?.WirelessNetwork?.Ssid != null 
                        && adapterconfigs.Wifi1.WifiStationConfig.WirelessNetwork.Ssid.ToString().Equals(strActiveSsid))
                    {
                        return adapterconfigs?.Wifi1?.WifiStationConfig?.Band.ToString();
                    }

                }
                else
                {
                    uIOResponse.Status = UIOResponse.ResponseStatus.CDM_ELEMENT_DOES_NOT_EXIST;
                    uIOResponse.Uri = IO_ADAPTER_CONFIGS;
                    uIOResponse.Message = UIOResponse.ResponseStatus.CDM_ELEMENT_DOES_NOT_EXIST.GetDescription();
                    uIOResponse.ResponseCode = null;
                }
                return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        
       
        /// <summary>
        /// Answers without any request: it returns a fresh response with the not-supported status
        /// and its description, no Uri, and a null result. The methods below follow the same
        /// pattern.
        /// </summary>
        public Dictionary<string, string> GetPrinterStatus(out UIOResponse uIOResponse)
        {
            uIOResponse = new UIOResponse
            {
                Status = UIOResponse.ResponseStatus.CDM_NOT_SUPPORTED,
                Message = UIOResponse.ResponseStatus.CDM_NOT_SUPPORTED.GetDescription()
            };
            return null;
        }

        public Dictionary<string, string> GetSuppliesStatus(out UIOResponse uIOResponse)
        {
            uIOResponse = new UIOResponse
            {
                Status = UIOResponse.ResponseStatus.CDM_NOT_SUPPORTED,
                Message = UIOResponse.ResponseStatus.CDM_NOT_SUPPORTED.GetDescription()
            };
            return null;
        }

        /// <summary>
        /// Not supported either; callers must check the status before using the null result.
        /// </summary>
        public Dictionary<string, string> GetInkLevel(out UIOResponse uIOResponse)
        {
            uIOResponse = new UIOResponse
            {
                Status = UIOResponse.ResponseStatus.CDM_NOT_SUPPORTED,
                Message = UIOResponse.ResponseStatus.CDM_NOT_SUPPORTED.GetDescription()
            };
            return null;
        }

        public string GetDeviceWarrantyStatus(out UIOResponse uIOResponse)
        {
            uIOResponse = new UIOResponse
            {
                Status = UIOResponse.ResponseStatus.CDM_NOT_SUPPORTED,
                Message = UIOResponse.ResponseStatus.CDM_NOT_SUPPORTED.GetDescription()
            };
            return null;
        }

        public Dictionary<string, string> GetSupplyWarrantyStatus(out UIOResponse uIOResponse)
        {
            uIOResponse = new UIOResponse
            {
                Status = UIOResponse.ResponseStatus.CDM_NOT_SUPPORTED,
                Message = UIOResponse.ResponseStatus.CDM_NOT_SUPPORTED.GetDescription()
            };
            return null;
        }

        public string GetOnlineCartridgeVerification(out UIOResponse uIOResponse)
        {
            uIOResponse = new UIOResponse
            {
                Status = UIOResponse.ResponseStatus.CDM_NOT_SUPPORTED,
                Message = UIOResponse.ResponseStatus.CDM_NOT_SUPPORTED.GetDescription()
            };
            return null;
        }
        /// <summary>
        /// Same not-supported answer, with no request made.
        /// </summary>
        public string GetBornOnDate(out UIOResponse uIOResponse)
        {
            uIOResponse = new UIOResponse
            {
                Status = UIOResponse.ResponseStatus.CDM_NOT_SUPPORTED,
                Message = UIOResponse.ResponseStatus.CDM_NOT_SUPPORTED.GetDescription()
            };
            return null;
        }
        public string GetServiceID(out UIOResponse uIOResponse)
        {
            uIOResponse = new UIOResponse
            {
                Status = UIOResponse.ResponseStatus.CDM_NOT_SUPPORTED,
                Message = UIOResponse.ResponseStatus.CDM_NOT_SUPPORTED.GetDescription()
            };
            return null;
        }

        /// <summary>
        /// Same not-supported answer; no product data is fetched.
        /// </summary>
        public Dictionary<string, string> GetProductInformation(out UIOResponse uIOResponse)
        {
            uIOResponse = new UIOResponse
            {
                Status = UIOResponse.ResponseStatus.CDM_NOT_SUPPORTED,
                Message = UIOResponse.ResponseStatus.CDM_NOT_SUPPORTED.GetDescription()
            };
            return null;
        }
    }
}
