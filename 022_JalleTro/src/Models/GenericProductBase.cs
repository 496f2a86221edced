/*
 * Models a product whose state is mirrored in a per-product registry key. PopulateFromRegistry
 * loads the backing fields from ProductRegistryKey, and most property setters write the new value
 * back under the same value name. SubscriptionStatus and BornOnDate instead read the shared
 * warranty key in Utils.Common: they use that key directly for computer products and a subkey
 * named by the serial number for every other product. The classification properties are derived
 * from the product line group, and IsCommercialPrinter also checks the line code. The setters for
 * ProductNumber, ProductName, the two OIDs, HardwareFamilyCode and EOSDate write to
 * ProductRegistryKey without checking it, so it must be set before they are used.
 */
#region Imports

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Win32;
using System.Security.Cryptography;
using IXVEVO.SupportFramework.Common.Utilities;
using IXVEVO.SSF.Common;

#endregion


namespace JalleTro.Models
{
    /// <summary>
    /// Derived types supply AssumedBaseWarrantyPeriod. IsPCProduct is true only for instances of
    /// ComputerProduct, and the BornOnDate fallbacks cast this to that type.
    /// </summary>
    public abstract class GenericProductBase
    {
        #region Common Properties

        /// <summary>
        /// Per-product key that PopulateFromRegistry reads and the setters write through to. When
        /// it is null, PopulateFromRegistry does nothing and InkLevels returns null.
        /// </summary>
        protected RegistryKey ProductRegistryKey;
        protected String m_ProductNumber;
        /// <summary>
        /// The SerialNumber setter assigns this whenever a value arrives while the current serial
        /// is still null and ProductRegistryKey is set. Later, different serials do not overwrite
        /// it.
        /// </summary>
        string m_OriginalSerial;
        protected string m_SerialNumber;
        protected String m_ProductName;
        protected string m_ProductLineCode;
        protected String m_ProductLineGroup;
        /// <summary>
        /// Raw MASL string: IIEligible accepts "0" or "1", and IISubscriebed accepts only "1".
        /// </summary>
        protected string m_MASL;
        /// <summary>
        /// Loaded from ProductOID with ProductNameOID as the fallback, but the ProductNameOID
        /// setter writes only the ProductNameOID value.
        /// </summary>
        protected string m_ProducNametOID;
        string m_ProductSeriesOID;
        protected int m_HardwareFamilyCode;

        /// <summary>
        /// Filled from ObsoleteDate2, or from the legacy ObsoleteDate, by PopulateFromRegistry.
        /// DateTime.MinValue means no usable value was found.
        /// </summary>
        protected DateTime m_ObsoleteDate;

        protected DateTime m_EOSDate;

        /// <summary>
        /// Stored UUID read by PopulateFromRegistry. When it is empty, the UUID getter derives one
        /// from the serial number and caches it here.
        /// </summary>
        protected string m_UUID;

        #endregion

        #region Public Properties

        public abstract int AssumedBaseWarrantyPeriod { get; }

        public bool IsPCProduct
        {
            get
            {
                return (this is ComputerProduct);
            }
        }

        public bool IsCommercialPC
        {
            get
            {
                // Only BNB and BPC count as commercial here, while IsDesktop pairs BPC with CPC,
                // so a BPC product is both commercial and desktop.
                return (m_ProductLineGroup == "BNB" || m_ProductLineGroup == "BPC");
            }
        }

        public bool IsDesktop
        {
            get
            {
                return (m_ProductLineGroup == "BPC" || m_ProductLineGroup == "CPC");
            }
        }

        public bool IsCommercialPrinter
        {
            get
            {
                // Requires the PRN group and also asks ProductLines whether the current product
                // line code is a consumer printer. An empty or null code is passed through as it
                // is.
                return m_ProductLineGroup == "PRN" && !ProductLines.IsConsumerPrinter(this.ProductLineCode);
            }
        }

