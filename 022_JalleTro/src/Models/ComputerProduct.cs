using System;
using System.Linq;
using System.Management;
using IXVEVO.SupportFramework.Common.Utilities;
using IXVEVO.SSF.Common;
using JalleTro.Utils;
using Microsoft.VisualBasic;
using Microsoft.Win32;

namespace JalleTro.Models;

/// <summary>
/// To capture the system information 
/// Inherited from the Generic Product Base class
/// </summary>
public class ComputerProduct : GenericProductBase
{
    private string ProductRegionCode;
    private string _attachedDeviceSN;

    /// <summary>
    /// Set by SimulateSKUSerials when either value comes from an argument or the registry; when
    /// set, the WMI lookup is skipped.
    /// </summary>
    public bool IsSimulatedSKU;
    public Collection AttachedProducts;
    private static bool? _isHPMachine;

    public override int AssumedBaseWarrantyPeriod => 2;

    /// <summary>
    /// Initialize Class objects
    /// </summary>
    private void Init()
    {
        // Try to initialize Product object from registry, if there is one
        if (Common.PCRegKey != null)
            ProductRegistryKey = Common.PCRegKey;
        // Registry values load first, so the simulation and WMI steps below can overwrite them.
        PopulateFromRegistry();

        // Empty arguments make the method fall back to the "SimulateSKU" and "SimulateSerial"
        // registry values.
        SimulateSKUSerials("", "");

        // No simulation, try to retrieve system information
        if (!IsSimulatedSKU)
            RetrieveSystemInfo();       

        // Populate the AttachedProducts list
        RefreshProductsList();
    }

    /// <summary>
    /// Object Constructor
    /// </summary>
    public ComputerProduct()
    {
        Init();
    }

    /// <summary>
    /// Removes region code (if any) from the SKU
    /// </summary>
    /// <param name="pNumber"></param>
    /// <returns></returns>
    public string StripRegionCode(string pNumber)
    {
        if (DebugLog.IsDebug)
            DebugLog.LogDebugMessage("Original product number: " + pNumber);

        // parse region code, if any
        int regionCodePos = pNumber.IndexOf("#");
        if (regionCodePos > 0)
        {
            // Everything after the first "#" goes into the region code: "ABC123#ABA" sets "ABA"
            // and returns "ABC123".
            ProductRegionCode = pNumber.Substring(regionCodePos + 1);
            pNumber = pNumber.Substring(0, regionCodePos);

            if (DebugLog.IsDebug)
                DebugLog.LogDebugMessage("Region code: " + ProductRegionCode);
        }

        return pNumber;
    }

    /// <summary>
    /// Simulate SKU and Serial number.  Used with variable substitution for behind the scenes testing of the system.
    /// </summary>
    /// <param name="simulateSKU">Force any SKU passed</param>
    /// <param name="simulateSerial"></param>
    public void SimulateSKUSerials(string simulateSKU = "", string simulateSerial = "")
    {
        // Simulate SKU
        if (simulateSKU == String.Empty && ProductRegistryKey != null)
            simulateSKU = (string)ProductRegistryKey.GetValue("SimulateSKU", String.Empty);

        if (simulateSKU != String.Empty)
        {
            m_ProductNumber = StripRegionCode(simulateSKU);
            IsSimulatedSKU = true;
        }

        // Simulate serial number
        if (simulateSerial == String.Empty && ProductRegistryKey != null)
            simulateSerial = (string)ProductRegistryKey.GetValue("SimulateSerial", String.Empty);

        if (simulateSerial != String.Empty)
        {
            m_SerialNumber = simulateSerial;
            IsSimulatedSKU = true;
        }

        // Examine SKU in registry, in case it was substituted for simulation based on registry.
        ProductLineCode = SystemInfo.GetPCProductLine();

        // A code that is not listed leaves ProductLineGroup as it was.
        switch (m_ProductLineCode)
        {
            case "6J":
            case "1M":
            case "6V":
                ProductLineGroup = "CPC";
                break;
            case "KV":
            case "M7":
            case "M8":
            case "7S":
            case "4T":
                ProductLineGroup = "NPC";
                break;
            case "5U":
            case "7F":
            case "5X":
            case "DG":
            case "GA":
                ProductLineGroup = "BPC";
                break;
            case "8J":
            case "6U":
            case "TA":
            case "AN":
            case "EZ":
                ProductLineGroup = "BNB";
                break;
        }
    }

