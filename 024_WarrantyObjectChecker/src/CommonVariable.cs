/*
 * Holds process-wide state read from the registry, WMI and installed files, which the checks and
 * the date logic read afterwards. initializeVariables fills the static fields in a fixed order:
 * the DORDALIO key and version, the country codes, the warranty-checker key, a scan of the Devices
 * subkeys for termination data, then PC-level values, file versions, product line, opt-in flags
 * and finally the country gate. The Devices key is stored as both DevicesRegKey and PCRegKey, so
 * later readers of PCRegKey read the Devices key itself. IsHPMachine and GetManufacturer cache
 * their WMI-derived answers for later calls.
 */
using System;
using System.Linq;
using System.Management;
using Microsoft.Win32;
using IXVEVO.SupportFramework.Common.Utilities;
using WarrantyObjectChecker;
using System.Diagnostics;
using System.Windows.Forms;

namespace WarrantyObjectChecker
{
    static class CommonVariable
    {

        /// <summary>
        /// Opened writable by initializeVariables. It stays null when the key is absent, which
        /// skips the whole warranty-checker and device block.
        /// </summary>
        internal static RegistryKey WarrantyCheckerRegKey = null;
        internal static System.Version currentWarrantyCheckerVersion = null, installedWarrantyCheckerVersion = null, currentBRIVAZAVersion = null;
        internal static RegistryKey HPActiveSupportRegKey = null;
        /// <summary>
        /// Assigned the same key object as DevicesRegKey. PC-level values such as terminated or
        /// ProductLineCode are therefore read from the Devices key, not from a device subkey.
        /// </summary>
        internal static RegistryKey PCRegKey = null;
        internal static RegistryKey DevicesRegKey = null;
        internal static string WarrantyCheckerPath = "";

        internal static bool isWeeklyScanEnabled = false;

        internal static string scheduledTask = "";
        internal static string resurrectionCode = "";
        internal static int lastCampaign = 0;
        internal static int NotifyServiceOffers = 1;
        /// <summary>
        /// Upper-case product line code from getProductLine, empty on non-HP machines.
        /// EOSDate.GetPCEOSDate maps it to a product-line group.
        /// </summary>
        internal static string pl = "";
        internal static string DORDALIOVersion = "";
        
        internal static string countryCode = "";
        internal static string userCountryCode = "";
        internal static bool isValidCountryCode = false;
        internal static bool isWarrantyCheckerInstalled = false;

        internal static string terminationReasonValue = "";
        internal static DateTime terminationDate = DateTime.MinValue;
        /// <summary>
        /// Each non-empty device terminationReason followed by a semicolon, e.g. reasons A and B
        /// give "A;B;".
        /// </summary>
        internal static string terminationReasonsInDevices = "";

        internal static bool terminatedValue = false;
        internal static bool anyDeviceTerminated = false;
        internal static bool isUserOptedOutGlobally = false;
        internal static bool IsWarrantyOptedIn = false;

        /// <summary>
        /// Cache for IsHPMachine: null until first computed, then the text "true" or "false".
        /// </summary>
        private static string _isHPMachine = null;

        /// <summary>
        /// Returns the Wow6432Node\ prefix on a 64-bit system and an empty string otherwise,
        /// including when detection throws.
        /// </summary>
        public static string set64BitPath()
        {
            try
            {
                return Common.Is64BitSystem ? @"Wow6432Node\" : string.Empty;

            }
            catch (System.Exception )
            {
            }

            return "";
        }

        /// <summary>
        /// With partial set, logging, DORDALIO key, country and file versions are skipped, and only the
        /// warranty-checker and device registry values are refreshed. Returns false only when the
        /// DORDALIO key, its version or the warranty-checker key cannot be read.
        /// </summary>
        public static bool initializeVariables(bool partial = false)
        {
            set64BitPath();
            if (!partial)
            {
                DebugLog.Init(Application.ProductName, false, false);

                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("============Begin " + Constants.warrantyCheckerCodeName + " v" + Application.ProductVersion.ToString() + "============");
                }


                // open DORDALIO registry key
                try
                {
                    // OpenSubKey returns null for a missing key rather than throwing. A missing
                    // DORDALIO key therefore surfaces at the Version read below, whose
                    // NullReferenceException makes the method return false.
                    HPActiveSupportRegKey = Registry.LocalMachine.OpenSubKey(RegPaths.Local_HPActiveSupport, true);
                    // get the warranty checker path from the DORDALIO file path

                    WarrantyCheckerPath = Common.DORDALIOPath + @"Resources\HPWarrantyCheck";
                }
                catch (System.Exception ex)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Exception in initializeVariables getting HPActiveSupportRegKey: " + ex.Message);
                    }
                    return false;
                }

