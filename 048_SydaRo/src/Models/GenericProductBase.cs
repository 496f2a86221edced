using System;
using Microsoft.Win32;
using SydaRo.Utils;

namespace SydaRo.Models
{
    /// <summary>
    /// A product whose warranty the dashboard shows: the computer itself or a device attached to
    /// it. Its warranty data are the framework's Warranty key values (the key itself for the
    /// computer, a subkey named by serial number for a device); its reminder and the checker's
    /// simulation values are under the checker's key, in a subkey named by serial number.
    /// </summary>
    public abstract class GenericProductBase
    {
        public warrantyInfo Warranty;

        public string ProductNumber { get; set; } = string.Empty;
        public string SerialNumber { get; set; } = string.Empty;
        public string ProductName { get; set; } = string.Empty;
        public string ProductLineCode { get; set; } = string.Empty;
        public string ProductLineGroup { get; set; } = string.Empty;
        public int HardwareFamilyCode { get; set; }
        public int ProductBaseMetricsIndex { get; set; }

        private string m_FullSerialNumber;
        public string FullSerialNumber
        {
            get { return string.IsNullOrEmpty(m_FullSerialNumber) ? SerialNumber : m_FullSerialNumber; }
            set { m_FullSerialNumber = value; }
        }

        /// <summary>Set when the entitlement of the full (longer) serial number is the better one.</summary>
        public bool UseFullSerial { get; set; }

        public string SerialNumberForWarranty
        {
            get { return UseFullSerial ? FullSerialNumber : SerialNumber; }
        }

        protected abstract int AssumedBaseWarrantyPeriod { get; }

        private int m_BaseWarrantyPeriod;
        /// <summary>Years; the product kind's assumed period until an entitlement gives the real one.</summary>
        public int BaseWarrantyPeriod
        {
            get { return UsingAssumedBaseWarranty ? AssumedBaseWarrantyPeriod : m_BaseWarrantyPeriod; }
            set { m_BaseWarrantyPeriod = value; }
        }

        public bool UsingAssumedBaseWarranty { get; set; } = true;

        public bool IsPCProduct => this is ComputerProduct;
        public bool IsAttachedProduct => this is AttachedDevice;
        public bool IsPrinter => ProductLineGroup == "PRN";

        public string ProductNameCaption => string.IsNullOrEmpty(ProductName) ? ProductNumber : ProductName;
        public string ProductNameToolTip => ProductNameCaption + " (" + SerialNumber + ")";

        public bool IsEntitlementAvailable => Warranty != null && Warranty.IsValidEntitlement;

        public bool IsEligbleForOffers()
        {
            return Warranty != null && warrantyInfo.IsValidCountryForOffers() && warrantyInfo.IsProductLineEligible(ProductLineCode, HardwareFamilyCode);
        }

        /// <summary>The framework's Warranty key of this product.</summary>
        protected RegistryKey WarrantyKey
        {
            get
            {
                return Common.HPSFWarrantyRegKey == null ? null : IsPCProduct ? Common.HPSFWarrantyRegKey : Common.HPSFWarrantyRegKey.OpenSubKey(SerialNumberForWarranty);
            }
        }

        /// <summary>The checker's subkey of this product (created for writing).</summary>
        public RegistryKey CheckerKey(bool writable)
        {
            if (Common.WarrantyCheckerRegKey == null)
                return null;
            return writable ? Common.WarrantyCheckerRegKey.CreateSubKey(SerialNumber) : Common.WarrantyCheckerRegKey.OpenSubKey(SerialNumber);
        }

        private string CheckerValue(string name)
        {
            using (RegistryKey key = CheckerKey(false))
                return key == null ? string.Empty : key.GetValue(name, string.Empty).ToString();
        }

        private DateTime CheckerDate(string name)
        {
            DateTime date;
            return DateTime.TryParse(CheckerValue(name), out date) ? date : DateTime.MinValue;
        }

        /// <summary>Born_On_Date (else WSD) of the Warranty key, yyyyMMdd; MinValue when neither is valid.</summary>
        public DateTime BornOnDate
        {
            get
            {
                RegistryKey key = WarrantyKey;
                if (key == null)
                    return DateTime.MinValue;
                string bod = key.GetValue("Born_On_Date", string.Empty).ToString();
                if (string.IsNullOrEmpty(bod))
                    bod = key.GetValue("WSD", string.Empty).ToString();
                return warrantyInfo.IsValidWSDStr(bod) ? warrantyInfo.ConvertWSDStrToDate(bod) : DateTime.MinValue;
            }
        }

        public string SimulatedBOD => CheckerValue("SimulatedBOD");
        public DateTime DiscountExpiryDate { get; private set; }
        public DateTime NextScheduledTaskDate => CheckerDate("NextReminder");
        public string CurrentScheduledTask => CheckerValue("ScheduledTask");

        /// <summary>Reads the offer's discount end again (the checker's DiscountExpiryDate value).</summary>
        public void UpdateDiscountIfNeeded()
        {
            DiscountExpiryDate = CheckerDate("DiscountExpiryDate");
        }

        public DateTime EOSDate { get; set; }

        /// <summary>
        /// The end of service: the checker's EOSDate value, else five years after the warranty
        /// start.
        /// </summary>
        public void SetDefaultEOSDate(DateTime warrantyStartDate)
        {
            EOSDate = CheckerDate("EOSDate");
            if (EOSDate.Year == 1)
                EOSDate = warrantyStartDate.AddYears(5);
        }
    }
}