    /// <summary>
    /// Primary method for retrieving system information
    /// </summary>
    public void RetrieveSystemInfo()
    {
        String pNumber = String.Empty;

        try
        {
            using ManagementObjectSearcher moSearcher = new ManagementObjectSearcher("root\\wmi", "Select * from MS_SystemInformation");
            using ManagementObjectCollection moResults = moSearcher.Get();

            foreach (ManagementObject moc in moResults)
            {

                // With several rows, the last one wins; a null column raises an exception, which
                // the catch below swallows.
                pNumber = moc["SystemSKU"].ToString();
            }
        }
        catch (Exception)
        {
            // do nothing
        }

        // The full SKU including its region code goes through the property, then the backing field
        // is set to the stripped form.
        ProductNumber = pNumber.ToUpper();
        m_ProductNumber = StripRegionCode(pNumber);

        String sNumber = String.Empty;
        try
        {
            using ManagementObjectSearcher moSearcher2 = new ManagementObjectSearcher("root\\CIMV2", "Select * from Win32_BIOS");
            using ManagementObjectCollection moResults2 = moSearcher2.Get();

            foreach (ManagementObject moc in moResults2)
            {

                sNumber = moc["SerialNumber"].ToString();

            }
        }
        catch
        {
            // do nothing
        }

        m_SerialNumber = sNumber.ToUpper();

        String productName = String.Empty;
        try
        {
            using ManagementObjectSearcher moSearcher3 = new ManagementObjectSearcher("root\\CIMV2", "Select * from Win32_ComputerSystemProduct");
            using ManagementObjectCollection moResults3 = moSearcher3.Get();

            foreach (ManagementObject moc in moResults3)
            {

                productName = moc["Name"].ToString();

            }
        }
        catch
        {
        }

        // A name already loaded from the registry takes priority over the WMI value.
        if (String.IsNullOrEmpty(m_ProductName))
            ProductName = productName;

    }

    /// <summary>
    /// For legacy purposes, the array of attachd printer objects is refreshed and rewritten with the most recent available serial number
    /// </summary>
    public void RefreshProductsList()
    {
        if (AttachedProducts != null)
        {
            AttachedProducts.Clear();
            AttachedProducts = null;
        }

        // _attachedDeviceSN is never assigned in this class, so the cache lookup runs unfiltered.
        AttachedProducts = new DeviceEnumerator().GetAttachedProductsListFromCache(_attachedDeviceSN);
    }

    /// <summary>
    /// this method pulled out of report center (copied actually).
    /// </summary>
    /// <returns></returns>
    public DateTime GetBODFromServiceIdOrSerialDecode(bool serviceIdOnly = false)
    {
        // An empty result means the file or key is missing and falls through to DateTime.MinValue.
        var wsdStr = getINIValue("c:\\hp\\support\\HPsysdrv.dat", "BFirst");

        if (DebugLog.IsDebug)
            DebugLog.LogDebugMessage("wsdStr from HPsysdrv.dat: " + wsdStr);


        if (wsdStr == String.Empty)
        {
            if (!serviceIdOnly && DebugLog.IsDebug)
                DebugLog.LogDebugMessage("serviceId not available, returning 90+ days from mfg date");
        }
        else
        {
            try
            {
                // " UTC" is turned into "Z" so the parser reads the value as UTC, and the fixed
                // en-US culture keeps month and day order the same on every machine.
                return DateTime.Parse(wsdStr.Replace(" UTC", "Z"), new System.Globalization.CultureInfo("en-US"));

            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Error parsing serviceID='" + wsdStr + "' into date:" + ex.Message);
            }
        }

        if (DebugLog.IsDebug)
            DebugLog.LogDebugMessage("Returning min date");

        // DateTime.MinValue stands for "no date", so callers must check for it.
        return DateTime.MinValue;

    }

