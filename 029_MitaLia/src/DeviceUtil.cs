/*
 * Reads identity and registered-device data for this PC from the Windows registry and WMI. Serial
 * number, UUID and product number lookups each try one source and then fall back to a second one,
 * returning an empty string rather than throwing. The serial number and the IsHPMachine result are
 * cached in static fields. The device list and per-device checks read subkeys under
 * SharedCommon.DeviceKeyPath and choose which removal and nickname values to honor from whether
 * SharedCommon.SignIn is "true". GetDefaultImagePath combines SharedCommon.ProductType with the
 * chassis check to build a character reference.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Windows;
using System.Windows.Interop;
using System.Security.Cryptography;
using System.Net.NetworkInformation;
using MitaLia.Localization;
using System.Web;
using Microsoft.Win32;
using LogUtil = IXVEVO.SSF.Common.DebugLog;

namespace MitaLia
{
    /// <summary>
    /// All members are static and share the two cache fields below, and nothing here locks them.
    /// </summary>
    class DeviceUtil
    {        
        /// <summary>
        /// Cached serial number of this PC, filled by GetCurrentPCSerialNumber; an empty value
        /// counts as not cached, so a failed lookup is tried again on the next call, and
        /// IsDeviceValid compares against this field directly.
        /// </summary>
        private static string _currentPCsn;
        /// <summary>
        /// Cached result of IsHPMachine: null means not yet computed, and once set it is never
        /// cleared.
        /// </summary>
        private static bool? _isHPMachine;

        #region Key

        #region Get registry value
        //'====================================================================================   
        //'Gets the registry values           
        //'====================================================================================
        public static string GetDeviceKeyValue(string name, string sn)
        {
            // Reads the value from DeviceKeyPath itself when sn equals this PC's serial, and
            // otherwise from the subkey named sn; for example, with current serial ABC, sn ABC
            // reads DeviceKeyPath and sn XYZ reads DeviceKeyPath\XYZ. A missing key, a missing
            // value and an exception all yield an empty string, so callers cannot tell these cases
            // apart.
            try
            {
                RegistryKey rk = null;

                // check valid device type
                if (sn == GetCurrentPCSerialNumber())
                {
                    rk = Registry.LocalMachine.OpenSubKey(SharedCommon.DeviceKeyPath);
                }
                else
                {
                    rk = Registry.LocalMachine.OpenSubKey(SharedCommon.DeviceKeyPath + "\\" + sn);
                }

                if (rk != null)
                {
                    object val = rk.GetValue(name);
                    // ToString also covers non-string registry types such as DWORD, which come
                    // back as their decimal text.
                    return val == null ? "" : val.ToString();
                }
                else
                {
                    return "";
                }
                
            }
            catch
            {
            }                       

            return "";            
        }
        #endregion

        /// <summary>
        /// Returns the cached serial, or else looks it up: first the SerialNumber value under
        /// DeviceKeyPath, then GetSerialNumberFromWMI when that value is missing or empty.
        /// </summary>
        public static string GetCurrentPCSerialNumber()
        {
            if (String.IsNullOrEmpty(_currentPCsn))
            {
                // Set before the lookup so that an exception still leaves an empty, non-null
                // result.
                _currentPCsn = "";

                try
                {
                    RegistryKey rk = Registry.LocalMachine.OpenSubKey(SharedCommon.DeviceKeyPath);
                    if (rk != null)
                    {
                        object val = rk.GetValue("SerialNumber");
                        _currentPCsn = val == null ? "" : val.ToString();
                    }

                    if (String.IsNullOrEmpty(_currentPCsn))
                    {
                        _currentPCsn = DeviceUtil.GetSerialNumberFromWMI();
                    }
                }
                catch
                {
                }
            }

            return _currentPCsn;
        }
        #endregion

        //'====================================================================================   
        //'Gets the system id from WMI     
        //'====================================================================================
        public static string GetSysID()
        {
            // Returns the trimmed Product property of Win32_BaseBoard. When there are several
            // instances, the last non-blank one wins because the loop never stops early; when
            // there are none, or the query fails, the result stays empty. Errors are logged only
            // when debug logging is on.
            String sysID = string.Empty;

            try
            {
                ManagementObjectSearcher myManagementObjectSearcher = new ManagementObjectSearcher("Select * from Win32_BaseBoard");
                try
                {
                    foreach (ManagementObject mo in myManagementObjectSearcher.Get())
                    {
                        if (mo["Product"] != null && !String.IsNullOrEmpty(mo["Product"].ToString().Trim()))
                        {
                            sysID = mo["Product"].ToString().Trim();
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (LogUtil.IsDebug)
                    {
                        LogUtil.LogDebugMessage("[GetSysIDFromWMI()] Excception: " + ex.Message, LogUtil.IndentType.None);                      
                    }
                }
                finally
                {
                    // Disposed in finally so the searcher is released even when enumeration
                    // throws.
                    myManagementObjectSearcher.Dispose();
                }


            }
            catch (Exception ex)
            {
                if (LogUtil.IsDebug)
                {
                    LogUtil.LogDebugMessage("GetSysID() - Exception: " + ex.Message, LogUtil.IndentType.None);
                }
            }
            
            return sysID;
        }
        #region Get HP Serial Number details

        //'====================================================================================   
        //'Gets the Product Number from WMI         
        //'====================================================================================
        public static string GetProductNumberFromWMI()
        {
            // Returns the first non-blank trimmed SKUNumber from Win32_ComputerSystemProduct. For
            // an instance without one, it queries MS_SystemInformation in root\wmi and returns the
            // first non-blank SystemSKU. The second source is consulted only from inside the first
            // loop, so it is never read when the first query returns no instances. When nothing is
            // found, or an exception is caught and logged, the result is an empty string.
            string productNumber;
            try
            {
                //First try from Win32_ComputerSystemProduct
                using (ManagementObjectSearcher myManagementObjectSearcher = new ManagementObjectSearcher("Select * from Win32_ComputerSystemProduct"))
                {
                foreach (ManagementObject mo in myManagementObjectSearcher.Get())
                {
                    if (mo["SKUNumber"] != null && !String.IsNullOrEmpty(mo["SKUNumber"].ToString().Trim()))
                    {
                        productNumber = mo["SKUNumber"].ToString().Trim();
                        return productNumber;
                    }

                    // if above method not works, then try from MS_SystemInformation
                    using (ManagementObjectSearcher myManagementObjectSearcher2 = new ManagementObjectSearcher("root\\wmi", "Select * from MS_SystemInformation"))
                    {
                    foreach (ManagementObject mo2 in myManagementObjectSearcher2.Get())
                    {
                        if (mo2["SystemSKU"] != null && !String.IsNullOrEmpty(mo2["SystemSKU"].ToString().Trim()))
                        {
                            productNumber = mo2["SystemSKU"].ToString().Trim();
                            return productNumber;
                        }
                    }
                    myManagementObjectSearcher2.Dispose();
                    }
                }
                
                myManagementObjectSearcher.Dispose();
                return "";
                }
            }
            catch (Exception ex)
            {
                if (LogUtil.IsDebug)
                {
                    LogUtil.LogDebugMessage("exception in GetProductNumberFromWMI: " + ex.Message, LogUtil.IndentType.None);
                }
                productNumber = "";
            }

            return productNumber;
        }

        //'====================================================================================   
        //'Gets the UUID from WMI           
        //'====================================================================================
        public static string GetUUIDFromWMI()
        {
            // Prefers the UUID value under SharedCommon.SysmPropKeyPath, and queries
            // Win32_ComputerSystemProduct only when that key or value is missing, empty or
            // unreadable.
            string val = "";

            try
            {
                RegistryKey rk = Registry.LocalMachine.OpenSubKey(SharedCommon.SysmPropKeyPath);
                if (rk != null)
                {
                    // The default argument makes a missing value come back as an empty string, so
                    // ToString is never called on null.
                    val = rk.GetValue("UUID", "").ToString();
                    if (!string.IsNullOrEmpty(val))
                    {
                        return val;
                    }
                }
            }
            catch (Exception ex)
            {
                if (LogUtil.IsDebug)
                {
                    LogUtil.LogDebugMessage("exception when trying to get UUID: " + ex.Message, LogUtil.IndentType.None);
                }
            }

            try
            {
                using (ManagementObjectSearcher myManagementObjectSearcher = new ManagementObjectSearcher("Select * from Win32_ComputerSystemProduct"))
                {

                foreach (ManagementObject mo in myManagementObjectSearcher.Get())
                {
                    // Unlike the serial and SKU lookups, only null is skipped here: the first
                    // instance with any UUID is returned trimmed, even if trimming leaves it
                    // empty.
                    if (mo["UUID"] != null)
                    {
                        return mo["UUID"].ToString().Trim();
                    }

                }
                myManagementObjectSearcher.Dispose();
                return "";
                }
            }
            catch (Exception ex)
            {
                if (LogUtil.IsDebug)
                {
                    LogUtil.LogDebugMessage("exception in GetUUIDFromWMI: " + ex.Message, LogUtil.IndentType.None);
                }
                // A failed WMI query gives an empty string rather than an exception.
                return "";
            }
        }
        
        //'====================================================================================   
        //'Gets the Serial Number from WMI        
        //'====================================================================================
        private static string GetSerialNumberFromWMI()
        {
            // Follows the same two-stage pattern as GetProductNumberFromWMI. It first reads
            // IdentifyingNumber from each Win32_ComputerSystemProduct instance; for an instance
            // lacking one, it returns the first non-blank SerialNumber from Win32_BIOS.
            // GetCurrentPCSerialNumber calls it only after the registry value proved empty, and an
            // empty result means no source had a value or a query failed.
            string serialNumber;
            try
            {
                //First try from Win32_ComputerSystemProduct. This is folloing HPSF
                using (ManagementObjectSearcher myManagementObjectSearcher = new ManagementObjectSearcher("Select * from Win32_ComputerSystemProduct"))
                {
                foreach (ManagementObject mo in myManagementObjectSearcher.Get())
                {
                    if (mo["IdentifyingNumber"] != null && !String.IsNullOrEmpty(mo["IdentifyingNumber"].ToString().Trim()))
                    {
                        serialNumber = mo["IdentifyingNumber"].ToString().Trim();
                        return serialNumber;
                    }

                    //If that doesn't work, try Win32_Bios
                    using (ManagementObjectSearcher myManagementObjectSearcher2 = new ManagementObjectSearcher("Select * from Win32_BIOS"))
                    {
                    foreach (ManagementObject mo2 in myManagementObjectSearcher2.Get())
                    {
                        if (mo2["SerialNumber"] != null && !String.IsNullOrEmpty(mo2["SerialNumber"].ToString().Trim()))
                        {
                            serialNumber = mo2["SerialNumber"].ToString().Trim();
                            return serialNumber;
                        }
                    }

                    myManagementObjectSearcher2.Dispose();
                    }
                }

                myManagementObjectSearcher.Dispose();
                return "";
                }

            }
            catch (Exception ex)
            {
                if (LogUtil.IsDebug)
                {
                    LogUtil.LogDebugMessage("exception in GetSerialNumberFromWMI: " + ex.Message, LogUtil.IndentType.None);
                }
                serialNumber = "";
            }

            return serialNumber;
        }
        #endregion

        #region Get HP Product details

        /// <summary>
        /// Returns two characters taken from SystemFamily in MS_SystemInformation under root\wmi,
        /// or UN when no instance has a long enough value. The text must be at least 11 characters
        /// so that indexes 9 and 10 exist: ABCDEFGHIJKL yields JK, while a 10-character string
        /// keeps UN. With several instances the last qualifying one wins. A null SystemFamily makes
        /// ToString throw; that exception is caught and logged, and the code set so far is
        /// returned.
        /// </summary>
        private static string GetProductLineCodeFromWMI()
        {
            string productLineCode = "UN";

            string query = "Select SystemFamily from MS_SystemInformation";
        
            ManagementObjectSearcher myManagementObjectSearcher2 = new ManagementObjectSearcher("root\\wmi", query);
            
            try
            {
                foreach (ManagementObject mo in myManagementObjectSearcher2.Get())
                {
                    string strSystemFamily = mo["SystemFamily"].ToString();
                    if (!String.IsNullOrEmpty(strSystemFamily) && strSystemFamily.Length >= 11)
                    {
                        productLineCode = strSystemFamily.Substring(9, 2);

                    }
                }
            }
            catch (Exception ex)
            {
                if (LogUtil.IsDebug)
                {
                    LogUtil.LogDebugMessage("[GetProductLineCodeFromWMI()] Excception: " + ex.Message, LogUtil.IndentType.None);
                }
            }
            finally
            {
                myManagementObjectSearcher2.Dispose();
            }
            

            return productLineCode;
        }

        /// <summary>
        /// check if current device is a notebook
        /// </summary>
        /// <returns>true is notebook, false is a non-notebook chassis type</returns>
        public static bool IsNotebookProductAsync()
        {
            // Reads only the first entry of each enclosure's ChassisTypes array and returns false
            // as soon as one matches a listed code. Any other code, no enclosure instances, or an
            // exception all give true. For example, [3] returns false, while [10, 3] returns true
            // because only index 0 is read.
            try
            {                
                short chassisType = 0;

                using (ManagementObjectSearcher myManagementObjectSearcher6 = new ManagementObjectSearcher("Select ChassisTypes from Win32_SystemEnclosure"))
                {
                foreach (ManagementObject mo in myManagementObjectSearcher6.Get())
                {
                    if (mo["ChassisTypes"] != null)
                    {
                        // The cast expects a 16-bit array; an empty array throws here and so ends
                        // in the catch, giving true.
                        chassisType = ((System.Int16[])mo["ChassisTypes"])[0];
                        switch (chassisType)
                        {
                            case 0:
                            case 3:
                            case 4:
                            case 5:
                            case 6:
                            case 7:
                            case 13:
                            case 15:
                            case 35:
                            case 36:
                                {
                                    return false;
                                }
                        }
                    }
                }
                myManagementObjectSearcher6.Dispose();
                return true;
                }
            }
            catch (Exception ex)
            {
                // Unlike the other methods, this log call is not gated by LogUtil.IsDebug.
                LogUtil.LogDebugMessage("IsNotebookProductAsync - Exception: " + ex.Message, LogUtil.IndentType.None);
            }

            return true;
              
        }
        #endregion
        //'====================================================================================   
        //'Gets the product default image based on the product type           
        //'====================================================================================
        public static string GetDefaultImagePath()
        {
            // Chooses a hex code from SharedCommon.ProductType. Codes 0 and 1 share one value,
            // code 2 shares e805 with the notebook fallback, and code 5 shares e806 with the
            // non-notebook fallback.
            string strImagePath;
           
            switch (SharedCommon.ProductType)
            {
                //No Product Line Code available
                case "0":
                case "1":
                    strImagePath = "e804";
                    break;
                //Desktop product type
                case "2":
                    strImagePath = "e805";
                    break;
                //Workstation product type
                case "3":
                    strImagePath = "e800";
                    break;
                //Server product type
                case "4":
                    strImagePath = "e802";
                    break;
                //Scalable Computing product type
                case "5":
                    strImagePath = "e806";
                    break;
                //Networking product type
                case "6":
                    strImagePath = "e801";
                    break;
                //Storage product type
                case "7":
                    strImagePath = "e803";
                    break;
                // all in one product type
                case "8":
                    strImagePath = "e81a";
                    break;
                //Default for all other types, check based on chassis type
                default:
                    // Any other ProductType, including null, runs a fresh WMI chassis query on
                    // every call, since that result is not cached.
                    if (IsNotebookProductAsync())
                    {
                        strImagePath = "e805";                       
                    }
                    else
                    {
                        strImagePath = "e806";
                    }
                    break;
            }
            // Returns a character reference built from the hex code, for example "e805" becomes
            // "&#xe805;".
            return string.Format("&#x{0};", strImagePath);
        }

        #region Device Key

        //'====================================================================================   
        //'Prepares a concatenated string comprised of active  
        //'serial numbers                                      
        //'====================================================================================
        public static List<string> GetSerialNumberList(bool includeRemote)
        {
            // Builds the list of device serials. Plan devices from the user hive are added first,
            // and only when includeRemote is true and SignIn equals "true" ignoring case. Each
            // subkey of DeviceKeyPath is then added if it passes the filter below. A serial
            // present in both places appears twice, since nothing removes duplicates. Registry
            // errors are not caught here and reach the caller.
            if (LogUtil.IsDebug)
            {
                LogUtil.LogDebugMessage("GetSerialNumberList", LogUtil.IndentType.None);
            }

            List<string> snlist = new List<string>();

            RegistryKey rkDevice = Registry.LocalMachine.OpenSubKey(SharedCommon.DeviceKeyPath);

            // if no device, just return the empty list
            if (rkDevice == null)
            {
                // Returning here, before the user hive is opened, means plan devices are also left
                // out when the device key is missing.
                return snlist;
            }

            RegistryKey rkPlanDevice = null;

            // A stored SID opens that user's hive under HKEY_USERS; otherwise HKEY_CURRENT_USER of
            // the account running this process is used.
            if (!string.IsNullOrEmpty(SharedCommon.CurrentUserSID))
            {
                rkPlanDevice = Registry.Users.OpenSubKey(SharedCommon.CurrentUserSID + "\\Software\\HP\\HPSF\\Devices");
            }
            else
            {
                rkPlanDevice = Registry.CurrentUser.OpenSubKey("Software\\HP\\HPSF\\Devices");
            }

            bool isLogin = string.Compare(SharedCommon.SignIn, "true", true) == 0;

            if (rkPlanDevice != null)
            {
                // Subkey names are read even when they will not be added, and the key is closed
                // either way.
                string[] userSerNum = rkPlanDevice.GetSubKeyNames();
                if (includeRemote && isLogin)
                {
                    //for plan device, only calculate when login
                    snlist.AddRange(userSerNum);
                }
                rkPlanDevice.Close();
            }

            if (LogUtil.IsDebug)
            {
                LogUtil.LogDebugMessage("isLogin=" + isLogin.ToString(), LogUtil.IndentType.None);
            }

            string[] local = rkDevice.GetSubKeyNames();

            if (local != null && local.Length > 0)
            {
                foreach (string s in local)
                {
                    RegistryKey rktmp = rkDevice.OpenSubKey(s);
                    string nickName = (string)rktmp.GetValue("NickName", "");
                    string nickNameProfile = (string)rktmp.GetValue("NickProfile", "");
                    string removed = (string)rktmp.GetValue("IsRemove", "");
                    string removeProfile = (string)rktmp.GetValue("IsRemoveProfile", "");

                    // When signed in, a device is included unless IsRemoveProfile is true, and no
                    // nickname is needed. When signed out, it is included only if IsRemove is not
                    // true and NickName is non-empty. For example, a subkey with an empty NickName
                    // and no IsRemove value is listed when signed in but skipped when signed out.
                    if ((isLogin && string.Compare(removeProfile, "true", true) != 0) 
                        ||
                        (!isLogin && string.Compare(removed, "true", true) != 0 && !String.IsNullOrEmpty(nickName)))
                    {
                        snlist.Add(s);
                    }
                    rktmp.Close();
                }
            }
            rkDevice.Close();
            return snlist;
        }

        public static bool IsDeviceValid(string serialNumber)
        {
            // Returns true only when the subkey for serialNumber exists, is not flagged as removed
            // and has a non-empty nickname. The cached serial of this PC is always rejected, and a
            // missing key, an exception or a failed test all give false.
            if (LogUtil.IsDebug)
            {
                LogUtil.LogDebugMessage("Enter IsDeviceValid", LogUtil.IndentType.None);
            }
            if (serialNumber == _currentPCsn) return false;
          
            try
            {
                using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(SharedCommon.DeviceKeyPath + "\\" + serialNumber))
                {
                    if (rk != null)
                    {
                        if (string.Compare(SharedCommon.SignIn, "true", true) == 0)
                        {
                            //in sign in mode, only show plan device that not remove in web portal(!removeProfile)
                            object removeProfile = rk.GetValue("IsRemovedProfile");
                            object nickname = rk.GetValue("NickProfile");

                            // A missing removal value counts as not removed, and the
                            // case-insensitive compare means TRUE or True also mark removal; a
                            // missing nickname counts as no name.
                            bool notRemove = removeProfile == null ? true : string.Compare(removeProfile.ToString(), "true", true) != 0;
                            bool hasName = nickname == null ? false : !string.IsNullOrEmpty(nickname.ToString());

                            if (LogUtil.IsDebug)
                            {
                                LogUtil.LogDebugMessage("Sign in, isNotRemoved=" + notRemove.ToString() + " hasName=" + hasName.ToString(), LogUtil.IndentType.None);
                            }

                            if (notRemove && hasName)
                            {
                                return true;
                            }
                        }
                        else
                        {
                            //if no sign in, use the local remove  and nickname
                            object removed = rk.GetValue("IsRemoved");
                            object nickname = rk.GetValue("NickName");

                            bool notRemove = removed == null ? true : string.Compare(removed.ToString(), "true", true) != 0;
                            bool hasName = nickname == null ? false : !string.IsNullOrEmpty(nickname.ToString());

                            if (LogUtil.IsDebug)
                            {
                                LogUtil.LogDebugMessage("Not sign in, isNotRemoved=" + notRemove.ToString() + " hasName=" + hasName.ToString(), LogUtil.IndentType.None);
                            }
                            if (notRemove && hasName)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            catch
            {

            }

            return false;
        }

        #endregion
        #region check isHPPC

        /// <summary>
        /// Computed once and cached. A registry override whose IsHPPC value is false, ignoring
        /// case, forces false; otherwise the result is true only when the lowercased manufacturer
        /// text matches one of the patterns below.
        /// </summary>
        public static bool IsHPMachine
        {
            get
            {
                if (!_isHPMachine.HasValue)
                {
                    //check for manually added override to say we are NOT an HP machine
                    RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"Software\Wow6432Node\Velvito-Packard\DORDALIOTest");
                    if (rk != null && rk.GetValue("IsHPPC") != null && string.Compare(rk.GetValue("IsHPPC").ToString(), "false", true) == 0)
                    {
                        _isHPMachine = false;
                        return false;
                    }
                  
                    // set default for HP Support
                    _isHPMachine = false;
                    
                    // The cache already holds false at this point, so an empty or failed
                    // manufacturer lookup is cached too and never retried.
                    string manufacturer = DeviceUtil.GetManufacturer();
                    if (!string.IsNullOrEmpty(manufacturer))
                    {
                        // Setting to lower case makes it much easier to scan
                        manufacturer = manufacturer.ToLower();
                        // The > 0 test requires the space-delimited token to start after index 0,
                        // so text that begins with it is caught instead by the StartsWith check; a
                        // token starting at index 4, for example, passes the first test.
                        if (manufacturer.IndexOf(" hp ", 0, manufacturer.Length) > 0 ||
                            manufacturer.IndexOf("velvito-packard") > -1 ||
                            manufacturer.IndexOf("velvito packard") > -1 ||
                            manufacturer.StartsWith("hp") ||
                            manufacturer.IndexOf("compaq") > -1)
                        {
                            _isHPMachine = true;
                        }
                    }
                }
                return _isHPMachine.Value;
            }
        }

        internal static string GetManufacturer()
        {
            // Returns Manufacturer from the first Win32_ComputerSystem instance only. The cast
            // gives null when that property is null, and the result is an empty string when there
            // is no instance or the query fails.
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select Manufacturer from Win32_ComputerSystem");
            string manufacturer = string.Empty;
            try
            {
                foreach (ManagementObject queryObj in searcher.Get())
                {
                    manufacturer = (string)queryObj["Manufacturer"];
                    break;
                }
            }
            catch (Exception ex)
            {
                if (LogUtil.IsDebug)
                {
                    LogUtil.LogDebugMessage("exception trying to get GetManufacturer: " + ex.Message, LogUtil.IndentType.None);
                }
            }
			finally
			{
				searcher.Dispose();
			}
            return manufacturer;
        }
        #endregion
    }
}
