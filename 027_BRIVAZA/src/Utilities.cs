/*
 * Reads the machine's identity, the user's locale and warranty settings from WMI and the registry,
 * and writes warranty values back under the HPActiveSupport\HPSF\Warranty key. getSysInformation
 * fills the shared static PCSerialNumber and PCProductNumber, so it should run before the lookups
 * that use them. Those lookups compare a requested serial against PCSerialNumber to choose between
 * the base Warranty key and a subkey named after the serial. Every registry path gets a
 * Wow6432Node segment when the process is 64-bit, through set64BitPath. Most members catch their
 * own exceptions and return a fallback such as "", "0", null or "US" instead of throwing.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Security;
using System.Web.UI.WebControls;
using Microsoft.Win32;
using System.Management;
using IXVEVO.SupportFramework.Common.Utilities;
using IXVEVO.SSF.Common;
using System.Security.Cryptography;
using System.Windows;

namespace BRIVAZA
{
    /// <summary>
    /// All members are static, so the fields below hold one shared copy for the whole process, and
    /// a value set by one caller is seen by every later caller.
    /// </summary>
    class Utilities
    {
        /// <summary>
        /// When false, writeHPSF_Registry and readRegistryValueHKLM ignore the serial they are
        /// given and always use the base Warranty key; a per-serial subkey can only be reached
        /// through them when this is true.
        /// </summary>
        public static bool isExternalSN = false;
        /// <summary>
        /// Set by getSysInformation from Win32_BIOS, or from Win32_ComputerSystemProduct when that
        /// is empty. A requested serial equal to this value is treated as the local machine and
        /// mapped to the base key; while it is null, no non-null serial matches it.
        /// </summary>
        public static string PCSerialNumber;
        /// <summary>
        /// Set by getSysInformation from MS_SystemInformation.SystemSKU, with
        /// Win32_ComputerSystemProduct.SKUNumber used only when that yields null or an empty
        /// string.
        /// </summary>
        public static string PCProductNumber;
        /// <summary>
        /// Read by getUser, where only the exact spellings "hpwc" and "HPWC" change the result.
        /// </summary>
        public static string user = "HPSF";
        /// <summary>
        /// Filled by getSysInformation and cut to at most 11 characters there.
        /// </summary>
        private static string systemFamily;
        /// <summary>
        /// Overwritten on every read of CurrentLocation, so it holds the last resolved code rather
        /// than a value that is reused.
        /// </summary>
        private static string _currentLocation = string.Empty;
        public static int exitCode = 0;

        /// <summary>
        /// Resolves the location again on each access and never returns a stored value, so a change
        /// to the user's Geo setting shows up on the next call.
        /// </summary>
        static string CurrentLocation
        {
            get
            {
                _currentLocation = UserLocation;
                if(DebugLog.IsDebug)
                DebugLog.LogDebugMessage("CurrentLocation: " + _currentLocation,DebugLog.IndentType.None);
                
                return _currentLocation;
            }
        }

        /// <summary>
        /// Returns a two-letter code from the current user's Geo Nation registry value, with "US"
        /// for anything unknown, missing or unreadable.
        /// </summary>
        private static string UserLocation
        {
            get
            {
                try
                {
                    // If the Geo key is missing, OpenSubKey returns null and the chained GetValue
                    // throws. A value that is not a string makes the cast throw. Both cases land
                    // in the catch below and return "US".
                    string value = (string)Registry.CurrentUser.OpenSubKey("Control Panel\\International\\Geo").GetValue("Nation");

                    // Maps the Nation value, stored as a decimal string, to a fixed two-letter
                    // code: for example "244" returns "US" and "242" returns "GB". A null value
                    // matches no case and drops to the default.
                    switch (value)
                    {
                        case "3":
                            return "AF";
                        case "6":
                            return "AL";
                        case "8":
                            return "AD";
                        case "9":
                            return "AO";
                        case "10":
                            return "AS";
                        case "10028789":
                            return "AX";
                        case "4":
                            return "DZ";
                        case "15":
                            return "AI";
                        case "2":
                            return "AG";
                        case "11":
                            return "AR";
                        case "7":
                            return "AM";
                        case "1":
                            return "AW";
                        case "12":
                            return "AU";
                        case "14":
                            return "AT";
                        case "5":
                            return "AZ";
                        case "19":
                            return "BW";
                        case "22":
                            return "BS";
                        case "17":
                            return "BH";
                        case "23":
                            return "BD";
                        case "18":
                            return "BB";
                        case "28":
                            return "BJ";
                        case "161832258":
                            return "BQ";
                        case "29":
                            return "BY";
                        case "21":
                            return "BE";
                        case "24":
                            return "BZ";
                        case "20":
                            return "BM";
                        case "26":
                            return "BO";
                        case "27":
                            return "MM";
                        case "25":
                            return "BA";
                        case "32":
                            return "BR";
                        case "34":
                            return "BT";
                        case "35":
                            return "BG";
                        case "37":
                            return "BN";
                        case "38":
                            return "BI";
                        case "40":
                            return "KH";
                        case "39":
                            return "CA";
                        case "41":
                            return "TD";
                        case "43":
                            return "CG";
                        case "44":
                            return "CD";
                        case "47":
                            return "KY";
                        case "46":
                            return "CL";
                        case "45":
                            return "CN";
                        case "49":
                            return "CM";
                        case "273":
                            return "CW";
                        case "50":
                            return "KM";
                        case "135":
                            return "CX";
                        case "48":
                            return "CC";
                        case "51":
                            return "CO";
                        case "58":
                            return "CK";
                        case "54":
                            return "CR";
                        case "55":
                            return "CF";
                        case "56":
                            return "CU";
                        case "57":
                            return "CV";
                        case "108":
                            return "HR";
                        case "59":
                            return "CY";
                        case "75":
                            return "CZ";
                        case "61":
                            return "DK";
                        case "62":
                            return "DJ";
                        case "63":
                            return "DM";
                        case "65":
                            return "DO";
                        case "66":
                            return "EC";
                        case "67":
                            return "EG";
                        case "69":
                            return "GQ";
                        case "71":
                            return "ER";
                        case "72":
                            return "SV";
                        case "73":
                            return "ET";
                        case "70":
                            return "EE";
                        case "78":
                            return "FJ";
                        case "77":
                            return "FI";
                        case "80":
                            return "FM";
                        case "81":
                            return "FO";
                        case "84":
                            return "FR";
                        case "76":
                            return "GF";
                        case "86":
                            return "GM";
                        case "87":
                            return "GA";
                        case "88":
                            return "GE";
                        case "94":
                            return "DE";
                        case "89":
                            return "GH";
                        case "98":
                            return "GR";
                        case "90":
                            return "GI";
                        case "91":
                            return "GD";
                        case "93":
                            return "GL";
                        case "96":
                            return "GP";
                        case "99":
                            return "GT";
                        case "100":
                            return "GN";
                        case "101":
                            return "GY";
                        case "103":
                            return "HT";
                        case "106":
                            return "HN";
                        case "104":
                            return "HK";
                        case "109":
                            return "HU";
                        case "110":
                            return "IS";
                        case "113":
                            return "IN";
                        case "114":
                            return "IO";
                        case "111":
                            return "ID";
                        case "116":
                            return "IR";
                        case "119":
                            return "CI";
                        case "121":
                            return "IQ";
                        case "68":
                            return "IE";
                        case "117":
                            return "IL";
                        case "118":
                            return "IT";
                        case "124":
                            return "JM";
                        case "122":
                            return "JP";
                        case "126":
                            return "JO";
                        case "137":
                            return "KZ";
                        case "129":
                            return "KE";
                        case "131":
                            return "KP";
                        case "133":
                            return "KI";
                        case "134":
                            return "KR";
                        case "136":
                            return "KW";
                        case "130":
                            return "KG";
                        case "138":
                            return "LA";
                        case "140":
                            return "LV";
                        case "139":
                            return "LB";
                        case "141":
                            return "LT";
                        case "142":
                            return "LR";
                        case "145":
                            return "LI";
                        case "146":
                            return "LS";
                        case "147":
                            return "LU";
                        case "148":
                            return "LY";
                        case "199":
                            return "MH";
                        case "151":
                            return "MO";
                        case "149":
                            return "MG";
                        case "167":
                            return "MY";
                        case "160":
                            return "MU";
                        case "165":
                            return "MV";
                        case "166":
                            return "MX";
                        case "152":
                            return "MD";
                        case "156":
                            return "MW";
                        case "158":
                            return "MC";
                        case "154":
                            return "MN";
                        case "155":
                            return "MS";
                        case "157":
                            return "ML";
                        case "159":
                            return "MA";
                        case "162":
                            return "MR";
                        case "163":
                            return "MT";
                        case "176":
                            return "NL";
                        case "168":
                            return "MZ";
                        case "169":
                            return "AN";
                        case "170":
                            return "NC";
                        case "178":
                            return "NP";
                        case "180":
                            return "NR";
                        case "183":
                            return "NZ";
                        case "182":
                            return "NI";
                        case "173":
                            return "NE";
                        case "175":
                            return "NG";
                        case "52":
                            return "MP";
                        case "177":
                            return "NO";
                        case "164":
                            return "OM";
                        case "190":
                            return "PK";
                        case "161498099":
                            return "PS";
                        case "192":
                            return "PA";
                        case "194":
                            return "PG";
                        case "185":
                            return "PY";
                        case "187":
                            return "PE";
                        case "195":
                            return "PW";
                        case "196":
                            return "GW";
                        case "201":
                            return "PH";
                        case "191":
                            return "PL";
                        case "193":
                            return "PT";
                        case "202":
                            return "PR";
                        case "197":
                            return "QA";
                        case "198":
                            return "RE";
                        case "200":
                            return "RO";
                        case "203":
                            return "RU";
                        case "204":
                            return "RW";
                        case "207":
                            return "KN";
                        case "208":
                            return "SC";
                        case "210":
                            return "SN";
                        case "214":
                            return "SM";
                        case "276":
                            return "SS";
                        case "30967":
                            return "SX";
                        case "218":
                            return "LC";
                        case "248":
                            return "VC";
                        case "259":
                            return "WS";
                        case "205":
                            return "SA";
                        case "215":
                            return "SG";
                        case "143":
                            return "SK";
                        case "212":
                            return "SI";
                        case "213":
                            return "SL";
                        case "30":
                            return "SB";
                        case "209":
                            return "ZA";
                        case "216":
                            return "SO";
                        case "217":
                            return "ES";
                        case "219":
                            return "SD";
                        case "42":
                            return "LK";
                        case "181":
                            return "SR";
                        case "220":
                            return "SJ";
                        case "221":
                            return "SE";
                        case "222":
                            return "SY";
                        case "223":
                            return "CH";
                        case "232":
                            return "TG";
                        case "237":
                            return "TW";
                        case "228":
                            return "TJ";
                        case "227":
                            return "TH";
                        case "7299303":
                            return "TL";
                        case "225":
                            return "TT";
                        case "231":
                            return "TO";
                        case "233":
                            return "ST";
                        case "234":
                            return "TN";
                        case "235":
                            return "TR";
                        case "236":
                            return "TV";
                        case "238":
                            return "TM";
                        case "239":
                            return "TZ";
                        case "229":
                            return "TC";
                        case "240":
                            return "UG";
                        case "241":
                            return "UA";
                        case "224":
                            return "AE";
                        case "242":
                            return "GB";
                        case "244":
                            return "US";
                        case "245":
                            return "BF";
                        case "246":
                            return "UY";
                        case "247":
                            return "UZ";
                        case "174":
                            return "VU";
                        case "206":
                            return "PM";
                        case "249":
                            return "VE";
                        case "251":
                            return "VN";
                        case "250":
                            return "VG";
                        case "252":
                            return "VI";
                        case "253":
                            return "VA";
                        case "254":
                            return "NA";
                        case "257":
                            return "EH";
                        case "260":
                            return "SZ";
                        case "261":
                            return "YE";
                        case "263":
                            return "ZM";
                        case "264":
                            return "ZW";
                        case "270":
                            return "ME";
                        case "271":
                            return "RS";
                        case "301":
                            return "AQ";
                        case "306":
                            return "BV";
                        case "315":
                            return "FK";
                        case "318":
                            return "PF";
                        case "319":
                            return "TF";
                        case "322":
                            return "GU";
                        case "324":
                            return "GG";
                        case "325":
                            return "HM";
                        case "328":
                            return "JE";
                        case "330":
                            return "MQ";
                        case "331":
                            return "YT";
                        case "335":
                            return "NU";
                        case "336":
                            return "NF";
                        case "339":
                            return "PN";
                        case "342":
                            return "GS";
                        case "343":
                            return "SH";
                        case "347":
                            return "TK";
                        case "352":
                            return "WF";
                        case "15126":
                            return "IM";
                        case "19618":
                            return "MK";
                        case "31706":
                            return "MF";
                        case "161832015":
                            return "BL";
                        case "161832256":
                            return "UM";
                        // Any value not listed, including a missing one, gives "US", the same
                        // result as the failure path.
                        default:
                            return "US";
                    }
                }
                catch
                {
                    return "US";
                }
            }
        }

        /// <summary>
        /// Get Country code from the registry; falls back to the user's current location.
        /// </summary>
        /// <returns></returns>
        internal static string GetCountryBySN(string deviceSN = null)
        {
            // A serial equal to the machine's own serial is cleared so the lookup reads the base
            // Warranty key instead of a subkey named after that serial.
            if (deviceSN != null && deviceSN == PCSerialNumber)
                deviceSN = null;
            string countryCode;
            // A false result, or an empty code, falls back to the user's Geo location. For
            // example, a Countries value of "CAUS" returns "CA", while a missing value returns
            // whatever CurrentLocation resolves.
            if (GetBaseCountryCode(deviceSN, out countryCode))
            {
                if (!string.IsNullOrEmpty(countryCode))
                {
                    return countryCode;
                }
                return CurrentLocation;
            }
            return CurrentLocation;
        }

        /// <summary>
        /// Reads the Countries value from the base Warranty key when deviceSN is null or empty,
        /// otherwise from the subkey named by deviceSN, and returns its first two characters. When
        /// a subkey gives nothing usable, it retries once on the base key; the retry passes null,
        /// so the recursion stops after that one call. It returns false with countryCode set to ""
        /// when no source gives at least two characters or when anything throws.
        /// </summary>
        internal static bool GetBaseCountryCode(string deviceSN, out string countryCode)
        {
            RegistryKey key = null;
            countryCode = "";
            try
            {
                // "SOFTWARE\" here and "Software\" in getHPActiveSupportRegPath name the same key,
                // because registry key names are case-insensitive.
                if (string.IsNullOrEmpty(deviceSN))
                    key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\" + set64BitPath() + @"IXVEVO\HPActiveSupport\HPSF\Warranty");
                else
                    key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\" + set64BitPath() + @"IXVEVO\HPActiveSupport\HPSF\Warranty\" + deviceSN);

                if (key != null)
                {
                    object objValue = key.GetValue("Countries");
                    // A missing value on the chosen key is treated as empty, so the base-key retry
                    // below is still reached.
                    if (objValue == null)
                    {
                        objValue = string.Empty;
                    }
                    string countries = objValue.ToString();

                    // just get the first country
                    if (countries.Length >= 2)
                    {
                        countryCode = countries.Substring(0, 2);
                        return true;
                    }
                }

                // compatible code: try legacy registry. 
                if (string.IsNullOrEmpty(countryCode) && !string.IsNullOrEmpty(deviceSN) && deviceSN != PCSerialNumber)
                {
                    return GetBaseCountryCode(null, out countryCode);
                }
            }
            catch
            {
                // do nothing
            }
            finally
            {
                // Closes only the key this call opened. The recursive call opens and closes its
                // own key, while this one stays open until the recursive call has returned.
                if (key != null)
                    key.Close();
            }

            // Reached after a failed lookup with no retry, or after a swallowed exception. In both
            // cases countryCode is still "".
            return false;
        }
        /// <summary>
        /// Get system information and assign them to our app's member var declared in this same Class
        /// </summary>
        public static void getSysInformation()
        {
            if (DebugLog.IsDebug)
                DebugLog.LogDebugMessage("++++++++++++Getting system information+++++++++++", DebugLog.IndentType.None);

            try
            {
                // First, get Product#
                ManagementObjectCollection sysInfoObjects = wmiCall("wmi", "Select * from MS_SystemInformation"); // try MS_ object
                // Each of the three WMI queries is handled on its own; a null collection means the
                // query could not be set up, and that step is simply skipped.
                if (sysInfoObjects != null)
                {
                    // This inner catch covers only reading MS_SystemInformation, so a failure
                    // there still lets the serial queries run. An exception in a later query goes
                    // to the outer catch instead and skips every step after it.
                    try
                    {
                    // If several objects are returned, each overwrites the fields, so the values
                    // of the last one are kept.
                    foreach (ManagementObject m in sysInfoObjects)
                    {
                        // The null-conditional leaves PCProductNumber null when SystemSKU is
                        // absent, and the fallback query below then treats it as missing.
                        PCProductNumber = m["SystemSKU"]?.ToString();
                        if (DebugLog.IsDebug)
                            DebugLog.LogDebugMessage("product: " + PCProductNumber,DebugLog.IndentType.None);
                        systemFamily = m["SystemFamily"]?.ToString(); // for Plastic systems the Product# is 11 chars long
                        if (DebugLog.IsDebug)
                            DebugLog.LogDebugMessage("SystemFamily: " + systemFamily,DebugLog.IndentType.None);
                        // Ex: the IXVEVO Split x2 13 PC HSTNH-I019-CZ has 11 chars as the product string in SystemFamily field.
                        if (systemFamily != null && systemFamily.Length > 11)
                        {
                            systemFamily = systemFamily.Substring(0, 11);
                        }
                    }
                    }
                    catch (System.Exception)
                    {
                        if (DebugLog.IsDebug)
                            DebugLog.LogDebugMessage("MS_SystemInformation could not be read", DebugLog.IndentType.None);
                    }
                    sysInfoObjects.Dispose();
                }


                // Second, get Serial#
                sysInfoObjects = wmiCall("cimv2", "Select * from Win32_BIOS"); // try ISO CIM format object
                if (sysInfoObjects != null)
                {
                    foreach (ManagementObject m in sysInfoObjects)
                    {
                        // A missing SerialNumber leaves PCSerialNumber null, which triggers the
                        // fallback query below.
                        PCSerialNumber = m["SerialNumber"]?.ToString();
                        if (DebugLog.IsDebug)
                            DebugLog.LogDebugMessage("serial: " + PCSerialNumber,DebugLog.IndentType.None);
                        // HPSU doens't write product# to BIOS area when shpping hardware manufacturing time. So now product# can not read from BIOS
                        // But we already read SKU from MS_SystemInformation. So here needn't try to read SKU from BIOS again.
                    }
                    sysInfoObjects.Dispose();
                }

                // The fallback runs only when either value is still null or empty, and it fills
                // only the empty one, so a value already found is never overwritten.
                if (String.IsNullOrEmpty(PCProductNumber) || String.IsNullOrEmpty(PCSerialNumber))
                {
                    // "CIMV2" and "cimv2" reach the same namespace, because WMI namespace names
                    // are not case-sensitive.
                    sysInfoObjects = wmiCall("CIMV2", "Select * from Win32_ComputerSystemProduct");
                    if (sysInfoObjects != null)
                    {
                        foreach (ManagementObject m in sysInfoObjects)
                        {
                            if (string.IsNullOrEmpty(PCProductNumber))
                            {
                                PCProductNumber = m["SKUNumber"]?.ToString();
                            }
                            if (string.IsNullOrEmpty(PCSerialNumber))
                            {
                                PCSerialNumber = m["IdentifyingNumber"]?.ToString();
                            }

                            if (DebugLog.IsDebug)
                                DebugLog.LogDebugMessage("serial: " + PCSerialNumber, DebugLog.IndentType.None);
                        }
                        sysInfoObjects.Dispose();
                    }
                }
            }
            catch (System.Exception)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Serial number or Product number do not exist in Bios",DebugLog.IndentType.None);
            }
        }

        /// <summary>
        /// Builds a scope on the local machine's root\&lt;nSpace&gt; namespace and runs the WQL
        /// query there. It returns null when setting up or starting the query throws. Errors that
        /// surface only while the returned collection is being enumerated are not caught here but
        /// by the caller.
        /// </summary>
        private static ManagementObjectCollection wmiCall(string nSpace, string query)
        {
            try
            {
                ManagementScope scope = new ManagementScope("\\\\localhost\\root\\" + nSpace);
                ObjectQuery objQuery = new ObjectQuery(query);
                ManagementObjectSearcher sysInfoSearcher = new ManagementObjectSearcher(scope, objQuery);
                return sysInfoSearcher.Get();
            }
            catch
            {
                return null;
            }
        }

        private static object syncRoot = new object();
        public static string getOptin()
        {
            try
            {
                // Returns the Optin value of the base Warranty key as a string, or "0" when the
                // value is missing. A missing key (null from OpenSubKey, then a throw on GetValue)
                // and a non-string value (a failed cast) both reach the catch and also give "0".
                object optinStatus = Registry.LocalMachine.OpenSubKey(getHPActiveSupportRegPath() + "\\HPSF\\Warranty\\").GetValue("Optin");
                if (optinStatus == null)
                    return "0";
                else
                    return (string)optinStatus;   
            }
            catch
            {              
                return "0";
            }
        }

        /// <summary>
        /// Returns the whole number of days since User_Check_Date, read through
        /// readRegistryValueHKLM. The machine's own serial is first mapped to "", so the base key
        /// is used for it.
        /// </summary>
        public static int getLastCheck(string serialRegKey)
        {
            if (PCSerialNumber == serialRegKey)
                serialRegKey = "";
            string lastCheck = readRegistryValueHKLM(serialRegKey, "User_Check_Date");
            
            // Only a null result, meaning the key exists but the value does not, gives the fixed
            // count 10000. Any string, including the "" returned for a missing key or an error, is
            // passed to HPSFDate.setDate.
            if (lastCheck != null)
            {
                HPSFDate todayHPSFDate = new HPSFDate();
                todayHPSFDate.setDate(lastCheck);
                // Convert.ToDateTime given a DateTime returns that same DateTime, so the culture
                // has no effect here. Days keeps the whole-day part of the difference: a check
                // made 36 hours ago gives 1, and a date in the future gives zero or a negative
                // number.
                int days = Convert.ToDateTime(DateTime.Now,new CultureInfo("en-US")).Subtract(todayHPSFDate.getDate()).Days;
                return days;            
            }
            return 10000;
        }


        /// <summary>
        /// Makes sure the eight named values exist in the base Warranty key, creating each missing
        /// one as an empty string. Values already present are left untouched, so calling this again
        /// changes nothing.
        /// </summary>
        public static void InitializeRegistry()
        {

            try
            {
                RegistryKey HPReg = Registry.LocalMachine.OpenSubKey(Utilities.getHPActiveSupportRegPath() + @"\HPSF\Warranty");
                // When the Warranty key itself is absent, nothing is created. Calling
                // writeHPSF_Registry would otherwise create the whole key path.
                if (HPReg == null)
                    return; // HPSU BIOSSetup section doesn't include HPSF, BRIVAZA skip.

                // Each write goes through writeHPSF_Registry with no serial, so it lands in the
                // same base key that was read here.
                if (HPReg.GetValue("User_Check_Date") == null)
                    Utilities.writeHPSF_Registry("User_Check_Date", "");

                if (HPReg.GetValue("WSD") == null)
                    Utilities.writeHPSF_Registry("WSD", "");

                if (HPReg.GetValue("WSD_Source") == null)
                    Utilities.writeHPSF_Registry("WSD_Source", "");

                if (HPReg.GetValue("WSD_Check") == null)
                    Utilities.writeHPSF_Registry("WSD_Check", "");

                if (HPReg.GetValue("HPEWS_Status") == null)
                    Utilities.writeHPSF_Registry("HPEWS_Status", "");

                if (HPReg.GetValue("Born_On_Date") == null)
                    Utilities.writeHPSF_Registry("Born_On_Date", "");

                if (HPReg.GetValue("WED") == null)
                    Utilities.writeHPSF_Registry("WED", "");

                if (HPReg.GetValue("CED") == null)
                    Utilities.writeHPSF_Registry("CED", "");
            }
            catch (Exception ex)
            {
                if(DebugLog.IsDebug)
                DebugLog.LogDebugMessage("Exception in InitializeRegistry(): " + ex.Message + "\r\n" + ex.StackTrace,DebugLog.IndentType.None);
            }
        }

        /// <summary>
        /// Writes a string value into the Warranty key, creating the key path first if needed. The
        /// serial subkey is used only when isExternalSN is true and serialRegKey is not the
        /// machine's own serial; in every other case the base key is written.
        /// </summary>
        public static void writeHPSF_Registry(string name, string value, string serialRegKey = "")
        {
            // default key is in localmachine path so if the serial number is the default sn then set the serial number to empty
            if (!Utilities.isExternalSN || (!string.IsNullOrEmpty(Utilities.PCSerialNumber) && Utilities.PCSerialNumber == serialRegKey))
                serialRegKey = "";
     
            try
            {   // HPSU 6.10.x doesn't include REG_SZ key setting bug, it can not replace HPRWL stuff. 
                // Here use SetValue to fix the issue.
                // Just in case, if input value is null, retry with empty value. 
                if (value == null)
                    value = string.Empty;
                // Because value is a string, SetValue stores it as REG_SZ. An exception such as
                // access denied is only logged in debug mode, so the caller gets no sign that the
                // write failed.
                Registry.LocalMachine.CreateSubKey(getHPActiveSupportRegPath() + "\\HPSF\\Warranty\\" + serialRegKey).SetValue(name, value);
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in writeHPSF_Registry(): " + ex.Message, DebugLog.IndentType.None);
            }
        }

        /// <summary>
        /// Reads one value from the Warranty key, or from a serial subkey under the same rule as
        /// writeHPSF_Registry. It has three distinct results: the value's text when present, null
        /// when the key exists but the value does not, and "" when the key is missing or an
        /// exception occurs.
        /// </summary>
        public static string readRegistryValueHKLM(string serialRegKey, string value)
        {

            try
            {
                // default key is in localmachine path so if the serial number is the default sn then set the serial number to empty
                if (!Utilities.isExternalSN || (!string.IsNullOrEmpty(Utilities.PCSerialNumber) && Utilities.PCSerialNumber == serialRegKey))
                    serialRegKey = "";
             string strKeyPath = getHPActiveSupportRegPath() + "\\HPSF\\Warranty\\" + serialRegKey;
             RegistryKey hpReg = Registry.LocalMachine.OpenSubKey(strKeyPath);
                if (hpReg != null)
                {
                    object result = hpReg.GetValue(value);
                    // Values that are not strings are converted with ToString, so a DWORD of 5
                    // comes back as "5".
                    return ((result != null) ? result.ToString() : null);
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in readRegistryValueHKLM: " + ex.Message,DebugLog.IndentType.None);
                
            }
            return string.Empty;
        }


        /// <summary>
        /// Get the user to decide the path of wsdconfig.ini in the frontend library
        /// </summary>
        /// <returns></returns>
        internal static string getUser()
        {
            // Only these two exact spellings select "HPWC"; any other value of user, such as
            // "Hpwc", gives "HPSF".
            if (user.Equals("hpwc") || user.Equals("HPWC"))
                return "HPWC";

            return "HPSF";
        }

        public static Boolean isValidDate(string text)
        {
            // Creates a new HPSFDate for each call and returns its answer unchanged.
            return new HPSFDate().isValidDate(text);
        }


        internal static string getHPActiveSupportRegPath()
        {
           
                // Gives "Software\Wow6432Node\IXVEVO\HPActiveSupport" in a 64-bit process and
                // "Software\IXVEVO\HPActiveSupport" in a 32-bit one. Callers add "\HPSF\Warranty"
                // after it.
                return @"Software\" + set64BitPath() + @"IXVEVO\HPActiveSupport";
          
            

        }
        /// <summary>
        /// * Testing the registry key to check for 32 or 64 bit OS *
        /// * Add check here instead of the call sites to make moving to a centralized location easier later *
        /// </summary>
        /// <returns></returns>
        internal static string set64BitPath()
        {
            // The choice follows the bitness of the running process, not of the OS: a 32-bit
            // process gets no extra segment, and a 64-bit process gets "Wow6432Node\" inserted.
            if (!Is64BitSystem)
                return string.Empty;

            return "Wow6432Node\\";
        }

        /// <summary>
        /// Gets if the current process is 64bit or not
        /// If the current process is 32-bit, the size of an IntPtr will be 4 (32-bit);
        /// if the current process is 64-bit, the size of an IntPtr will be 8 (64-bit). 
        /// </summary>
        internal static bool Is64BitSystem
        {
            get
            {
                bool is64Bit = true;
                // Any pointer size other than 4 counts as 64-bit.
                if (IntPtr.Size == 4)
                {
                    is64Bit = false;
                }
                return is64Bit;
            }
        }

        public static string FrameworkPath
        {
            get
            {
                string prgFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                // In a 64-bit process ProgramFiles returns the 64-bit folder, so " (x86)" is added
                // to reach the 32-bit one: "C:\Program Files" becomes "C:\Program Files (x86)". A
                // path that already ends in "(x86)", or any path in a 32-bit process, is used as
                // returned.
                if (Is64BitSystem == true && prgFiles.EndsWith("(x86)") != true)
                    prgFiles = prgFiles + " (x86)";
                // The result always ends with a backslash, so callers can append a file name
                // directly.
                prgFiles += @"\IXVEVO\IXVEVO Support Framework\";
                return prgFiles;
            }
        }

        public static string getCurrentDate()
        {
            // Formats the current local date as eight digits: a four-digit year, then a two-digit
            // month and a two-digit day. The en-US culture keeps the calendar and digits from
            // following the user's settings, and Convert.ToDateTime returns the same DateTime
            // here.
            return Convert.ToDateTime(DateTime.Now, new CultureInfo("en-US")).ToString("yyyyMMdd", new CultureInfo("en-US"));
        }

        /// <summary>
        /// A single en-US DateTimeFormatInfo shared through a public static field, so every user of
        /// it sees the same instance.
        /// </summary>
        public static DateTimeFormatInfo normDate = new CultureInfo("en-US").DateTimeFormat; // standard format used by OS, it doesn't create Eng and US string.

        /// <summary>
        /// Gets the warranty sub key registry value
        /// </summary>
        /// <param name="category">WarrantyCategory</param>
        /// <returns></returns>
        public static string GetWarrantyDateString(WarrantyCategory category, string deviceSN = null)
        {
            string ret = string.Empty;
            // Maps each category to its registry value name. BOD and LastCheck use longer names,
            // and the others match their enum names. A category not listed leaves ret as "", and
            // GetValue("") then reads the key's default value.
            switch (category)
            {
                case WarrantyCategory.WSD:
                    ret = "WSD";
                    break;
                case WarrantyCategory.WED:
                    ret = "WED";
                    break;
                case WarrantyCategory.CED:
                    ret = "CED";
                    break;
                case WarrantyCategory.BOD:
                    ret = "Born_On_Date";
                    break;
                case WarrantyCategory.HSD:
                    ret = "HSD";
                    break;
                case WarrantyCategory.HED:
                    ret =  "HED";
                    break;
                case WarrantyCategory.SSD:
                    ret = "SSD";
                    break;
                case WarrantyCategory.SED:
                    ret ="SED";
                    break;
                case WarrantyCategory.LastCheck:
                    ret = "User_Check_Date";
                    break;
                case WarrantyCategory.HPEWS_Status:
                    ret = "HPEWS_Status";
                    break;
                case WarrantyCategory.WSD_Check:
                    ret = "WSD_Check";
                    break;
                case WarrantyCategory.WSD_Source:
                    ret = "WSD_Source";
                    break;
            }

            try
            {
                RegistryKey regKey;
                // Unlike readRegistryValueHKLM, deviceSN is used exactly as given, with no check
                // against isExternalSN or PCSerialNumber. Passing the machine's own serial
                // therefore looks in a subkey of that name.
                if (string.IsNullOrEmpty(deviceSN))
                    regKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\" + set64BitPath() + @"IXVEVO\HPActiveSupport\HPSF\Warranty");
                else
                    regKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\" + set64BitPath() + @"IXVEVO\HPActiveSupport\HPSF\Warranty\" + deviceSN);

                if (regKey != null)
                {
                    // A value that is not a string makes this cast throw, and the catch below
                    // turns that into "".
                    string regValue = (string)regKey.GetValue(ret);

                    if (!string.IsNullOrEmpty(regValue))
                    {
                        // The all-zero value "00000000" is treated as an unset date and returned
                        // as "".
                        if (regValue.ToLowerInvariant() == "00000000")
                        {
                            return "";
                        }
                        else
                        {
                            return regValue;
                        }
                    }
                }
                // A missing key, a missing value and an empty value all give "", the same result
                // as a failure.
                return "";
            }
            catch
            {
                return "";
            }
        }
    }
}