    /// <summary>
    /// read an INI file for the value of a key.
    /// </summary>
    /// <remarks>
    /// this method will open the ini file and search for RSName.  
    /// if RSName is found, then the entire value string up to the end of the line will be returned.
    /// if RSName doesn't exist then an empty string is returned.
    /// </remarks>
    /// <remarks>copied from report center.</remarks>
    /// <returns>
    /// rsValue - if RSName is found then its value is returned, empty if not
    /// </returns>
    private string getINIValue(string RSFile, string searchStr)
    {

        string rsValue = string.Empty;

        try
        {
            if (System.IO.File.Exists(RSFile))
            {
                System.IO.StreamReader sr = new System.IO.StreamReader(RSFile);

                string sFileText = sr.ReadToEnd();

                sr.Close();

                // The match ignores case, but the substring below assumes the text "key=" follows
                // immediately.
                int startVal = sFileText.ToLower().IndexOf(searchStr.ToLower());

                if (startVal > 0) // in this case, "0" IS a bad value, that means the string only appeared at the start of the file and something has mangled or manhandled the old INI or reg files.
                {

                    int endVal = sFileText.IndexOf("\r", startVal);

                    if (endVal > 0)
                    {
                        // Skips the key and one separator; for "\r\nBFirst=2020\r" the result is
                        // "2020". A file with only "\n" line endings finds no "\r" and returns
                        // empty.
                        rsValue = sFileText.Substring(startVal + searchStr.Length + 1, endVal - startVal - searchStr.Length - 1);

                    }
                }
            }
        }
        catch
        {
        }

        return rsValue;
    }

    public static bool IsHPMachine
    {
        get
        {
            // The answer is cached for the life of the process, including a false result.
            if (_isHPMachine.HasValue)
                return _isHPMachine.Value;

            // A test override of IsHPPC="false" wins over the WMI manufacturer check.
            using RegistryKey subKey = Registry.LocalMachine.OpenSubKey(RegPaths.Local_TestKey);
            // persist is once a run; param = host machine on vm's. So read this outside any machine logic below because it can quickly get pretty complicated.
            if (subKey != null && subKey.GetValue("IsHPPC", "").ToString() == "false")
            {
                _isHPMachine = false;
                return false;
            }

            bool isHPMachine = false;

            string manufacturer = ComputerProduct.GetManufacturer();
            if (!String.IsNullOrEmpty(manufacturer))
            {
                manufacturer = manufacturer.ToLowerInvariant();
                // Uses "> 0" so a " hp " at index 0 is ignored; that case is caught by StartsWith
                // below instead.
                if (manufacturer.IndexOf(" hp ", 0, manufacturer.Length) > 0 ||   // handles hp with space before & after
                    manufacturer.IndexOf("hewlett-packard") > -1 ||
                    manufacturer.IndexOf("hewlett packard") > -1 ||
                    manufacturer.StartsWith("hp") ||    // could be 'hp' or 'Hp'
                    manufacturer.IndexOf("compaq") > -1)
                {
                    isHPMachine = true;
                }
            }

            _isHPMachine = isHPMachine;
            return isHPMachine;
        }
    }

    internal static string GetManufacturer()
    {
        ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select Manufacturer from Win32_ComputerSystem");
        string manufacturer = String.Empty;

        try
        {
            // should only be 1 record - the one and only computer system object
            foreach (var os in searcher.Get())
            {
                // Only the first row is read; a null Manufacturer value stays null and is handled
                // by the IsNullOrEmpty check.
                manufacturer = (string)os["Manufacturer"];
                break;
            }

        }
        catch (Exception ex)
        {
            if (DebugLog.IsDebug)
                DebugLog.LogDebugMessage("exception trying to get GetManufacturer: " + ex.Message);
        }
        finally
        {
            searcher.Dispose();
        }


        return manufacturer;
    }
}
