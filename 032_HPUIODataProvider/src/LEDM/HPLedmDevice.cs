/*
 * Reads a printer's status by sending requests through a UIORequestHelper for a small set of XML
 * resource paths, parsing each body with XmlDocument and picking values out by qualified element
 * name. Each public getter returns a string, or a dictionary keyed by adapter name, supply label
 * code or numbered alert field. It reports the outcome through an out UIOResponse, which the
 * helper fills first and which the getter then overwrites with parsing statuses. The
 * product-configuration body is fetched once per instance and kept in a private cache shared by
 * the firmware, serial, service-ID and product-information getters; every other resource is
 * fetched on each call. Warranty and born-on-date results are derived from the service ID, and
 * outside the ValidateXml checks malformed XML surfaces as an exception.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace HPUIODataProvider.LEDM
{
    /// <summary>
    /// Implements IHPDevice over the device's XML resources; each instance owns one request helper
    /// and one cache, so cached product data lives per instance and per port.
    /// </summary>
    public class HPLedmDevice : IHPDevice
    {
        /// <summary>
        /// Every request in this class goes through this helper; its Get returns the response body
        /// and fills the caller's out UIOResponse, which the methods below then adjust.
        /// </summary>
        private UIORequestHelper _uioRequestHelper; 
        /// <summary>
        /// LEDM_RESOURCE_PRODUCT_CONFIG_DYN constant represents the Product Config Dyn URL.
        /// </summary>
        private const string LEDM_RESOURCE_PRODUCT_CONFIG_DYN = "/DevMgmt/ProductConfigDyn.xml";

        private const string LEDM_ELEMENT_FIRMWAREVERSION = "/ProductConfigDyn/ProductInformation/Version/Revision";

        /// <summary>
        /// LEDM_ELEMENT_IOMGMT_ADAPTERS constant represents the adapters element <br/>
        /// from the XML response of URL: /io/HPNetIO/IoMgmt.xml <br/>
        /// element path: IoMgmt/Adapters <br/>
        /// </summary>
        private const string LEDM_ELEMENT_IOMGMT_ADAPTERS = "/IoMgmt/Adapters";

        /// <summary>
        /// LEDM_ELEMENT_ACTIVE_WIFI_PROFILES constant represents the active element
        /// from the XML response of URL: /io/HPNetIO/IoMgmt.xml
        ///element path: IoMgmt/Adapters/Wifi0/Profiles/Active
        ///</summary>
        private const string LEDM_ELEMENT_ACTIVE_WIFI_PROFILES = "/IoMgmt/Adapters/Wifi0/Profiles/Active";

        /// <summary>
        /// LEDM_ELEMENT_WIFI_PROTOCOLS constant represents the active element
        /// from the XML response of URL: /io/HPNetIO/IoMgmt.xml
        /// element path: IoMgmt/Adapters/Wifi0/Protocols
        /// </summary>
        private const string LEDM_ELEMENT_WIFI_PROTOCOLS = "/IoMgmt/Adapters/Wifi0/Protocols";
        
        /// <summary>
        /// LEDM_ELEMENT_PRODUCT_STATUS_DYN constant represents the xml for Supply Status
        /// </summary>
        private const string LEDM_ELEMENT_PRODUCT_STATUS_DYN = "/DevMgmt/ProductStatusDyn.xml";

        /// <summary>
        /// Fetched fresh by GetSuppliesStatus, GetInkLevel and GetSupplyWarrantyStatus, each of
        /// which walks the ccdyn:ConsumableInfo elements of the body.
        /// </summary>
        private const string LEDM_ELEMENT_CONSUMABLE_CONFIG_DYN = "/DevMgmt/ConsumableConfigDyn.xml";
        private const string LEDM_ELEMENT_CONSUMABLE_CONFIG_CAP = "/DevMgmt/ConsumableConfigCap.xml";

        /// <summary>
        /// used for caching the response for an url which won't change frequently
        /// </summary>
        private Dictionary<string, string> _ledmCache = new Dictionary<string, string>();

        /// <summary>
        /// The port is handed straight to the request helper; no request is made until a getter is
        /// called.
        /// </summary>
        public HPLedmDevice(string port)
        {
            _uioRequestHelper = new UIORequestHelper(port);
        }
        /// <summary>
        /// Method is used to get firmware version of printer
        /// </summary>
        /// <returns>string</returns>
        public string GetFWVersion(out UIOResponse uIOResponse)
        {
            try
            {
                // Cache hit: the product-config body stored earlier by this getter or by
                // GetSerialNumber, GetServiceID or GetProductInformation is reused, so a fresh
                // UIOResponse is built here instead of coming from the helper.
                if (_ledmCache.ContainsKey(LEDM_RESOURCE_PRODUCT_CONFIG_DYN))
                {
                    uIOResponse = new UIOResponse
                    {
                        Uri = LEDM_RESOURCE_PRODUCT_CONFIG_DYN,
                        Status = (UIOResponse.ResponseStatus.HTTP_STATUS_OK),
                        Message = (UIOResponse.ResponseStatus.HTTP_STATUS_OK.GetDescription())
                    };
                    // The cached text is parsed again on each call; no parsed document is kept
                    // between calls.
                    string fw = FWVersion(_ledmCache[LEDM_RESOURCE_PRODUCT_CONFIG_DYN]);
                    if (fw == null)
                    {
                        uIOResponse.Status = UIOResponse.ResponseStatus.XML_NODE_DOES_NOT_EXIST;
                        uIOResponse.Uri = LEDM_RESOURCE_PRODUCT_CONFIG_DYN;
                        uIOResponse.Message = uIOResponse.Status.GetDescription();
                        uIOResponse.ResponseCode = null;
                    }
                    // On the cached path the response code ends as "200" even after the
                    // missing-node branch cleared it, because this assignment runs afterwards;
                    // only Status tells the two outcomes apart.
                    uIOResponse.ResponseCode = "200";
                    return fw;
                }
                else
                {
                    // Cache miss: the helper performs the request and supplies uIOResponse; a null
                    // or empty body leaves that response as the helper set it and falls through to
                    // the final return null.
                    var response = _uioRequestHelper.Get(LEDM_RESOURCE_PRODUCT_CONFIG_DYN, out uIOResponse);
                    if (!String.IsNullOrEmpty(response))
                    {
                        // Stored as soon as the body is non-empty; all later product-config
                        // getters on this instance read this entry, and nothing shown removes or
                        // refreshes it.
                        _ledmCache.Add(LEDM_RESOURCE_PRODUCT_CONFIG_DYN, response);
                        // ValidateXml only tests that the text parses; FWVersion then parses it a
                        // second time to read the value.
                        if (ValidateXml(response))
                        {
                            string fw = FWVersion(response);
                            if (fw == null)
                            {
                                uIOResponse.Status = UIOResponse.ResponseStatus.XML_NODE_DOES_NOT_EXIST;
                                uIOResponse.Uri = LEDM_RESOURCE_PRODUCT_CONFIG_DYN;
                                uIOResponse.Message = uIOResponse.Status.GetDescription();
                                uIOResponse.ResponseCode = null;
                            }
                            return fw;
                        }
                        else
                        {
                            // Malformed body: status becomes INVALID_XML while the message and
                            // code the helper set are left as they were, and null is returned
                            // below.
                            uIOResponse.Status = UIOResponse.ResponseStatus.INVALID_XML;
                            uIOResponse.Uri = LEDM_RESOURCE_PRODUCT_CONFIG_DYN;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the request or from parsing are rethrown, so callers see those
                // failures as exceptions rather than as a status.
                throw ex;
            }
            return null;
        }

        /// <summary>
        /// Reads the dd:Version child of the first prdcfgdyn:ProductInformation element; InnerText
        /// joins the text of everything nested inside it. Returns null when there is no
        /// ProductInformation element or it has no dd:Version child.
        /// </summary>
        public string FWVersion(string resposeData)
        {
            XmlNodeList productInformationNodes = GetProductInformationNodes(resposeData);
            if (productInformationNodes.Count <= 0)
            {
                return null;
            }
            return productInformationNodes[0]["dd:Version"]?.InnerText;
        }

        /// <summary>
        /// Same lookup as FWVersion against dd:ProductNumber; only the first ProductInformation
        /// element is consulted.
        /// </summary>
        public string ProductNumber(string resposeData)
        {
            XmlNodeList productInformationNodes = GetProductInformationNodes(resposeData);
            if (productInformationNodes.Count <= 0)
            {
                return null;
            }
            return productInformationNodes[0]["dd:ProductNumber"]?.InnerText;
        }

        /// <summary>
        /// Same first-element lookup, for dd:SerialNumber; null when the element or the child is
        /// absent.
        /// </summary>
        public string SerialNumber(string resposeData)
        {
            XmlNodeList productInformationNodes = GetProductInformationNodes(resposeData);
            if (productInformationNodes.Count <= 0)
            {
                return null;
            }
            return productInformationNodes[0]["dd:SerialNumber"]?.InnerText;
        }

        /// <summary>
        /// Returns the raw text; GetBornOnDate and GetDeviceWarrantyStatus later require it to
        /// parse as an Int32.
        /// </summary>
        public string ServiceID(string resposeData)
        {
            XmlNodeList productInformationNodes = GetProductInformationNodes(resposeData);
            if (productInformationNodes.Count <= 0)
            {
                return null;
            }
            return productInformationNodes[0]["dd:ServiceID"]?.InnerText;
        }

        /// <summary>
        /// GetElementsByTagName, like the XmlNode indexers used by the callers, matches the
        /// qualified name literally, prefix included, so a response binding the same namespace to
        /// another prefix yields no matches. Malformed text makes LoadXml throw XmlException.
        /// </summary>
        public XmlNodeList GetProductInformationNodes(string resposeData)
        {
            var doc = new XmlDocument();
            doc.LoadXml(resposeData);
            return doc.GetElementsByTagName("prdcfgdyn:ProductInformation");
        }

        public Dictionary<string, string> GetAdapterName(out UIOResponse uIOResponse)
        {
            try
            {
                // Fetched on every call; the adapters resource is not cached.
                string response = _uioRequestHelper.Get(LEDM_ELEMENT_IOMGMT_ADAPTERS, out uIOResponse);
                Dictionary<string, string> d = new Dictionary<string, string>();
                if (!String.IsNullOrEmpty(response))
                {
                    var xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(response);
                    // Each io:HardwareConfig element describes one adapter; ones without a dd:Name
                    // child are skipped.
                    foreach (XmlNode node in xmlDoc.GetElementsByTagName("io:HardwareConfig"))
                    {
                        if (node["dd:Name"] != null)
                        {
                            // The name is both key and value. Two adapters reporting the same name
                            // make Add throw ArgumentException, which reaches the caller through
                            // the catch below.
                            d.Add(node["dd:Name"].InnerText, node["dd:Name"].InnerText);
                        }
                    }
                    // An empty result is returned as null with uIOResponse left exactly as the
                    // helper set it, so the status still reads as the helper reported it.
                    if (d.Count != 0)
                    {
                        return d;
                    }
                    return null;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            // Reached only when the helper returned a null or empty body.
            return null;
        }

        public Dictionary<string, string> GetAdapterType(out UIOResponse uIOResponse)
        {
            try
            {
                string response = _uioRequestHelper.Get(LEDM_ELEMENT_IOMGMT_ADAPTERS, out uIOResponse);
                Dictionary<string, string> d = new Dictionary<string, string>();
                if (!String.IsNullOrEmpty(response))
                {
                    var xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(response);
                    foreach (XmlNode node in xmlDoc.GetElementsByTagName("io:HardwareConfig"))
                    {
                        // Both children must exist; an adapter missing its port type is dropped
                        // rather than mapped to null.
                        if (node["dd:Name"] != null && node["dd:DeviceConnectivityPortType"] != null)
                        {
                            // Keyed by adapter name, so entries line up with GetAdapterName and
                            // GetConnectionState; duplicate names throw as in GetAdapterName.
                            d.Add(node["dd:Name"].InnerText, node["dd:DeviceConnectivityPortType"].InnerText);
                        }
                    }
                    if (d.Count != 0)
                    {
                        return d;
                    }
                    return null;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return null;
        }

        public Dictionary<string, bool> GetIPV4Status(out UIOResponse uIOResponse)
        {
            try
            {
                // Reads the Wifi0 protocol list only, so protocols of other adapters are not
                // considered.
                string response = _uioRequestHelper.Get(LEDM_ELEMENT_WIFI_PROTOCOLS, out uIOResponse);
                Dictionary<string, bool> d = new Dictionary<string, bool>();
                if (!String.IsNullOrEmpty(response))
                {
                    var xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(response);
                    foreach (XmlNode node in xmlDoc.GetElementsByTagName("io:Protocol"))
                    {
                        if (node["dd:IPVersionSupport"] != null)
                        {
                            // Exact, case-sensitive match on "ipv4"; other values are ignored. The
                            // result holds at most the single key "ipv4" mapped to true, and a
                            // second matching protocol element throws on the repeated key.
                            if (node["dd:IPVersionSupport"].InnerText.Equals("ipv4"))
                            {
                                d.Add(node["dd:IPVersionSupport"].InnerText, true);
                            }
                        }
                    }
                    if (d.Count != 0)
                    {
                        return d;
                    }
                    // No ipv4 entry yields null rather than a false value.
                    return null;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return null;
        }

        public Dictionary<string, bool> GetIPV6Status(out UIOResponse uIOResponse)
        {
            try
            {
                string response = _uioRequestHelper.Get(LEDM_ELEMENT_WIFI_PROTOCOLS, out uIOResponse);
                Dictionary<string, bool> d = new Dictionary<string, bool>();
                if (!String.IsNullOrEmpty(response))
                {
                    var xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(response);
                    foreach (XmlNode node in xmlDoc.GetElementsByTagName("io:Protocol"))
                    {
                        if (node["dd:IPVersionSupport"] != null)
                        {
                            // Mirror of GetIPV4Status for the literal "ipv6"; the same single-key
                            // rule and duplicate-key exception apply.
                            if (node["dd:IPVersionSupport"].InnerText.Equals("ipv6"))
                            {
                                d.Add(node["dd:IPVersionSupport"].InnerText, true);
                            }
                        }
                    }
                    if (d.Count != 0)
                    {
                        return d;
                    }
                    return null;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return null;
        }

        public Dictionary<string, string> GetConnectionState(out UIOResponse uIOResponse)
        {
            try
            {
                string response = _uioRequestHelper.Get(LEDM_ELEMENT_IOMGMT_ADAPTERS, out uIOResponse);
                Dictionary<string, string> d = new Dictionary<string, string>();
                if (!String.IsNullOrEmpty(response))
                {
                    var xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(response);
                    foreach (XmlNode node in xmlDoc.GetElementsByTagName("io:HardwareConfig"))
                    {
                        if (node["dd:Name"] != null && node["dd:IsConnected"] != null)
                        {
                            // The dd:IsConnected text is passed through unconverted, unlike the
                            // bool values of the IP status methods.
                            d.Add(node["dd:Name"].InnerText, node["dd:IsConnected"].InnerText);
                        }
                    }
                    if (d.Count != 0)
                    {
                        return d;
                    }
                    return null;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return null;
        }

        public Dictionary<string, string> GetSignalStrength(out UIOResponse uIOResponse)
        {
            try
            {
                string response = _uioRequestHelper.Get(LEDM_ELEMENT_IOMGMT_ADAPTERS, out uIOResponse);
                Dictionary<string, string> d = new Dictionary<string, string>();
                if (!String.IsNullOrEmpty(response))
                {
                    var xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(response);
                    // io:SignalInfo is searched anywhere in the adapters document, not per
                    // adapter.
                    foreach (XmlNode node in xmlDoc.GetElementsByTagName("io:SignalInfo"))
                    {
                        if (node["wifi:SignalStrength"] != null)
                        {
                            // Fixed key: one reading gives {SignalStrength: value}, while a second
                            // SignalInfo carrying a strength throws ArgumentException on the
                            // repeated key.
                            d.Add("SignalStrength", node["wifi:SignalStrength"].InnerText);
                        }
                    }
                    if (d.Count != 0)
                    {
                        return d;
                    }
                    return null;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return null;
        }

        public string GetActiveWiFiSsid(out UIOResponse uIOResponse)
        {
            try
            {
                string response = _uioRequestHelper.Get(LEDM_ELEMENT_ACTIVE_WIFI_PROFILES, out uIOResponse);
                if (!String.IsNullOrEmpty(response))
                {
                    var xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(response);
                    // Returns from the first io:WifiProfile that has an SSID, so later profiles
                    // are never examined; finding none gives null without changing uIOResponse.
                    foreach (XmlNode node in xmlDoc.GetElementsByTagName("io:WifiProfile"))
                    {
                        if (node["wifi:SSID"] != null)
                        {
                            return node["wifi:SSID"].InnerText;
                        }
                    }
                    return null;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return null;
        }

        public string GetActiveWiFiBssid(out UIOResponse uIOResponse)
        {
            try
            {
                string response = _uioRequestHelper.Get(LEDM_ELEMENT_ACTIVE_WIFI_PROFILES, out uIOResponse);
                if (!String.IsNullOrEmpty(response))
                {
                    var xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(response);
                    // Same first-match scan as GetActiveWiFiSsid, for wifi:BSSID.
                    foreach (XmlNode node in xmlDoc.GetElementsByTagName("io:WifiProfile"))
                    {
                        if (node["wifi:BSSID"] != null)
                        {
                            return node["wifi:BSSID"].InnerText;
                        }
                    }
                    return null;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return null;
        }

        public string GetActiveWiFiChannel(out UIOResponse uIOResponse)
        {
            try
            {
                string response = _uioRequestHelper.Get(LEDM_ELEMENT_ACTIVE_WIFI_PROFILES, out uIOResponse);
                if (!String.IsNullOrEmpty(response))
                {
                    var xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(response);
                    // First-match scan for wifi:Channel; the text is returned as is, not converted
                    // to a number.
                    foreach (XmlNode node in xmlDoc.GetElementsByTagName("io:WifiProfile"))
                    {
                        if (node["wifi:Channel"] != null)
                        {
                            return node["wifi:Channel"].InnerText;
                        }
                    }
                    return null;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return null;
        }

        public string GetActiveWiFiBand(out UIOResponse uIOResponse)
        {
            try
            {
                string response = _uioRequestHelper.Get(LEDM_ELEMENT_ACTIVE_WIFI_PROFILES, out uIOResponse);
                if (!String.IsNullOrEmpty(response))
                {
                    var xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(response);
                    // First-match scan; the band element is looked up under the io: prefix, unlike
                    // the wifi: children read by the sibling methods.
                    foreach (XmlNode node in xmlDoc.GetElementsByTagName("io:WifiProfile"))
                    {
                        if (node["io:FrequencyBand"] != null)
                        {
                            return node["io:FrequencyBand"].InnerText;
                        }
                    }
                    return null;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return null;
        }

        /// <summary>
        /// Method is used to validate the xml
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        public bool ValidateXml(string xml)
        {
            // Any exception from LoadXml, not only XmlException, yields false; the parsed document
            // is discarded, so callers parse the text again to use it.
            try
            {
                var xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(xml);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Method is used to get printer status 
        /// </summary>
        /// <param name="uIOResponse"></param>
        /// <returns></returns>
        public Dictionary<string, string> GetPrinterStatus(out UIOResponse uIOResponse)
        {
            try
            {
                // Keys are field names suffixed with a 1-based index, so several status categories
                // and alerts fit in one flat dictionary.
                Dictionary<string, string> d = new Dictionary<string, string>();

                string response = _uioRequestHelper.Get(LEDM_ELEMENT_PRODUCT_STATUS_DYN, out uIOResponse);
                if (!String.IsNullOrEmpty(response))
                {

                    try
                    {
                        // Failed validation sets INVALID_XML and leads to the null return at the
                        // end.
                        if (ValidateXml(response))
                        {
                            var xmlDoc = new XmlDocument();
                            xmlDoc.LoadXml(response);
                            XmlNodeList statusNode = xmlDoc.GetElementsByTagName("psdyn:Status");
                            // i counts only Status elements that carry a category, so keys have no
                            // gaps: three Status elements where the middle one lacks
                            // pscat:StatusCategory give StatusCategory1 and StatusCategory2.
                            int i = 1;
                            foreach (XmlNode node in statusNode)
                            {
                                if (node["pscat:StatusCategory"] != null)
                                {
                                    d.Add("StatusCategory" + i, node["pscat:StatusCategory"].InnerText);
                                    i++;
                                }
                            }
                            XmlNodeList alertNode = xmlDoc.GetElementsByTagName("psdyn:Alert");
                            // j advances once per Alert element whether or not any field was read,
                            // so all keys of one alert share its position: the second alert's
                            // fields are suffixed 2 even if the first alert contributed none.
                            int j = 1;
                            foreach (XmlNode node in alertNode)
                            {
                                var alertDetails = node["ad:AlertDetails"];
                                // Alert details are read for only two alert IDs, compared without
                                // regard to case; other alerts contribute just the ID, severity
                                // and priority.
                                if (node["ad:ProductStatusAlertID"] != null)
                                {
                                    d.Add("ProductStatusAlertID" + j, node["ad:ProductStatusAlertID"].InnerText);

                                    if (String.Equals(node["ad:ProductStatusAlertID"].InnerText, "closedoororcover", StringComparison.OrdinalIgnoreCase))
                                    {
                                        if (alertDetails != null)
                                        {
                                            // XmlNode indexers match element names exactly, so
                                            // this lower-case detail name must appear in the
                                            // response as written for the location to be captured.
                                            if (alertDetails["ad:alertdetailsdoorcoverlocation"] != null)
                                            {
                                                d.Add("alertdetailsdoorcoverlocation" + j, alertDetails["ad:alertdetailsdoorcoverlocation"].InnerText);
                                            }
                                        }
                                    }
                                    else if (String.Equals(node["ad:ProductStatusAlertID"].InnerText, "trayempty", StringComparison.OrdinalIgnoreCase))
                                    {
                                        if (alertDetails != null)
                                        {
                                            if (alertDetails["ad:AlertDetailsInputBin"] != null)
                                            {
                                                // Example: a second alert with ID "TrayEmpty" and an
                                                // input-bin detail adds ProductStatusAlertID2 and
                                                // AlertDetailsInputBin2, plus Severity2 and
                                                // AlertPriority2 when those children exist.
                                                d.Add("AlertDetailsInputBin" + j, alertDetails["ad:AlertDetailsInputBin"].InnerText);
                                            }
                                            
                                        }
                                    }
                                }
                                if (node["ad:Severity"] != null)
                                {
                                    d.Add("Severity" + j, node["ad:Severity"].InnerText);
                                }
                                if(node["ad:AlertPriority"] != null)
                                {
                                    d.Add("AlertPriority" + j, node["ad:AlertPriority"].InnerText);
                                }
                                j++;
                            }
                            // Nothing extracted from a well-formed body is reported as
                            // XML_NODE_DOES_NOT_EXIST with a cleared response code, and null is
                            // returned.
                            if (d.Count == 0)
                            {
                                uIOResponse.Status = UIOResponse.ResponseStatus.XML_NODE_DOES_NOT_EXIST;
                                uIOResponse.Uri = LEDM_ELEMENT_PRODUCT_STATUS_DYN;
                                uIOResponse.Message = uIOResponse.Status.GetDescription();
                                uIOResponse.ResponseCode = null;
                                return null;
                            }
                            return d;
                        }
                        else
                        {
                            uIOResponse.Status = UIOResponse.ResponseStatus.INVALID_XML;
                            uIOResponse.Uri = LEDM_ELEMENT_PRODUCT_STATUS_DYN;
                        }
                    }
                    catch (XmlException ex)
                    {
                        // Marks the response as a parsing failure and rethrows; the outer catch
                        // passes the exception on to the caller.
                        uIOResponse.Status = UIOResponse.ResponseStatus.XML_PARSING_EXCEPTION;
                        uIOResponse.Uri = LEDM_ELEMENT_PRODUCT_STATUS_DYN;
                        throw ex;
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
        /// Method is used to get supplies status 
        /// </summary>
        /// <param name="uIOResponse"></param>
        /// <returns></returns>
        public Dictionary<string, string> GetSuppliesStatus(out UIOResponse uIOResponse)
        {
            try
            {
                Dictionary<string, string> d = new Dictionary<string, string>();
                string response = _uioRequestHelper.Get(LEDM_ELEMENT_CONSUMABLE_CONFIG_DYN, out uIOResponse);
                if (!String.IsNullOrEmpty(response))
                {
                    try
                    {
                        if (ValidateXml(response))
                        {
                            var xmlDoc = new XmlDocument();
                            xmlDoc.LoadXml(response);
                            var consumableInfoNode = xmlDoc.GetElementsByTagName("ccdyn:ConsumableInfo");
                            foreach (XmlNode node in consumableInfoNode)
                            {
                                // Brand sits under dd:ConsumableLifeState, so supplies without
                                // that element are skipped.
                                var consumableLifeState = node["dd:ConsumableLifeState"];
                                if (consumableLifeState != null)
                                {
                                    // ContainsKey keeps the first brand seen for a label code;
                                    // later ConsumableInfo entries with the same code are ignored
                                    // instead of throwing.
                                    if (node["dd:ConsumableLabelCode"] != null && consumableLifeState["dd:Brand"] != null && !d.ContainsKey(node["dd:ConsumableLabelCode"].InnerText))
                                    {
                                      d.Add(node["dd:ConsumableLabelCode"].InnerText, consumableLifeState["dd:Brand"].InnerText);
                                    }
                                }
                            }
                            // Same empty-result handling as GetPrinterStatus: missing-node status,
                            // cleared code, null result.
                            if (d.Count == 0)
                            {
                                uIOResponse.Status = UIOResponse.ResponseStatus.XML_NODE_DOES_NOT_EXIST;
                                uIOResponse.Uri = LEDM_ELEMENT_CONSUMABLE_CONFIG_DYN;
                                uIOResponse.Message = uIOResponse.Status.GetDescription();
                                uIOResponse.ResponseCode = null;
                                return null;
                            }
                            return d;
                        }
                        else
                        {
                            uIOResponse.Status = UIOResponse.ResponseStatus.INVALID_XML;
                            uIOResponse.Uri = LEDM_ELEMENT_CONSUMABLE_CONFIG_DYN;
                        }
                    }
                    catch (XmlException ex)
                    {
                        uIOResponse.Status = UIOResponse.ResponseStatus.XML_PARSING_EXCEPTION;
                        uIOResponse.Uri = LEDM_ELEMENT_CONSUMABLE_CONFIG_DYN;
                        throw ex;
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
        /// Method is used to get ink level
        /// </summary>
        /// <param name="uIOResponse"></param>
        /// <returns></returns>
        public Dictionary<string, string> GetInkLevel(out UIOResponse uIOResponse)
        {
            try
            {
                Dictionary<string, string> d = new Dictionary<string, string>();
                string response = _uioRequestHelper.Get(LEDM_ELEMENT_CONSUMABLE_CONFIG_DYN, out uIOResponse);
                if (!String.IsNullOrEmpty(response))
                {
                    // The status is preset to not-available, so the no-data return below reports
                    // it unless a consumable state or success overrides it.
                    uIOResponse.Status = UIOResponse.ResponseStatus.INFORMATION_NOT_AVAILABLE;
                    uIOResponse.Message = uIOResponse.Status.GetDescription();
                    uIOResponse.Uri = LEDM_ELEMENT_CONSUMABLE_CONFIG_DYN;

                    try
                    {
                        if (ValidateXml(response))
                        {
                            var xmlDoc = new XmlDocument();
                            xmlDoc.LoadXml(response);
                            var consumableInfoNode = xmlDoc.GetElementsByTagName("ccdyn:ConsumableInfo");
                            foreach (XmlNode node in consumableInfoNode)
                            {
                                // Percentage text is stored unparsed per label code, and the first
                                // entry for a code wins: ConsumableInfo elements with codes A and
                                // B and levels 40 and 75 give {A: 40, B: 75}.
                                if (node["dd:ConsumableLabelCode"] != null && node["dd:ConsumablePercentageLevelRemaining"] != null && !d.ContainsKey(node["dd:ConsumableLabelCode"].InnerText))
                                {
                                    d.Add(node["dd:ConsumableLabelCode"].InnerText, node["dd:ConsumablePercentageLevelRemaining"].InnerText);
                                }
                            }

                            // No levels at all: the first dd:ConsumableLifeState anywhere in the
                            // document that has a dd:ConsumableState decides the status and
                            // message, and null is returned.
                            if (d.Count == 0)
                            {
                                var consumableLifeState = xmlDoc.GetElementsByTagName("dd:ConsumableLifeState");
                                foreach (XmlNode node in consumableLifeState)
                                {
                                    if (node["dd:ConsumableState"] != null)
                                    {
                                        // GetConsumableState maps the state text to a
                                        // ResponseStatus; the raw text is kept in the message.
                                        uIOResponse.Status = uIOResponse.GetConsumableState(node["dd:ConsumableState"].InnerText);
                                        uIOResponse.Message = "ConsumableState is " + node["dd:ConsumableState"].InnerText;
                                        uIOResponse.ResponseCode = null;
                                        return null;
                                    }
                                }
                                // No state found either, so the preset INFORMATION_NOT_AVAILABLE
                                // stands.
                                uIOResponse.ResponseCode = null;
                                return null;
                            }
                            // Success replaces the preset status; ResponseCode keeps whatever the
                            // helper set.
                            uIOResponse.Status = UIOResponse.ResponseStatus.HTTP_STATUS_OK;
                            uIOResponse.Message = uIOResponse.Status.GetDescription();
                            return d;
                        }
                        else
                        {
                            uIOResponse.Status = UIOResponse.ResponseStatus.INVALID_XML;
                            uIOResponse.Uri = LEDM_ELEMENT_CONSUMABLE_CONFIG_DYN;
                        }
                    }
                    catch (XmlException ex)
                    {
                        uIOResponse.Status = UIOResponse.ResponseStatus.XML_PARSING_EXCEPTION;
                        uIOResponse.Uri = LEDM_ELEMENT_CONSUMABLE_CONFIG_DYN;
                        throw ex;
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
        /// The method returns the device warranty status as 'Active', 'Expired' or null if the status could not be determined from device. 
        /// </summary> 
        /// <returns></returns>
        public string GetDeviceWarrantyStatus(out UIOResponse uIOResponse)
        {
            try
            {
                // Uses the cached product-config body when one exists and fills uIOResponse from
                // that lookup.
                var serviceID = GetServiceID(out uIOResponse);
                if (serviceID != null )
                {
                    // Int32.Parse throws FormatException or OverflowException on text that is not
                    // a 32-bit integer; the catch below rethrows it.
                    int serviceIdInt = Int32.Parse(serviceID);
                    // Zero or negative IDs carry no date, so the status becomes
                    // INFORMATION_NOT_AVAILABLE and null is returned.
                    if(serviceIdInt <= 0)
                    {
                        uIOResponse.Status = UIOResponse.ResponseStatus.INFORMATION_NOT_AVAILABLE;
                        uIOResponse.Message = uIOResponse.Status.GetDescription();
                        uIOResponse.ResponseCode = null;
                        return null;
                    }
                    // GetBornOnDate replaces uIOResponse with its own lookup result and returns a
                    // string in the current culture's format, which Convert.ToDateTime parses back
                    // under the same culture.
                    DateTime bornOnDate = Convert.ToDateTime(GetBornOnDate(out uIOResponse));
                    // The window is 406 days from the born-on date, compared in fractional days
                    // against local time: an age of 406.0 days is still active, and 406.5 is
                    // expired.
                    if((DateTime.Now - bornOnDate).TotalDays > 406)
                    {
                        // Results are the lower-case strings "expired" and "active".
                        return "expired";
                    }
                    return "active";
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            // Reached when the service ID is null; uIOResponse then holds the status from
            // GetServiceID.
            return null;
        }

        /// <summary>
        /// The method returns a dictionary of supply and its status as 'Active', 'Expired' or null if the status could not be determined from device.
        /// </summary>
        /// <param name="uIOResponse"></param>
        /// <returns></returns>
        public Dictionary<string, string> GetSupplyWarrantyStatus(out UIOResponse uIOResponse)
        {
            try
            {
                Dictionary<string, string> d = new Dictionary<string, string>();
                string response = _uioRequestHelper.Get(LEDM_ELEMENT_CONSUMABLE_CONFIG_DYN, out uIOResponse);
                if (!String.IsNullOrEmpty(response))
                {
                    try
                    {
                        if (ValidateXml(response))
                        {
                            var xmlDoc = new XmlDocument();
                            xmlDoc.LoadXml(response);
                            var consumableInfoNode = xmlDoc.GetElementsByTagName("ccdyn:ConsumableInfo");
                            foreach (XmlNode node in consumableInfoNode)
                            {
                                // The status comes from dd:WarrantyStatus under dd:Warranty and is
                                // returned as the device reports it; the first entry per label
                                // code wins.
                                var warranty = node["dd:Warranty"];
                                if (warranty != null)
                                {
                                    if (node["dd:ConsumableLabelCode"] != null && warranty["dd:WarrantyStatus"] != null && !d.ContainsKey(node["dd:ConsumableLabelCode"].InnerText))
                                    {
                                        d.Add(node["dd:ConsumableLabelCode"].InnerText, warranty["dd:WarrantyStatus"].InnerText);
                                    }
                                }
                            }
                            // Same empty-result handling as GetSuppliesStatus.
                            if (d.Count == 0)
                            {
                                uIOResponse.Status = UIOResponse.ResponseStatus.XML_NODE_DOES_NOT_EXIST;
                                uIOResponse.Uri = LEDM_ELEMENT_CONSUMABLE_CONFIG_DYN;
                                uIOResponse.Message = uIOResponse.Status.GetDescription();
                                uIOResponse.ResponseCode = null;
                                return null;
                            }
                            return d;
                        }
                        else
                        {
                            uIOResponse.Status = UIOResponse.ResponseStatus.INVALID_XML;
                            uIOResponse.Uri = LEDM_ELEMENT_CONSUMABLE_CONFIG_DYN;
                        }
                    }
                    catch (XmlException ex)
                    {
                        uIOResponse.Status = UIOResponse.ResponseStatus.XML_PARSING_EXCEPTION;
                        uIOResponse.Uri = LEDM_ELEMENT_CONSUMABLE_CONFIG_DYN;
                        throw ex;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return null;
        }

        public string GetBornOnDate(out UIOResponse uIOResponse)
        {
            try
            {
                // Shares the ServiceID source and the same missing-value and non-positive handling
                // as GetDeviceWarrantyStatus.
                var serviceID = GetServiceID(out uIOResponse);
                if (serviceID != null)
                {
                    int serviceIdInt = Int32.Parse(serviceID);
                    if (serviceIdInt <= 0)
                    {
                        uIOResponse.Status = UIOResponse.ResponseStatus.INFORMATION_NOT_AVAILABLE;
                        uIOResponse.Message = uIOResponse.Status.GetDescription();
                        uIOResponse.ResponseCode = null;
                        return null;
                    }
                    // The ID holds a year offset from 1990 in its thousands and a day of the year
                    // in its last three digits: 30045 gives year 1990 + 30 and day 45.
                    int year = serviceIdInt / 1000 + 1990;
                    // February's length follows the Gregorian rule: 29 for years divisible by 400,
                    // 28 for other century years, 29 for other multiples of 4, otherwise 28.
                    int[] days = { 31, (year % 400 == 0) ? 29 : (year % 100 == 0 ? 28 : (year % 4 == 0 ? 29 : 28)), 31, 30, 31, 30, 31, 31, 30, 31, 30, 31 };

                    int doy = serviceIdInt % 1000;
                    int month = 0;

                    // Subtracts each month's length until the remaining day fits: day 45 exceeds
                    // January's 31, leaving 14, which fits February, so month is 2 and the day is
                    // 14.
                    for (int i = 1; i < 13; i++)
                    {
                        if (doy <= days[i - 1])
                        {
                            month = i;
                            break;
                        }
                        else
                        {
                            doy = doy - days[i - 1];
                        }
                    }
                    
                    // A day of the year of 0, or one past the year's length so that month stays 0,
                    // makes the DateTime constructor throw ArgumentOutOfRangeException, which is
                    // rethrown.
                    var bornOnDate = new DateTime(year, month, doy);
                    // Formatted with the current culture's default pattern, which includes the
                    // midnight time.
                    return bornOnDate.ToString();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return null;
        }

        /// <summary>
        /// Method is used to get serial number of printer
        /// </summary>
        /// <returns>string</returns>
        public string GetSerialNumber(out UIOResponse uIOResponse)
        {
            try
            {
                // Same cache-then-fetch flow as GetFWVersion, reading dd:SerialNumber; on the
                // cached path the response code again ends as "200" when the serial is missing.
                if (_ledmCache.ContainsKey(LEDM_RESOURCE_PRODUCT_CONFIG_DYN))
                {
                    uIOResponse = new UIOResponse
                    {
                        Uri = LEDM_RESOURCE_PRODUCT_CONFIG_DYN,
                        Status = (UIOResponse.ResponseStatus.HTTP_STATUS_OK),
                        Message = (UIOResponse.ResponseStatus.HTTP_STATUS_OK.GetDescription())
                    };
                    string serialNumber = SerialNumber(_ledmCache[LEDM_RESOURCE_PRODUCT_CONFIG_DYN]);
                    if (serialNumber == null)
                    {
                        uIOResponse.Status = UIOResponse.ResponseStatus.XML_NODE_DOES_NOT_EXIST;
                        uIOResponse.Uri = LEDM_RESOURCE_PRODUCT_CONFIG_DYN;
                        uIOResponse.Message = uIOResponse.Status.GetDescription();
                        uIOResponse.ResponseCode = null;
                        
                    }
                    uIOResponse.ResponseCode = "200";
                    return serialNumber
;
                }
                else
                {
                    var response = _uioRequestHelper.Get(LEDM_RESOURCE_PRODUCT_CONFIG_DYN, out uIOResponse);
                    if (!String.IsNullOrEmpty(response))
                    {
                        // Shares this cache entry with the other product-config getters, so
                        // whichever of them runs first fills it.
                        _ledmCache.Add(LEDM_RESOURCE_PRODUCT_CONFIG_DYN, response);
                        if (ValidateXml(response))
                        {
                            string serialNumber = SerialNumber(response);
                            if (serialNumber == null)
                            {
                                uIOResponse.Status = UIOResponse.ResponseStatus.XML_NODE_DOES_NOT_EXIST;
                                uIOResponse.Uri = LEDM_RESOURCE_PRODUCT_CONFIG_DYN;
                                uIOResponse.Message = uIOResponse.Status.GetDescription();
                                uIOResponse.ResponseCode = null;
                            }
                            return serialNumber;
                        }
                        else
                        {
                            uIOResponse.Status = UIOResponse.ResponseStatus.INVALID_XML;
                            uIOResponse.Uri = LEDM_RESOURCE_PRODUCT_CONFIG_DYN;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return null;
        }

        public string GetServiceID(out UIOResponse uIOResponse)
        {
            try
            {
                // Same cache-then-fetch flow as GetFWVersion; GetBornOnDate and
                // GetDeviceWarrantyStatus build on this lookup, so their first call may be the one
                // that fills the cache.
                if (_ledmCache.ContainsKey(LEDM_RESOURCE_PRODUCT_CONFIG_DYN))
                {
                    uIOResponse = new UIOResponse
                    {
                        Uri = LEDM_RESOURCE_PRODUCT_CONFIG_DYN,
                        Status = (UIOResponse.ResponseStatus.HTTP_STATUS_OK),
                        Message = (UIOResponse.ResponseStatus.HTTP_STATUS_OK.GetDescription())
                    };
                    var serviceID = ServiceID(_ledmCache[LEDM_RESOURCE_PRODUCT_CONFIG_DYN]);
                    if (serviceID == null)
                    {
                        uIOResponse.Status = UIOResponse.ResponseStatus.XML_NODE_DOES_NOT_EXIST;
                        uIOResponse.Uri = LEDM_RESOURCE_PRODUCT_CONFIG_DYN;
                        uIOResponse.Message = uIOResponse.Status.GetDescription();
                        uIOResponse.ResponseCode = null;

                    }
                    uIOResponse.ResponseCode = "200";
                    return serviceID;
                }
                else
                {
                    var response = _uioRequestHelper.Get(LEDM_RESOURCE_PRODUCT_CONFIG_DYN, out uIOResponse);
                    if (!String.IsNullOrEmpty(response))
                    {
                        _ledmCache.Add(LEDM_RESOURCE_PRODUCT_CONFIG_DYN, response);
                        if (ValidateXml(response))
                        {
                            var serviceID = ServiceID(response);
                            if (serviceID == null)
                            {
                                uIOResponse.Status = UIOResponse.ResponseStatus.XML_NODE_DOES_NOT_EXIST;
                                uIOResponse.Uri = LEDM_RESOURCE_PRODUCT_CONFIG_DYN;
                                uIOResponse.Message = uIOResponse.Status.GetDescription();
                                uIOResponse.ResponseCode = null;
                            }
                            return serviceID;
                        }
                        else
                        {
                            uIOResponse.Status = UIOResponse.ResponseStatus.INVALID_XML;
                            uIOResponse.Uri = LEDM_RESOURCE_PRODUCT_CONFIG_DYN;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return null;
        }

        public Dictionary<string, string> GetProductInformation(out UIOResponse uIOResponse)
        {
            try
            {
                Dictionary<string, string> d = new Dictionary<string, string>();
                // Both keys are seeded with null so they appear in every non-null result, even
                // when a node is missing.
                d.Add("ProductNumber", null);
                d.Add("SerialNumber", null);
                if (_ledmCache.ContainsKey(LEDM_RESOURCE_PRODUCT_CONFIG_DYN))
                {
                    uIOResponse = new UIOResponse
                    {
                        Uri = LEDM_RESOURCE_PRODUCT_CONFIG_DYN,
                        Status = (UIOResponse.ResponseStatus.HTTP_STATUS_OK),
                        Message = (UIOResponse.ResponseStatus.HTTP_STATUS_OK.GetDescription())
                    };
                    string productNumber = ProductNumber(_ledmCache[LEDM_RESOURCE_PRODUCT_CONFIG_DYN]);
                    string serialNumber = SerialNumber(_ledmCache[LEDM_RESOURCE_PRODUCT_CONFIG_DYN]); 
                    // The missing-node status is raised only when both values are absent; when
                    // just one is present, the status stays OK and the absent one remains null.
                    if (productNumber == null && serialNumber == null)
                    {
                        uIOResponse.Status = UIOResponse.ResponseStatus.XML_NODE_DOES_NOT_EXIST;
                        uIOResponse.Uri = LEDM_RESOURCE_PRODUCT_CONFIG_DYN;
                        uIOResponse.Message = uIOResponse.Status.GetDescription();
                        uIOResponse.ResponseCode = null;
                        
                        // Returns the seeded dictionary of two nulls rather than null, so callers
                        // must check the values or the status.
                        return d;
                    }
                    // Response code "200" is set only on the cached success path; the fetch path
                    // keeps the helper's code.
                    uIOResponse.ResponseCode = "200";
                    d["ProductNumber"] = productNumber;
                    d["SerialNumber"] = serialNumber;
                    return d;
                }
                else
                {
                    var response = _uioRequestHelper.Get(LEDM_RESOURCE_PRODUCT_CONFIG_DYN, out uIOResponse);
                    if (!String.IsNullOrEmpty(response))
                    {
                        _ledmCache.Add(LEDM_RESOURCE_PRODUCT_CONFIG_DYN, response);
                        if (ValidateXml(response))
                        {
                            string productNumber = ProductNumber(response);
                            string serialNumber = SerialNumber(response);
                            if (productNumber == null && serialNumber == null)
                            {
                                uIOResponse.Status = UIOResponse.ResponseStatus.XML_NODE_DOES_NOT_EXIST;
                                uIOResponse.Uri = LEDM_RESOURCE_PRODUCT_CONFIG_DYN;
                                uIOResponse.Message = uIOResponse.Status.GetDescription();
                                uIOResponse.ResponseCode = null;
                                
                                return d;
                            }
                            d["ProductNumber"] = productNumber;
                            d["SerialNumber"] = serialNumber;
                            return d;
                        }
                        else
                        {
                            uIOResponse.Status = UIOResponse.ResponseStatus.INVALID_XML;
                            uIOResponse.Uri = LEDM_RESOURCE_PRODUCT_CONFIG_DYN;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            // Null only when the fetch returned no body or the body failed validation.
            return null;
        }
    }
}
