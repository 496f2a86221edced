using System;
using System.Net.NetworkInformation;
using IXVEVO.SupportFramework.Common.Utilities;
using IXVEVO.SSF.Common;
using JalleTro.Utils;
using Microsoft.Win32;

namespace JalleTro.Models
{
    /// <summary>
    /// To represent the selected printer.
    /// </summary>
    public class AttachedDevice : GenericProductBase
    {
        /// <summary>
        /// Devices take a one-year base period here, while ComputerProduct uses two.
        /// </summary>
        public override int AssumedBaseWarrantyPeriod
        {
            get { return 1; }
        }

        public bool IsSimulatedProduct //get or set for flag in registry
        {
            get
            {
                // A missing value defaults to "False"; a stored value that is not "True" or
                // "False" makes Convert.ToBoolean throw.
                return Convert.ToBoolean(ProductRegistryKey.GetValue("IsSimulatedProduct", "False"));
            }
            set
            {
                // Failures are swallowed, so a null or read-only key leaves the flag unchanged
                // with no error.
                try { ProductRegistryKey.SetValue("IsSimulatedProduct", value.ToString()); }
                catch { }
            }
        }

        /// <summary>
        /// To handle regular product device with ink or toner supply device
        /// </summary>
        /// <param name="pLineGroup">productLineGroup, for example NPI, BPI, CPI, NSI, CPI</param>
        /// <param name="pNumber">ProductNumber</param>
        /// <param name="sNumber">Serial number; its first 10 characters name the device key</param>
        /// <param name="sModel">Model of the product</param>
        /// <param name="isSimulated">To indicate it is a simulated printer.</param>
        public AttachedDevice(string pLineGroup, string pNumber, string sNumber, string sModel, bool isSimulated = false, bool isForParsing = false)
        {
            // Windows Printer Control sometimes looks like 6CV53A#ABA and sometimes it looks like D4D64A#ABA.
            // ignore anything after the #
            int regionCodePos = pNumber.IndexOf("#");
            // Uses "> 0" so a "#" at index 0 is kept; for example "D4D64A#ABA" becomes "D4D64A".
            if (regionCodePos > 0) { pNumber = pNumber.Substring(0, regionCodePos); }

            // Save BOTH SerialNumber, FullSerial Number and ProductName - it's in the registry named SerialNumber, maintaining the 10-character convention
            string longSN = sNumber;
            // Serials of up to 10 characters are kept whole; "ABCDEFGHIJKL" becomes "ABCDEFGHIJ"
            // and the long form stays in longSN.
            if (sNumber.Length > 10)
            { sNumber = sNumber.Substring(0, 10); }

            // Key off the shortened SN
            if (isForParsing)
            {
                // The parsing path keeps the long serial and writes only backing fields, so
                // nothing reaches the registry.
                m_ProductLineGroup = pLineGroup;
                m_ProductNumber = pNumber;
                m_SerialNumber = longSN;
                m_ProductName = sModel;

                // Don't save anything to registry yet.  Only use parameters here for later compare.  "Download" call will actually save the info.
                return;
            }

            bool wcDeviceKeyCreated = false;

            try
            {
                // The key name is always the 10-character short serial, so two long serials that
                // share their first 10 characters map to the same key.
                ProductRegistryKey = Common.DevicesRegKey.OpenSubKey(sNumber, true);
                if (ProductRegistryKey == null)
                {
                    if (DebugLog.IsDebug)
                        DebugLog.LogDebugMessage("Creating new device key for " + sNumber);

                    ProductRegistryKey = Common.DevicesRegKey.CreateSubKey(sNumber);
                    wcDeviceKeyCreated = true;
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Error creating ProductRegistryKey in GenericProductBase constructor: " + ex.Message);
            }

            // Values are written through the properties only when the key is new, so an existing
            // key keeps its stored data.
            if (wcDeviceKeyCreated)
            {
                ProductNumber = pNumber;
                SerialNumber = sNumber;
                FullSerialNumber = longSN;
                ProductName = sModel;

            }
            else
                m_SerialNumber = sNumber; // always save SerialNumber so that we can get short serial into new key

            // These run even when key creation failed and ProductRegistryKey is null.
            ProductLineGroup = pLineGroup;
            IsSimulatedProduct = isSimulated;
            PopulateFromRegistry();

        }

        /// <summary>
        /// Regular constructor for everything
        /// </summary>
        /// <param name="ProductRegistryKeyPassed"></param>
        public AttachedDevice(ref RegistryKey ProductRegistryKeyPassed)
        {
            ProductRegistryKey = ProductRegistryKeyPassed;

            if (ProductRegistryKey != null)
            {
                // The last segment of the registry path is the key name, which is the serial
                // number.
                SerialNumber = ProductRegistryKey.Name.Substring(ProductRegistryKeyPassed.Name.LastIndexOf("\\") + 1);
                PopulateFromRegistry();
            }
        }

        public void Delete()
        {
            ResetProduct();
            ProductRegistryKey = null;

        }
    }
}
