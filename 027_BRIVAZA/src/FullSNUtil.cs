/*
 * Looks up and records per-device serial-number settings in the registry. The constructor blanks
 * the serial when it equals the local PC's own serial, then checks the current-user device tree
 * once to set _isRemoteDevice. Every later method uses that flag to choose between the
 * current-user key and the local-machine key. UseFullSN reads a stored full serial for a
 * ten-character serial, while SetUseFullSerial and SetResellerCarepack write string flags and also
 * copy them into the local-machine key when the device is remote.
 */
using System;
using System.Linq;
using Microsoft.Win32;
using IXVEVO.SupportFramework.Common.Utilities;
using IXVEVO.SSF.Common;

namespace BRIVAZA
{
    class FullSNUtil
    {
        /// <summary>
        /// Empty for the local PC, otherwise the serial passed in; it also serves as the device
        /// subkey name.
        /// </summary>
        private readonly string _sn;
        /// <summary>
        /// Local-machine device tree, built once for all instances, with the segment returned by
        /// Utilities.set64BitPath() inserted after Software.
        /// </summary>
        private static string _deviceKeyPath;
        private bool _isRemoteDevice;

        static FullSNUtil()
        {
            _deviceKeyPath = @"Software\" + Utilities.set64BitPath() + @"HP\HPActiveSupport\Devices";
        }

        public FullSNUtil(string sn)
        {
            // Blanking the local serial makes UseFullSN return false for the PC itself, because an
            // empty string fails the ten-character check.
            if (Utilities.PCSerialNumber == sn)
            {
                _sn = "";
            }
            else
            {
                _sn = sn;
            }
            // Must run after _sn is set, because IsRemoteDevice builds its key path from it.
            _isRemoteDevice = IsRemoteDevice();
        }

        public bool UseFullSN(out string fullSN)
        {
            fullSN = string.Empty;

            // Only ten-character serials are looked up; a 12-character serial or the blanked local
            // serial returns false without touching the registry.
            if (_sn == null || _sn.Length != 10)
                return false;

            RegistryKey deviceKey = null;

            try
            {
                if (_isRemoteDevice)
                {
                    deviceKey = Registry.CurrentUser.OpenSubKey(@"Software\HP\HPSF\Devices\", false);
                }
                else
                {
                    deviceKey = Registry.LocalMachine.OpenSubKey(_deviceKeyPath);
                }

                // A missing tree, or one with no device subkeys, means nothing is stored, so there
                // is no full serial.
                if (deviceKey == null || deviceKey.SubKeyCount == 0)
                    return false;
                string valueKey = string.Empty;
                // Contains uses ordinary string equality, so the subkey name must match _sn
                // exactly, including case.
                if (deviceKey.GetSubKeyNames().Contains(_sn))
                    valueKey = _sn;
                if (valueKey != string.Empty)
                {
                    RegistryKey tempTargetKey = deviceKey.OpenSubKey(valueKey);
                    string productType = tempTargetKey.GetValue("ProductType", "").ToString();                         /// check product type
                    // A missing ProductType reads as empty and is treated the same as "1", so only
                    // devices with some other type are skipped.
                    if (string.IsNullOrEmpty(productType) || productType.Equals("1"))
                    {                          /// check if its a PC device
                        string _fullSerialNumber = tempTargetKey.GetValue("FullSerialNumber", "").ToString();
                        // A stored full serial equal to the short one adds nothing, so in that
                        // case the method reports false.
                        if (!string.IsNullOrEmpty(_fullSerialNumber) && !_fullSerialNumber.Equals(_sn))    /// if full sn is not null and short sn is not equal to full sn
                        {
                            fullSN = _fullSerialNumber;
                            return true;
                        }
                    }
                    tempTargetKey.Close();
                    return false;
                }
                else
                {
                    return false;
                }
            }
            catch(Exception ex)
            {
                // Registry errors are logged only when debugging is on, and are otherwise reported
                // as false.
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in UseFullSN: " + ex.Message, DebugLog.IndentType.None);
                }
                return false;
            }
            finally
            {
                if (deviceKey != null)
                    deviceKey.Close();
            }
        }

