/*
 * Builds a keyed collection of attached devices from the device registry cache, after first
 * folding any long-serial device keys into their 10-character counterparts. RefreshFullSnPrinters
 * lists the long keys, MergeFullSn copies a matching long name into the short key's
 * FullSerialNumber value, and the caller then deletes that long key. The second pass wraps each
 * remaining key that has a NickName in an AttachedDevice, optionally filtered to one serial.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using Microsoft.Win32;
using JalleTro.Utils;
using IXVEVO.SupportFramework.Common.Utilities;
using IXVEVO.SSF.Common;


namespace JalleTro.Models;

public class DeviceEnumerator
{
    /// <summary>
    /// Rebuilt at the start of each listing and shrunk as long keys are merged away.
    /// </summary>
    private List<string> fullSNList = new List<string>();

    /// <summary>
    /// Get device serial numbers from the cache.
    /// </summary>
    /// <param name="deviceSN">Null if not specified.  10 digit serial if specified.</param>
    /// <returns></returns>
    public Microsoft.VisualBasic.Collection GetAttachedProductsListFromCache(string deviceSN = null)
    {
        if (DebugLog.IsDebug)
            DebugLog.LogDebugMessage("Entered GetAttachedProductsListFromCache", DebugLog.IndentType.Indent);

        Microsoft.VisualBasic.Collection col = new Microsoft.VisualBasic.Collection();

        try
        {
            if (Common.PrinterLowInkRegKey != null && Common.DevicesRegKey != null)
            {
                RefreshFullSnPrinters();

                foreach (string supname in Common.DevicesRegKey.GetSubKeyNames())
                {
                    using RegistryKey rKey = Common.DevicesRegKey.OpenSubKey(supname, true);
                    // Long-named keys, including ones deleted earlier in this loop and so opened
                    // as null, come back empty. Example: keys ABC1234567 and ABC1234567XY leave
                    // only the short key, with FullSerialNumber ABC1234567XY; the long key's other
                    // values are dropped.
                    string temfullSN = MergeFullSn(rKey, supname);

                    if (temfullSN != string.Empty)
                    {
                        Common.DevicesRegKey.DeleteSubKeyTree(temfullSN);
                        fullSNList.Remove(temfullSN);
                    }
                }


                #region Attached devices list
                foreach (String pname in Common.DevicesRegKey.GetSubKeyNames())
                {
                    if (string.IsNullOrEmpty(deviceSN) || String.Compare(pname, deviceSN, true) == 0)
                    {
                        // open Device/SN from current sub key
                        RegistryKey tempPRegKey = Common.DevicesRegKey.OpenSubKey(pname, true);

                        // if nickname is missing just go to next printer
                        if (String.IsNullOrEmpty((tempPRegKey?.GetValue("NickName", "")).ToString()))
                        {
                            tempPRegKey?.Close();
                            continue;
                        }

                        // Collection.Add throws on a key that is already present, so a repeated
                        // name is skipped instead.
                        if (col.Contains(pname))
                        {
                            tempPRegKey?.Close();
                            continue;
                        }

                        // The open key is handed to the device and not closed here; only skipped
                        // keys are closed.
                        AttachedDevice newAttachedPrinter = new AttachedDevice(ref tempPRegKey);
                        col.Add(newAttachedPrinter, pname);
                    }
                }
                #endregion
            }
        }
        catch (Exception ex)
        {
            // Any failure ends the listing early, but the items added so far are still returned.
            if (DebugLog.IsDebug)
                DebugLog.LogDebugMessage("Exception in GetAttachedProductsListFromCache: " + ex.Message);
        }

        if (DebugLog.IsDebug)
            DebugLog.LogDebugMessage("Exiting GetAttachedProductsListFromCache", DebugLog.IndentType.Outdent);

        return col;
    }


    private string MergeFullSn(RegistryKey wcDeviceKey, string sn)
    {
        // Only an opened key whose name has exactly 10 characters can be a short counterpart.
        if (wcDeviceKey == null || sn.Length != 10)
            return String.Empty;


        string fullSN = String.Empty;

        foreach (String sNum in fullSNList)
        {
            // Contains matches the short serial anywhere inside the long name, case-sensitively,
            // and the first such entry in registry order wins.
            if (sNum.Contains(sn))
            {
                fullSN = sNum;
                break;
            }

        }

        string itemValue = wcDeviceKey.GetValue("ProductType", "").ToString();

        // Merging happens only when the short key's ProductType is empty or 1, the same test
        // applied to the long keys.
        if (String.IsNullOrEmpty(itemValue) || itemValue == "1")
        {
            if (DebugLog.IsDebug)
                DebugLog.LogDebugMessage("there is a 10 digit equivalent serial key for a long serial key and it is a printer: " + sn);

            if (fullSN == String.Empty)
            {
                // With no long match, an empty FullSerialNumber is filled with the short serial
                // itself, so the value is present afterwards.
                if (String.IsNullOrEmpty(wcDeviceKey.GetValue("FullSerialNumber", string.Empty).ToString()))
                    wcDeviceKey.SetValue("FullSerialNumber", sn);

                return String.Empty;
            }

            if (!wcDeviceKey.GetValue("FullSerialNumber", string.Empty).ToString().Equals(fullSN))
                wcDeviceKey.SetValue("FullSerialNumber", fullSN);

            return fullSN;

        }

        return String.Empty;
    }

    /// <summary>
    /// Updated fullSNList after scanning "Printer" registry.
    /// </summary>
    private void RefreshFullSnPrinters()
    {
        fullSNList.Clear();

        if (Common.DevicesRegKey == null)
            return;

        foreach (String pName in Common.DevicesRegKey.GetSubKeyNames())
        {
            // Only names of 11 to 14 characters count as long serials.
            if (pName.Length > 10 &&
                pName.Length <= 14)
            {
                using RegistryKey temKey = Common.DevicesRegKey.OpenSubKey(pName);
                string temItem = temKey.GetValue("ProductType", "").ToString();

                if (string.IsNullOrEmpty(temItem) || temItem == "1")
                    fullSNList.Add(pName);
            }
        }
    }
}
