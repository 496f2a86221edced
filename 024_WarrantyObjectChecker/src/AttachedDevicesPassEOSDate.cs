/*
 * Reports whether any device under the shared Devices registry key has reached its end-of-support
 * date. It returns true at the first device whose parsed date is now or earlier, and false when
 * there are no devices.
 */
using Microsoft.Win32;
using System;

namespace WarrantyObjectChecker
{
    class AttachedDevicesPassEOSDate : ICheck
    {
        public bool Check()
        {
            bool bRet = false;
            if (CommonVariable.DevicesRegKey != null)
            {
                var subKeyNames = CommonVariable.DevicesRegKey.GetSubKeyNames();
                foreach (var skName in subKeyNames)
                {
                    RegistryKey sk = CommonVariable.DevicesRegKey.OpenSubKey(skName, false);
                    var eossDate = RegUtil.GetValueAsString(sk, "EOSDate2", null);
                    if (sk != null) sk.Dispose();
                    if(string.IsNullOrEmpty(eossDate))
                    {
                        // A device without EOSDate2 falls back to EOSDate on PCRegKey, which
                        // initializeVariables sets to the Devices key itself. A missing or
                        // unparsable date stays MinValue, and that device is skipped.
                        eossDate = RegUtil.GetValueAsString(CommonVariable.PCRegKey, "EOSDate", null);
                    }
                    DateTime dEOSdate = DateTime.MinValue;
                    try
                    {
                        dEOSdate = Convert.ToDateTime(eossDate);
                    }
                    catch
                    {}
                    if (dEOSdate != DateTime.MinValue)
                    {
                        if (DateTime.Now >= dEOSdate)
                        {
                            return true;
                        }
                    }
                }
            }
            return bRet;
        }
    }
}