        /// <summary>
        /// Stores UseFullSerial as the string "true" or "false" under this device's key. With
        /// regWriteAbleCheck set, it writes nothing and only reports whether the key could be
        /// opened for writing. The result is false when the key is missing or when opening or
        /// writing throws.
        /// </summary>
        public bool SetUseFullSerial(bool useFullSerial, bool regWriteAbleCheck = false)
        {
            RegistryKey deviceKey = null;

            try
            {
                if (_isRemoteDevice)
                {
                    deviceKey = Registry.CurrentUser.OpenSubKey(@"Software\HP\HPSF\Devices\" + _sn, true);
                }
                else
                {
                    deviceKey = Registry.LocalMachine.OpenSubKey(_deviceKeyPath + @"\" + _sn, true);
                }

                // When the key was not found, SetValue is called on null, throws, and the catch
                // returns false.
                if (!regWriteAbleCheck)
                {
                    deviceKey.SetValue("UseFullSerial", useFullSerial ? "true" : "false");

                    // Remote devices also get the value in the local-machine key when that key
                    // exists; its absence does not change the result.
                    if (_isRemoteDevice)
                    {
                        RegistryKey tempDeviceKey = Registry.LocalMachine.OpenSubKey(_deviceKeyPath + @"\" + _sn, true);
                        if (tempDeviceKey != null)
                        {
                            tempDeviceKey.SetValue("UseFullSerial", useFullSerial ? "true" : "false");
                            tempDeviceKey.Close();
                        }
                    }
                }

                return deviceKey != null;
            }
            catch
            {
                return false;
            }
            finally
            {
                if (deviceKey != null)
                    deviceKey.Close();
            }
        }

        /// <summary>
        /// Only a true value is ever written; passing false returns true at once and leaves any
        /// stored value unchanged.
        /// </summary>
        public bool SetResellerCarepack(bool resellerCarepack)
        {
            if (!resellerCarepack)
                return true;

            RegistryKey deviceKey = null;

            try
            {
                if (_isRemoteDevice)
                {
                    // For remote devices the result depends only on the current-user key; the
                    // local-machine copy below is written only when that key exists.
                    deviceKey = Registry.CurrentUser.OpenSubKey(@"Software\HP\HPSF\Devices\" + _sn, true);

                    if (deviceKey != null)
                    {
                        deviceKey.SetValue("ResellerCarepack", resellerCarepack ? "true" : "false");
                    }

                    RegistryKey tempDeviceKey = Registry.LocalMachine.OpenSubKey(_deviceKeyPath + @"\" + _sn, true);
                    if (tempDeviceKey != null)
                    {
                        tempDeviceKey.SetValue("ResellerCarepack", resellerCarepack ? "true" : "false");
                        tempDeviceKey.Close();
                    }
                }
                else
                {
                    // On a local device a missing key makes SetValue throw, and the catch turns
                    // that into false.
                    deviceKey = Registry.LocalMachine.OpenSubKey(_deviceKeyPath + @"\" + _sn, true);
                    deviceKey.SetValue("ResellerCarepack", resellerCarepack ? "true" : "false");
                }

                return deviceKey != null;
            }
            catch
            {
                return false;
            }
            finally
            {
                if (deviceKey != null)
                    deviceKey.Close();
            }
        }

        /// <summary>
        /// A device counts as remote when a current-user subkey named after the serial exists; with
        /// the blanked local serial the path names the Devices key itself. Any exception while
        /// opening gives false.
        /// </summary>
        private bool IsRemoteDevice()
        {
            try
            {
                string keyPath = @"Software\HP\HPSF\Devices\" + _sn;
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(keyPath))
                {
                    return key != null;
                }
            }
            catch
            {
            }
            return false;
        }
    }
}