        /// <summary>
        /// A WarrantyType of 5 returns true at once. Any other non-empty value except -1 returns
        /// false. A value of -1 or a missing value falls through to the SupportCode check.
        /// </summary>
        public bool SubscriptionStatus
        {
            get
            {
                try
                {
                    if (Utils.Common.HPSFWarrantyRegKey != null)
                    {
                        // Computer products read the shared warranty key itself; other products
                        // read a subkey named by m_SerialNumber. OpenSubKey gives null when that
                        // subkey does not exist.
                        RegistryKey keyWarrantyInfo = (IsPCProduct ? Utils.Common.HPSFWarrantyRegKey : Utils.Common.HPSFWarrantyRegKey.OpenSubKey(m_SerialNumber));
                        if (keyWarrantyInfo != null)
                        {
                            String warrantyType = (String)keyWarrantyInfo.GetValue("WarrantyType", String.Empty);
                            int wt = 0;
                            if (!String.IsNullOrEmpty(warrantyType))
                            {
                                // A non-numeric WarrantyType makes Convert.ToInt32 throw, and the
                                // catch below turns that into false.
                                wt = Convert.ToInt32(warrantyType);
                                if (wt == 5)
                                {
                                    return true;
                                }
                                else if (wt != -1)
                                {
                                    return false;
                                }
                            }
                            String serviceCodes = (String)keyWarrantyInfo.GetValue("SupportCode", String.Empty);
                            if (DebugLog.IsDebug)
                                DebugLog.LogDebugMessage("SupportCode  is " + serviceCodes, DebugLog.IndentType.None);
                            if (!String.IsNullOrEmpty(serviceCodes))
                            {
                                // "[]" means no codes. Otherwise the raw text is searched for any
                                // of the three quoted codes, so a value such as ["40","21"]
                                // returns true.
                                if (serviceCodes == "[]")
                                    return false;
                                return (new string[] { "\"20\"", "\"21\"", "\"22\"" }.Any(serviceCodes.Contains)) ? true : false;
                            }
                            else
                            {
                                return false;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (DebugLog.IsDebug)
                        DebugLog.LogDebugMessage("Exception in CheckSubStatus:" + ex.Message, DebugLog.IndentType.None);
                }
                // Reached when the warranty key or subkey is missing, or after any exception.
                return false;
            }
        }

        /// <summary>
        /// Resolves the date in two stages. It first reads the warranty key (Born_On_Date, else
        /// WSD), then applies a ComputerProduct fallback or override. DateTime.MinValue, detected
        /// by Year == 1, means "not found" throughout, and a non-computer product without warranty
        /// data returns it.
        /// </summary>
        public DateTime BornOnDate
        {
            get
            {
                DateTime dtBod = DateTime.MinValue;
                if (Utils.Common.HPSFWarrantyRegKey != null)
                {
                    RegistryKey keyWarrantyInfo = (IsPCProduct ? Utils.Common.HPSFWarrantyRegKey : Utils.Common.HPSFWarrantyRegKey.OpenSubKey(m_SerialNumber));
                    if (keyWarrantyInfo != null)
                    {
                        if (DebugLog.IsDebug)
                            DebugLog.LogDebugMessage("Getting wsd from registry", DebugLog.IndentType.None);
                        String bod = (String)keyWarrantyInfo.GetValue("Born_On_Date", String.Empty);
                        if (String.IsNullOrEmpty(bod))
                        {
                            bod = (String)keyWarrantyInfo.GetValue("WSD", String.Empty);
                        }
                        if (WarrantyInfo.IsValidWSDStr(bod))
                        {
                            if (DebugLog.IsDebug)
                                DebugLog.LogDebugMessage("wsd date is valid", DebugLog.IndentType.None);
                            // The string is split into four year digits, two month digits and the
                            // remaining day digits, so an eight-digit yyyyMMdd value maps straight
                            // to its date. This relies on IsValidWSDStr having accepted the
                            // format.
                            dtBod = new DateTime(Convert.ToInt32(bod.Substring(0, 4)), Convert.ToInt32(bod.Substring(4, 2)), Convert.ToInt32(bod.Substring(6)));
                        }
                    }
                }
                // only if HPSF doesn't have the data, or it is invalid
                if (dtBod.Year == 1)
                {
                    if (DebugLog.IsDebug)
                        DebugLog.LogDebugMessage("wsd is not available in HPSF or invalid, getting it from MFG date", DebugLog.IndentType.None);
                    if (IsPCProduct)
                    {
                        // Only computer products get a fallback. The call passes false here and
                        // true in the desktop branch below.
                        dtBod = (this as ComputerProduct).GetBODFromServiceIdOrSerialDecode(false);
                    }
                }
                else
                {
                    if (DebugLog.IsDebug)
                        DebugLog.LogDebugMessage("HPSF BOD is " + dtBod.ToString(), DebugLog.IndentType.None);
                    // A desktop whose warranty date was found still asks ComputerProduct for a
                    // date and replaces the warranty date with it, unless that call returns year
                    // 1. The as-cast needs this to be a ComputerProduct whenever the group is BPC
                    // or CPC.
                    if (IsDesktop)
                    {
                        // For desktops, prefer using service id based bod over HPSF's BOD
                        if (DebugLog.IsDebug)
                            DebugLog.LogDebugMessage("BOD from HPSF is " + dtBod.ToString() + "; For desktop, attempting to get BOD from service id", DebugLog.IndentType.None);
                        DateTime dtBodFromServiceId = (this as ComputerProduct).GetBODFromServiceIdOrSerialDecode(true);

                        if (DebugLog.IsDebug)
                            DebugLog.LogDebugMessage("desktopBOD from service id: " + dtBodFromServiceId.ToString(), DebugLog.IndentType.None);
                        if (dtBodFromServiceId.Year == 1)
                        {
                            if (DebugLog.IsDebug)
                                DebugLog.LogDebugMessage("Service id is not available", DebugLog.IndentType.None);
                        }
                        else
                        {
                            if (DebugLog.IsDebug)
                                DebugLog.LogDebugMessage("Using service id based BOD for desktops: " + dtBodFromServiceId.ToString(), DebugLog.IndentType.None);
                            dtBod = dtBodFromServiceId;
                        }
                    }
                }
                return dtBod;
            }
        }

        /// <summary>
        /// Maps a year digit to a year in the 2010s or 2020s. The digit is compared with the last
        /// digit of the current year's offset from 2010: digits up to that limit land in the 2020s
        /// and larger ones in the 2010s. For example, when the offset is 15 the limit becomes 5, so
        /// "3" gives 2023 and "7" gives 2017. Non-numeric text throws FormatException.
        /// </summary>
        int GetYear(string YChar)
        {
            int year = 0;
            year = Convert.ToInt32(YChar);
            int currentYear = DateTime.Today.Year - 2010;
            if (currentYear >= 10)
                currentYear -= 10;
            if (year <= currentYear)
            {
                year += 2020;
            }
            else
            {
                year += 2010;
            }

            return year;

        }

        public String ProductNumber
        {
            get
            {
                return m_ProductNumber;
            }
            set
            {
                m_ProductNumber = value;
                // The field is updated before the registry write, so if the write throws, the
                // in-memory value has already changed.
                ProductRegistryKey.SetValue("ProductNumber", value);
            }
        }

        public String SerialNumber
        {
            get
            {
                return this.m_SerialNumber;
            }
            // Stores the serial only in memory, never in the registry. When ProductRegistryKey is
            // set, the assignment that replaces a null serial records m_OriginalSerial, and a
            // later, different value is only logged.
            set
            {
                if (this.ProductRegistryKey != null)
                {
                    if (this.m_SerialNumber == null)
                    {
                        this.m_OriginalSerial = value;
                    }
                    else
                    {
                        if (this.m_SerialNumber != value)
                        {
                            // Mostly Client product with long serial - have the change to use the long version.
                            if (DebugLog.IsDebug)
                                DebugLog.LogDebugMessage("Use long serial number from " + this.m_SerialNumber + " to " + value, DebugLog.IndentType.None);
                        }
                    }
                }

                this.m_SerialNumber = value;
            }
        }

        /// <summary>
        /// Prefers the stored FullSerialNumber value and falls back to the short serial when that
        /// value is absent or there is no key. The setter does nothing when there is no key.
        /// </summary>
        public String FullSerialNumber
        {
            get
            {
                if (this.ProductRegistryKey != null)
                {
                    return this.ProductRegistryKey.GetValue("FullSerialNumber", this.m_SerialNumber).ToString();
                }
                else
                {
                    return this.m_SerialNumber;
                }
            }
            set
            {
                if (this.ProductRegistryKey != null)
                {
                    this.ProductRegistryKey.SetValue("FullSerialNumber", value);
                }
            }
        }

        public String ProductName
        {
            get
            {
                return m_ProductName;
            }
            set
            {
                m_ProductName = value;
                ProductRegistryKey.SetValue("ProductName", value);
            }
        }

        public string ProductLineCode
        {
            get
            {
                return m_ProductLineCode;
            }
            set
            {
                m_ProductLineCode = value;
                // Registry write failures are swallowed here and in ProductLineGroup, so the field
                // keeps the new value even when nothing was persisted.
                try
                {
                    ProductRegistryKey.SetValue("ProductLineCode", value);
                }
                catch
                {

                }
            }
        }

        public String ProductLineGroup
        {
            get
            {
                return m_ProductLineGroup;
            }
            set
            {
                m_ProductLineGroup = value;
                try
                {
                    ProductRegistryKey.SetValue("ProductLineGroup", value);
                }
                catch
                {

                }
            }
        }

        public bool IIEligible
        {
            get
            {
                return (m_MASL == "0" || m_MASL == "1");
            }
        }

        public bool IISubscriebed
        {
            get
            {
                return (m_MASL == "1");
            }
        }

        /// <summary>
        /// Builds the cartridge list from registry values whose names contain ink_, toner_ or
        /// inkcartridge_ in any case. Each such value holds colon-separated fields. The getter
        /// returns null rather than an empty list when nothing matches or the key is missing. After
        /// an exception it returns whatever was collected so far, which may be an empty list.
        /// </summary>
        public List<Cartridge> InkLevels
        {
            get
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("*** Start getCartridgeListWithStatus ***", IXVEVO.SSF.Common.DebugLog.IndentType.None);


                List<Cartridge> retvalue = new List<Cartridge>();

                try
                {
                    if (retvalue == null)
                        retvalue = new List<Cartridge>();

                    if (ProductRegistryKey != null)
                    {
                        //get install only cartrige
                        string[] names = ProductRegistryKey.GetValueNames();
                        int n = 0;
                        foreach (string name in names)
                        {
                            if (name.ToLower().Contains("ink_") || name.ToLower().Contains("toner_") || name.ToLower().Contains("inkcartridge_"))
                            {
                                // A non-string value makes this cast throw, which ends the whole
                                // scan through the catch below. Values without a colon are
                                // skipped.
                                string lineraw = (string)ProductRegistryKey.GetValue(name);
                                if (DebugLog.IsDebug)
                                    DebugLog.LogDebugMessage("check InkLevel from : " + lineraw, IXVEVO.SSF.Common.DebugLog.IndentType.None);
                                if (lineraw.Contains(":"))
                                {

                                    // N is the part of the value name after the first underscore,
                                    // and S and L are the first two colon-separated fields. So a
                                    // value named Ink_Black holding OK:45 yields N Black, S OK and
                                    // L 45, and any text after a second colon is dropped.
                                    retvalue.Add(new Cartridge
                                    {
                                        N = name.Substring(name.IndexOf('_') + 1),
                                        S = lineraw.Split(new[] { ':' })[0],
                                        L = (lineraw.Split(new[] { ':' })[1])
                                    });

                                    n++;
                                }
                            }
                        }
                    }

                    return (retvalue.Count != 0 ? retvalue : null);
                }
                catch (Exception ex)
                {
                    if (DebugLog.IsDebug)
                        DebugLog.LogDebugMessage("Exception in getCartridgeListWithStatus : " + ex.Message, IXVEVO.SSF.Common.DebugLog.IndentType.None);
                    return retvalue;
                }

            }
        }

        public string ProductType
        {
            get
            {
                switch (m_ProductLineGroup)
                {
                    case "CPC":
                    case "BPC":
                        return "Desktop";
                    case "NPC":
                    case "BNB":
                        return "Notebook";
                    case "PRN":
                        return "Printer";
                    case "MON":
                        return "Monitor";
                    default:
                        return "Other";
                }
            }
        }

        /// <summary>
        /// Unlike ProductType, only CPC and NPC map to 0 here. BPC and BNB fall to the default of
        /// 30 together with every unknown or empty group.
        /// </summary>
        public int ProductBaseMetricsIndex
        {
            get
            {
                switch (m_ProductLineGroup)
                {
                    case "CPC":
                    case "NPC":
                        return 0;
                    case "PRN":
                        return 10;
                    case "MON":
                        return 20;
                    default:
                        return 30;
                }
            }
        }

        public string ProductNameOID
        {
            get
            {
                return m_ProducNametOID;
            }
            set
            {
                m_ProducNametOID = value;
                ProductRegistryKey.SetValue("ProductNameOID", value);
            }
        }

        public string ProductSeriesOID
        {
            get
            {
                return m_ProductSeriesOID;
            }
            set
            {
                m_ProductSeriesOID = value;
                ProductRegistryKey.SetValue("ProductSeriesOID", value);
            }
        }

        public int HardwareFamilyCode
        {
            get
            {
                return m_HardwareFamilyCode;
            }
            set
            {
                m_HardwareFamilyCode = value;
                // Stored as a string, which PopulateFromRegistry parses back with Convert.ToInt32.
                ProductRegistryKey.SetValue("HardwareFamilyCode", value.ToString());
            }
        }

        /// <summary>
        /// End of Service Date
        /// </summary>
        public DateTime EOSDate
        {
            get
            {
                return m_EOSDate;
            }
            set
            {
                m_EOSDate = value;
                // Year 1 is the MinValue sentinel. For it the value is deleted, with no error if
                // it is absent, instead of writing a year-1 date. Other dates are written as eight
                // invariant-culture digits, which GetDateValueFromRegistry later reads as a
                // new-format EOSDate2 value.
                if (m_EOSDate.Year == 1)
                {
                    ProductRegistryKey.DeleteValue("EOSDate2", false);
                }
                else
                {
                    ProductRegistryKey.SetValue("EOSDate2", value.ToString("yyyyMMdd", System.Globalization.DateTimeFormatInfo.InvariantInfo));
                }
            }
        }

        /// <summary>
        /// Returns the stored UUID when PopulateFromRegistry found one. Otherwise it hashes the
        /// UTF-8 serial number with SHA-256, keeps the first 16 of the 32 bytes, formats them as an
        /// upper-case GUID string and caches that in m_UUID, so the same serial yields the same
        /// UUID. A null serial makes GetBytes throw; the empty catch swallows this and the getter
        /// returns m_UUID unchanged.
        /// </summary>
        public string UUID
        {
            get
            {
                if (string.IsNullOrEmpty(m_UUID))
                {
                    try
                    {
                        using (SHA256 hash = SHA256.Create())
                        {
                            Byte[] hashByte = hash.ComputeHash(Encoding.UTF8.GetBytes(this.SerialNumber));
                            Array.Resize(ref hashByte, 16);
                            // Guid's byte-array constructor reads the first eight bytes into its
                            // fields in little-endian order, so the text is not the hash bytes in
                            // plain hex order.
                            m_UUID = new Guid(hashByte).ToString().ToUpperInvariant();
                        }
                    }
                    catch
                    {
                    }
                }
                return m_UUID;
            }
        }
        #endregion

        #region Public Methods

        #endregion

        #region Constructor

        /// <summary>
        /// Calls the shared path setup in Utils.Common only while PrinterLowInkRegKeyPath is still
        /// null. This runs before any derived constructor body.
        /// </summary>
        public GenericProductBase()
        {
            if (Utils.Common.PrinterLowInkRegKeyPath == null)
                Utils.Common.SetRegKeyPaths(false, "", false);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Reads a date string and returns default(DateTime), year 1, when the value is missing or
        /// cannot be parsed. When a name ending in 2 is empty, it falls back to the same name
        /// without the 2, for example EOSDate2 to EOSDate. Only a value found under the 2-suffixed
        /// name itself, or any value when forceyyyyMMdd is set, goes through ConvertDtStrToDate.
        /// Legacy values are parsed with culture-dependent Convert.ToDateTime and retried with
        /// ConvertDtStrToDate only when they are exactly eight characters long.
        /// </summary>
        DateTime GetDateValueFromRegistry(string regName, bool forceyyyyMMdd = false)
        {
            DateTime dtDate = new DateTime();
            bool bNewFieldSet = true;
            // A non-string value makes this cast throw outside the try below. The exception then
            // reaches PopulateFromRegistry's handler, which skips the fields that would have
            // followed.
            string strValue = (string)ProductRegistryKey.GetValue(regName, string.Empty);
            if (strValue == string.Empty && regName.EndsWith("2"))
            {
                strValue = (string)ProductRegistryKey.GetValue(regName.Substring(0, regName.Length - 1), string.Empty);
                bNewFieldSet = false;
            }
            if (strValue != string.Empty)
            {
                try
                {
                    if (((regName.EndsWith("2") && (bNewFieldSet)) || forceyyyyMMdd))
                    {
                        dtDate = WarrantyInfo.ConvertDtStrToDate(strValue);
                    }
                    else
                    {
                        try
                        {
                            dtDate = Convert.ToDateTime(strValue);
                        }
                        catch
                        {
                            if (strValue.Length == 8)
                            {
                                dtDate = WarrantyInfo.ConvertDtStrToDate(strValue);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (DebugLog.IsDebug)
                        DebugLog.LogDebugMessage("Exception in GetDateValueFromRegistry getting " + regName + ": " + ex.Message, IXVEVO.SSF.Common.DebugLog.IndentType.None);
                }
            }
            return dtDate;
        }

        /// <summary>
        /// Loads every backing field inside one try block in a fixed order. An exception, such as
        /// from a non-string or non-numeric value, stops loading at that point and leaves the later
        /// fields at their earlier values. Missing values become empty strings, 0 or year-1 dates.
        /// </summary>
        protected virtual void PopulateFromRegistry()
        {
            if (ProductRegistryKey != null)
            {
                try
                {
                    m_ProductNumber = ((string)ProductRegistryKey.GetValue("ProductNumber", string.Empty)).ToUpper();
                    // Everything from the first # on is cut off, so ABC12#XYZ becomes ABC12. A #
                    // at index 0 stays, because only positions above 0 are cut.
                    int plus = m_ProductNumber.IndexOf("#");
                    if (plus > 0)
                        m_ProductNumber = m_ProductNumber.Substring(0, plus);

                    m_ProductLineCode = (string)ProductRegistryKey.GetValue("ProductLineCode", string.Empty);

                    m_ProductLineGroup = (string)ProductRegistryKey.GetValue("ProductLineGroup", string.Empty);

                    m_MASL = (string)ProductRegistryKey.GetValue("MASL", string.Empty);

                    m_ProductName = (string)ProductRegistryKey.GetValue("ProductName", string.Empty);

                    m_ProducNametOID = (string)ProductRegistryKey.GetValue("ProductOID", string.Empty);
                    if (m_ProducNametOID == string.Empty)
                    {
                        m_ProducNametOID = (string)ProductRegistryKey.GetValue("ProductNameOID", string.Empty);
                    }

                    m_ProductSeriesOID = (string)ProductRegistryKey.GetValue("ProductSeriesOID", string.Empty);

                    // Accepts an integer or a numeric string; any other text throws and aborts the
                    // rest of the load.
                    m_HardwareFamilyCode = Convert.ToInt32(ProductRegistryKey.GetValue("HardwareFamilyCode", "0"));

                    m_ObsoleteDate = GetDateValueFromRegistry("ObsoleteDate2");
                    m_EOSDate = GetDateValueFromRegistry("EOSDate2");

                    m_UUID = (string)ProductRegistryKey.GetValue("UUID", string.Empty);
                }
                catch (Exception ex)
                {
                    if (DebugLog.IsDebug)
                        DebugLog.LogDebugMessage("Exception in PopulateFromRegistry: " + ex.Message, DebugLog.IndentType.None);
                }

            }
        }

        /// <summary>
        /// Clears product identity through the setters, so each change is also written to
        /// ProductRegistryKey: the MinValue EOSDate deletes EOSDate2, and the family code is
        /// written as "0". Every setter here except ProductLineCode throws if the key is null, and
        /// the first failure stops the remaining resets.
        /// </summary>
        public void ResetProduct()
        {
            this.ProductNameOID = string.Empty;
            this.ProductSeriesOID = string.Empty;
            this.HardwareFamilyCode = 0;
            this.EOSDate = DateTime.MinValue;
            this.ProductLineCode = string.Empty;
        }
        #endregion
    }
}