                // get DORDALIO version

                try
                {
                    DORDALIOVersion = System.Convert.ToString(HPActiveSupportRegKey.GetValue("Version", "8.0.0.0"));

                }
                catch (System.Exception ex)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Exception in initializeVariables getting DORDALIO version: " + ex.Message);
                    }

                    return false;
                }
                //
                // Get country code
                //
                try 
                  {

                    // Country lookup failures are only logged. countryCode keeps its previous
                    // value, empty at first, which IsCountryApplicable maps to false.
                    LangCountry lc = new LangCountry();
                    countryCode = lc.GetCountryCode();
                    userCountryCode = lc.GetCountryCodeForCurrentUser();
                }
                catch (System.Exception ex)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Exception in initializeVariables getting country code: " + ex.Message);
                    }
                
                   
                }


                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("countryCode=" + countryCode + "; userCountryCode=" + userCountryCode);
                }
              
               }

            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("Starting *** initializeVariables **** ");
            }
            // get WarrantyChecker info from HP Active Support
            try
            {
                 // Read on both full and partial runs. An exception ends initialization with
                 // false, whereas a missing key just leaves the field null and skips the registry
                 // block below.
                 WarrantyCheckerRegKey = Registry.LocalMachine.OpenSubKey(RegPaths.Local_WarrantyChecker, true);                 
            }
            catch(System.Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in initializeVariables getting WarrantyCheckerRegKey: " + ex.Message);
                }
                 return false;
            }



            installedWarrantyCheckerVersion = new System.Version("1.0.0.0");
            if (CommonVariable.WarrantyCheckerRegKey != null)
            {
                isWarrantyCheckerInstalled = System.Convert.ToBoolean(WarrantyCheckerRegKey.GetValue("install", "false"));

                // Cleared here because a repeat call runs this scan again; without the reset,
                // reasons from the last run would be appended a second time.
                terminationReasonsInDevices = string.Empty;
                anyDeviceTerminated = false;
                try
                {
                    // Devices is opened under DORDALIO; with partial set, HPActiveSupportRegKey comes
                    // from an earlier full run, and a null there is swallowed, leaving
                    // DevicesRegKey unchanged.
                    CommonVariable.DevicesRegKey = HPActiveSupportRegKey.OpenSubKey("Devices", true);
                }catch {}


                if (CommonVariable.DevicesRegKey != null)
                {
                    try
                    {
                        string[] deviceSNs = CommonVariable.DevicesRegKey.GetSubKeyNames();

                        // Reads one subkey per device name. An exception from any device, such as
                        // a null subkey or a non-string terminationReason, ends the scan with
                        // whatever was gathered so far.
                        for(int i = 0; i < deviceSNs.Count(); i++)
                        {
                            RegistryKey deviceKey = DevicesRegKey.OpenSubKey(deviceSNs[i], false);
                            string terminationReason = (string)deviceKey.GetValue("terminationReason", string.Empty);
                            // A string terminated value must read as Boolean text such as "true"
                            // or "False". Other text throws and is caught by the handler below.
                            if (System.Convert.ToBoolean(deviceKey.GetValue("terminated", "false")))
                            {
                                anyDeviceTerminated = true;
                            }
                            if (terminationReason != string.Empty)
                            {
                                terminationReasonsInDevices += terminationReason + ";";
                            }
                            deviceKey.Close();
                        }
                    }
                    catch (System.Exception ex)
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("Exception in initializeVariables getting terminationReason for devices: " + ex.Message);
                        }
                    }
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("terminationReasonsInDevices: " + terminationReasonsInDevices + "; anyDeviceTerminated: " + anyDeviceTerminated.ToString());
                    }
                }

                // Assigned even when DevicesRegKey is null, so PCRegKey can be null. The reads
                // below handle that with a catch or a null test.
                CommonVariable.PCRegKey = CommonVariable.DevicesRegKey;

                isWeeklyScanEnabled = System.Convert.ToBoolean(WarrantyCheckerRegKey.GetValue("IsWeeklyScanEnabled", "false"));
                // ShowWarrantyOffers defaults to true, so a missing value means not opted out. A
                // stored false sets isUserOptedOutGlobally.
                isUserOptedOutGlobally = !System.Convert.ToBoolean(WarrantyCheckerRegKey.GetValue("ShowWarrantyOffers", "true"));
                try
                {
                    // A null PCRegKey throws at this first read and leaves all three termination
                    // fields as they were. terminationDate changes only when a non-empty value
                    // parses.
                    terminatedValue = System.Convert.ToBoolean(PCRegKey.GetValue("terminated", "false"));
                    terminationReasonValue = (string)PCRegKey.GetValue("terminationReason", string.Empty);
                    string td = (string)PCRegKey.GetValue("terminationDate", string.Empty);
                    if (td != string.Empty)
                    {
                        terminationDate = System.Convert.ToDateTime(td);
                    }
                }
                catch (System.Exception)
                { }
                if (PCRegKey != null)
                {
                    scheduledTask = (string)PCRegKey.GetValue("ScheduledTask", string.Empty);
                    resurrectionCode = (string)PCRegKey.GetValue("resurrectionCode", string.Empty);
                    // lastCampaign defaults to 0 and is converted to a 16-bit integer before being
                    // stored.
                    lastCampaign = System.Convert.ToInt16(PCRegKey.GetValue("lastCampaign", "0"));
                }



                try
                {
                    installedWarrantyCheckerVersion = new System.Version((string)WarrantyCheckerRegKey.GetValue("Version", "1.0.0.0"));
                }
                catch (System.Exception) { }
            }

            if (!partial)
            {
                currentWarrantyCheckerVersion = new System.Version("1.0.0.0");
                if (CommonVariable.WarrantyCheckerPath != "")
                {
                    try
                    {
                        currentWarrantyCheckerVersion = new System.Version(FileVersionInfo.GetVersionInfo(WarrantyCheckerPath + @"\" + "SydaRo.exe").FileVersion);
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("WarrantyChecker version: " + currentWarrantyCheckerVersion.ToString());
                        }
                    }
                    catch (System.Exception ex)
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("Exception in initializeVariables getting WarrantyChecker version: " + ex.Message);
                        }
                    }

                    try
                    {
                        currentBRIVAZAVersion = new System.Version(FileVersionInfo.GetVersionInfo(Common.DORDALIOPath + @"Warranty\BRIVAZA.exe").FileVersion);
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("BRIVAZA version: " + currentBRIVAZAVersion.ToString());
                        }
                    }
                    catch (System.Exception ex)
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("Exception in initializeVariables getting BRIVAZA version: " + ex.Message);
                        }
                    }
                }

                // read the product line
                CommonVariable.pl = CommonVariable.getProductLine();

                // read DORDALIO info
                RegistryKey HPSFKey = null;
                try
                {
                    // If HPActiveSupportRegKey or the HPSF subkey is null, the resulting
                    // NullReferenceException is caught and NotifyServiceOffers keeps its current
                    // value.
                    HPSFKey = HPActiveSupportRegKey.OpenSubKey("HPSF");
                    // closed after the warranty opt-in read below
                    CommonVariable.NotifyServiceOffers = System.Convert.ToInt16(HPSFKey.GetValue("NotifyServiceOffers", "1"));

                }
                catch (System.Exception ex)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Exception getting NotifyServiceOffers: " + ex.Message);
                    }
                }

                try
                {
                    // A null HPSFKey throws here and is caught, leaving IsWarrantyOptedIn
                    // unchanged. The using block disposes the Warranty subkey. Optin must be
                    // stored as text, since a non-string value fails the cast and is caught.
                    RegistryKey warrantyOptinRegKey = HPSFKey.OpenSubKey("Warranty");

                    using (warrantyOptinRegKey)
                    if (warrantyOptinRegKey != null)
                    {
                        IsWarrantyOptedIn = (string)warrantyOptinRegKey.GetValue("Optin", "0") == "1" ? true : false;
                    }

                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("IsWarrantyOptedIn: " + IsWarrantyOptedIn.ToString());
                    }

                }
                catch (System.Exception ex)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Exception in initializeVariables getting warranty optin: " + ex.Message);
                    }
                }
                if (HPSFKey != null)
                {
                    HPSFKey.Close();
                }


                // Computed last because it needs both countryCode and
                // currentWarrantyCheckerVersion from the steps above. On a partial run it keeps
                // the value from the earlier full run.
                isValidCountryCode = HPWCUtil.IsCountryApplicable(countryCode, currentWarrantyCheckerVersion);
               
            }

           string  temp = @"isValidCountryCode = " + isValidCountryCode.ToString() + " expected True \r\n" +
                "\t\t\t pl = " + pl + "\r\n" +
                "\t\t\t";

            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage(temp);
            }

            // Reaching here returns true even if the country, file-version, product-line or opt-in
            // reads failed, since those failures are only logged.
            return true;

        }

        /// <summary>
        /// Yields an empty string on non-HP machines. Otherwise it returns the registry
        /// ProductLineCode or, when that is empty, part of the WMI SystemFamily, upper-cased in
        /// each case.
        /// </summary>
        private static string getProductLine()
        {
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("Starting *** getProductLine **** ");
            }

            string pl = "";

            if (!CommonVariable.IsHPMachine)
            {
                return pl.ToUpperInvariant();
            }

            if (CommonVariable.PCRegKey != null)
            {
                pl = CommonVariable.PCRegKey.GetValue("ProductLineCode", string.Empty).ToString();
            }

            // if the registry key is missing or the value is empty, this might be a production unit before DORDALIO wrote the version to the registry
            // for HP/Compaq consumer notebooks, we can get the product line from WMI
            if (pl == string.Empty)
            {
                try
                {
                        string wmiManagementQuery = "Select SystemFamily from MS_SystemInformation";
                        using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\wmi", wmiManagementQuery))
                        using (ManagementObjectCollection results = searcher.Get())
                        foreach (ManagementObject result in results)
                        {
                            // Only the first result is used. A null SystemFamily throws on
                            // ToString and is caught, leaving pl empty.
                            pl = result["SystemFamily"].ToString();
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("Product Line for local system is : " + pl);
                            }
                            break;
                        }
                }
                catch (System.Exception ex)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Exception in getProductLine: " + ex.Message);
                    }
                }

                // Only the WMI value is trimmed. A family of 11 or more characters gives its
                // characters at offsets 9 and 10, e.g. "ABCDEFGHIJKL" gives "JK"; a shorter one is
                // returned whole, upper-cased.
                if (!string.IsNullOrEmpty(pl) && pl.Length >= 11)
                {
                    pl = pl.Substring(9, 2);
                }
            }

            return pl.ToUpperInvariant();

        }

        /// <summary>
        /// Computed on first use and cached in _isHPMachine. The test key can only force false; an
        /// IsHPPC of true or anything else falls through to the manufacturer check.
        /// </summary>
        public static bool IsHPMachine
        {
            get
            {
                

                if (_isHPMachine == null)
                {
                    RegistryKey testKey = Registry.LocalMachine.OpenSubKey(RegPaths.Local_TestKey);

                    if (testKey != null && testKey.GetValue("IsHPPC") != null &&
                        String.Compare(testKey.GetValue("IsHPPC").ToString(), "false", true) == 0)
                    {
                        _isHPMachine = "false";
                    }

                    if (_isHPMachine == null)
                    {
                        string result = GetManufacturer();

                        if (!String.IsNullOrEmpty(result))
                        {
                            result = result.ToLower();
                            // Matched after lowering the text. For example, "HP" starts with hp
                            // and "Hewlett-Packard" contains hewlett-packard, so both give true. "
                            // hp " counts only when found past index 0.
                            if (result.IndexOf(" hp ", 0, result.Length) > 0 ||
                                result.IndexOf(@"hewlett-packard") > -1 ||
                                result.IndexOf(@"hewlett packard") > -1 ||
                                result.StartsWith(@"hp") ||
                                result.IndexOf(@"compaq") > -1)
                            {
                                _isHPMachine = "true";
                            }
                        }
                    }

                    if (_isHPMachine == null)
                    {
                        // Anything that did not match, including an empty manufacturer, is cached
                        // as false and not rechecked.
                        _isHPMachine = "false";
                    }
                }

                return Convert.ToBoolean(_isHPMachine);
            }
        }

        /// <summary>
        /// Returns Machine Manufacturer.
        /// </summary>
        /// <returns>Manufacturer string</returns>
        static string _mfg = null;
        /// <summary>
        /// Caches only a non-empty answer in _mfg, so an empty or failed WMI query is repeated on
        /// the next call. The first Win32_ComputerSystem row is used, and the searcher is disposed
        /// in every case.
        /// </summary>
        internal static string GetManufacturer()
        {
            if (!string.IsNullOrEmpty(_mfg))
            {
                return _mfg;
            }

            var searcher = new System.Management.ManagementObjectSearcher(
                "Select Manufacturer from Win32_ComputerSystem");

            string strMfg = string.Empty;
            try
            {
                foreach (ManagementObject wmiObject in searcher.Get())
                {
                    strMfg = (string)wmiObject["Manufacturer"];
                    break;
                }
            }
            catch (Exception e) { if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("exception trying to get GetManufacturer: " + e.Message); } }
            finally
            {
                 searcher.Dispose();
            }

            _mfg = strMfg;

           
            return strMfg;
        }
    }
}
