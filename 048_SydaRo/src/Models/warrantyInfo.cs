/*
 * Holds one product's warranty dates and turns them into a reminder stage and a UI status type,
 * which decide the offers and reminder choices that are shown. A constructor calls Initialize.
 * Unless it is in parsing mode, Initialize fills the dates through SetWarrantyDates and then
 * derives CurrentUIType and the four stage enums through SetWarrantyPeriodStates. SetWarrantyDates
 * prefers parseEntitlement, which reads registry values when UseOSWSD is set and otherwise an
 * entitlement XML file, and falls back to a simulated or born-on date plus the base warranty
 * period. RunESQuery launches the external BRIVAZA tool, and parseEntitlement can be run again
 * afterwards. Most eligibility predicates read the global SystemInfo.CountryCode, the product line
 * code of AssociatedProduct and static flags in SydaRo.Utils.Common, so their answers change
 * whenever that shared state changes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Threading;
using System.Windows.Markup;
using System.Xml;

using Microsoft.Win32;
using Microsoft.VisualBasic;

using IXVEVO.SSF.Common;
using SystemInfo = JalleTro.Models.SystemInfo;

using HPWC = SydaRo;
using HPWU = SydaRo.Utils;

namespace SydaRo.Models
{
    /// <summary>
    /// AssociatedProduct must be set before WarrantyStartDate is assigned, because the property
    /// setter calls into the product. Both constructors set it before Initialize runs.
    /// </summary>
    public class warrantyInfo
    {
        /// <summary>
        /// Number of days after overallWarrantyEndDate during which the post-warranty stage lasts.
        /// It stays 0 until SetReminderLimitsForCurrentCountry fills it. SetWarrantyPeriodStates
        /// treats 0 as having no AfterLastReminderDay window.
        /// </summary>
        public int EligibilityPeriodDaysAfterExpiryForPW = 0;
        /// <summary>
        /// Day after expiry at which AfterExpiry gives way to AfterLastReminderDay. When the
        /// eligibility period is clamped, this value is lowered so that it stays at least 30 days
        /// below that period.
        /// </summary>
        public int LastReminderStartDayAfterExpiryForPW = 0;

        /// <summary>
        /// Second-CP windows are offsets from the post-warranty eligibility period. They remain 0
        /// unless the second-CP branch of SetReminderLimitsForCurrentCountry runs.
        /// </summary>
        public int EligibilityPeriodDaysAfterExpiryForSecondCP = 0;
        public int LastReminderStartDayAfterExpiryForSecondCP = 0;
        /// <summary>
        /// Days from expiry to the product's EOS date, or 30 when EOS is no more than a month after
        /// expiry. It is the base offset for both OOW windows.
        /// </summary>
        public int OOWStartDay = 0;

        public int EligibilityPeriodDaysAfterExpiryForOOW = 0;
        public int LastReminderStartDayAfterExpiryForOOW = 0;

        /// <summary>
        /// Thresholds in days since WarrantyStartDate for the in-warranty stages. For example, a
        /// start 20 days ago is at least 12 and below 32, which gives Day12AfterBOD. Past 180 days,
        /// with the end date still more than 60 days away, the type becomes InWarrantyStatusOnly.
        /// </summary>
        public int DaysAfterBODFor1stReminder = 2;
        public int DaysAfterBODFor2ndReminder = 12;
        public int DaysAfterBODFor3rdReminder = 32;
        public int DaysAfterBODForFinalReminder = 180;

        /// <summary>
        /// Set from the XML ShipToCountry text as it is, or from the registry Countries value cut
        /// to its first two characters.
        /// </summary>
        public string ShipToCountryCode = string.Empty;
        public string ShipFromCountryCode = string.Empty;
        // default value of following dates is DateTime.MinValue
        DateTime m_WarrantyStartDate;
        /// <summary>
        /// DateTime.MinValue, which has year 1, means unknown. Every check in this class tests Year
        /// == 1 (or Year &gt; 1) rather than comparing with MinValue.
        /// </summary>
        public DateTime WarrantyEndDate;
        /// <summary>
        /// After parsing, this holds the later of WarrantyEndDate and ContractEndDate. Every
        /// expiry-relative day count, reminder window and OOW offset is measured from it.
        /// </summary>
        public DateTime overallWarrantyEndDate;
        public DateTime ContractEndDate;
        /// <summary>
        /// Set by parsing when a care pack is detected: in the XML through several node checks, or
        /// in the registry by the presence of a contract end date. When it is true,
        /// SetWarrantyPeriodStates turns offer types into status-only types and parseEntitlement
        /// skips SetBaseWarranty.
        /// </summary>
        public bool carePackFound = false;
        public int CategoryNumber = 0;
        /// <summary>
        /// True only while RunESQuery is executing. It is cleared on both the success path and the
        /// exception path.
        /// </summary>
        public bool ESRunning = false;
        public string ProductDescFromEntitlement = string.Empty;

        /// <summary>
        /// Each warning node that is parsed in full adds one entry here, and its id is also
        /// appended to ErrorIds.
        /// </summary>
        public List<warning> Warnings = new List<warning>();
        /// <summary>
        /// Comma-separated error ids. ParseWarningNode appends to it, and the registry branch of
        /// parseEntitlement overwrites it. ESReplyState classifies it into Success, Recheck or
        /// Severe.
        /// </summary>
        public string ErrorIds = string.Empty;
        
        HPWC.Resources.Controls.WarrantyWindow.StatusType _currentUIType;
        /// <summary>
        /// Stage within each warranty phase. SetReminderLimitsForCurrentCountry resets all four to
        /// None before SetWarrantyPeriodStates picks new values. InWarrantyStatus.None is -1, while
        /// the other None values are 0.
        /// </summary>
        public warrantyInfo.InWarrantyStatus CurrentInWarrantyStatus;
        public warrantyInfo.PostWarrantyStatus CurrentPostWarrantyStatus;
        public warrantyInfo.SecondCPStatus CurrentSecondCPtatus;
        public warrantyInfo.OOWWStatus CurrentOOWStatus;
        /// <summary>
        /// Path actually used by the last parse. parseESXml may replace it with its fallback
        /// location, or clear it to empty when no file exists.
        /// </summary>
        public string EntitlementXmlFile = string.Empty;
        /// <summary>
        /// Almost every member dereferences this product without a null check, so it must be
        /// non-null for the object to be usable.
        /// </summary>
        public GenericProductBase AssociatedProduct;
        /// <summary>
        /// Reset to false at the start of parseEntitlement. It becomes true only when both a start
        /// date and an end date were found.
        /// </summary>
        public bool IsValidEntitlement = false;

        /// <summary>
        /// The setter also calls AssociatedProduct.SetDefaultEOSDate. Changing the start date
        /// therefore moves the EOS date that the reminder limits and the OOW decision use, which is
        /// why dates must be set before states are computed.
        /// </summary>
        public DateTime WarrantyStartDate
        {
            get { return m_WarrantyStartDate; }
            set
            {
                m_WarrantyStartDate = value;
                AssociatedProduct.SetDefaultEOSDate(value);
            }
        }

        /// <summary>
        /// With UseOSWSD the file is named after SerialNumberForWarranty in the obligations folder.
        /// Otherwise a real, non-simulated PC uses the fixed Entitlement.xml, and every other
        /// product uses its serial number in the warranty folder.
        /// </summary>
        public string EntitlementXmlFileName
        {
            get
            {
                // Built by plain concatenation onto the local application data folder. The result
                // always ends with a backslash, so file names are appended directly.
                string path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Hewlett-Packard\HP Support Framework\" + (SydaRo.Utils.Common.UseOSWSD ? @"Obligations\" : @"Warranty\");
                if (SydaRo.Utils.Common.UseOSWSD)
                    return path + this.AssociatedProduct.SerialNumberForWarranty + ".xml";

                // The cast to ComputerProduct is reached only when IsPCProduct is true, because &&
                // short-circuits. A PC product is therefore expected to be a ComputerProduct.
                if (AssociatedProduct.IsPCProduct && !(((ComputerProduct)AssociatedProduct).IsSimulatedSKU))
                    return path + @"Entitlement.xml";
                else
                    return path + this.AssociatedProduct.SerialNumberForWarranty + ".xml";
            }
        }


        /// <summary>
        /// Every assignment stores the value. Only types other than ErrorMessage, WaitLoading and
        /// None are copied to BackupWarrantyType, so the last real warranty state survives a
        /// temporary error or loading display.
        /// </summary>
        public HPWC.Resources.Controls.WarrantyWindow.StatusType CurrentUIType
        {
            get { return _currentUIType; }
            set
            {
                _currentUIType = value;
                if (_currentUIType != HPWC.Resources.Controls.WarrantyWindow.StatusType.ErrorMessage && _currentUIType != HPWC.Resources.Controls.WarrantyWindow.StatusType.WaitLoading && _currentUIType != HPWC.Resources.Controls.WarrantyWindow.StatusType.None)
                    BackupWarrantyType = _currentUIType;
            }
        }

        public HPWC.Resources.Controls.WarrantyWindow.StatusType BackupWarrantyType = HPWC.Resources.Controls.WarrantyWindow.StatusType.None;

        /// <summary>
        /// Snapshot of CampaignCode, taken in Initialize after the states are computed. Later
        /// changes to CurrentUIType do not change it.
        /// </summary>
        public string InitialCampaignCode = string.Empty;
        /// <summary>
        /// Offer types and their status-only variants share one two-letter code. Every other type,
        /// including InWarranty, InWarrantyStatusOnly, ErrorMessage and None, falls to "Iw".
        /// </summary>
        public string CampaignCode
        {
            get
            {
                switch (CurrentUIType)
                {
                    case HPWC.Resources.Controls.WarrantyWindow.StatusType.PostWarranty:
                    case HPWC.Resources.Controls.WarrantyWindow.StatusType.PostWarrantyStatusOnly:
                        return "Pw";
                    case HPWC.Resources.Controls.WarrantyWindow.StatusType.SecondCP:
                    case HPWC.Resources.Controls.WarrantyWindow.StatusType.SecondCPStatusOnly:
                        return "2w";
                    case HPWC.Resources.Controls.WarrantyWindow.StatusType.OutOfWarranty:
                    case HPWC.Resources.Controls.WarrantyWindow.StatusType.OOWStatusOnly:
                        return "Ow";
                    default:
                        return "Iw";
                }
            }
        }
        /// <summary>
        /// Exact, case-sensitive membership test against a fixed list of product line codes. A null
        /// or empty code returns false.
        /// </summary>
        public static bool IsConsumerPC(string plCode)
        {
            List<string> Products;
            Products = new List<string>() { "1M", "6J", "KV", "6V", "7S", "4T" };
            return (Products.Contains(plCode));
        }

        public static bool IsCommercialPC(string plCode)
        {
            List<string> Products;
            Products = new List<string>() { "AN", "7F", "6U", "5U", "TA", "8J" };
            return (Products.Contains(plCode));
        }

        /// <summary>
        /// True when the product line passes any of the country-specific printer or PC tests for
        /// the current SystemInfo.CountryCode. Consumer PC lines pass anywhere except "IN".
        /// Commercial PC lines pass in JP, AU and MY, or through the US and EMEA lists.
        /// HardwareFamilyCode only reaches the APJ printer test.
        /// </summary>
        public static bool IsProductLineEligible(string plCode, int HardwareFamilyCode = 0)
        {
            string m_Region = JalleTro.Utils.LangCountry.GetRegion(SystemInfo.CountryCode);

            // Consumer and Commercial Printer

            if ((IsCommercialPrinter(plCode) && SystemInfo.CountryCode == "US") || (IsConsumerPrinter(plCode) && (SystemInfo.CountryCode == "US" || SystemInfo.CountryCode == "CA" || m_Region == "EMEA")) || (IsAPJPrinter(plCode, HardwareFamilyCode) || IsLAPrinter(plCode)))
                return true;

            // Consumer PC and Commercial PC
            if (IsConsumerPC(plCode) && SystemInfo.CountryCode != "IN")
                return true;

            else if (IsCommercialPC(plCode) && (SystemInfo.CountryCode == "JP" || SystemInfo.CountryCode == "AU" || SystemInfo.CountryCode == "MY"))
            {
                return true;
            }
            else if (IsUSCommercialPC(plCode) || IsEMEACommercialPC(plCode) || IsLAPC(plCode))
                return true;

            return false;
        }

        /// <summary>
        /// Applies only in MX, CO and PE. The "2B" line counts only while R6OptedIn is set.
        /// </summary>
        public static bool IsLAPrinter(string plCode)
        {
            if (SystemInfo.CountryCode == "MX" || SystemInfo.CountryCode == "CO" || SystemInfo.CountryCode == "PE")
            {
                List<string> Products;
                Products = new List<string>() { "2N", "2Q", "4H", "5M", "7T", "DU", "GC" };
                return (Products.Contains(plCode) || (plCode == "2B" && SydaRo.Utils.Common.R6OptedIn));
            }
            else
                return false;
        }
        public static bool IsLAPC(string plCode)
        {
            return ((SystemInfo.CountryCode == "MX" || SystemInfo.CountryCode == "CO") && (plCode == "KV" || plCode == "1M" || plCode == "6J"));
        }


        /// <summary>
        /// The two lines also accepted by IsConsumerPrinterNoYMD count as consumer printers only
        /// while R6OptedIn is set. Everything else comes from the fixed list.
        /// </summary>
        public static bool IsConsumerPrinter(string plCode)
        {
            List<string> Products;
            Products = new List<string>() { "T4", "2N", "5M", "7T", "DU", "83", "K5", "4H", "2Q" };
            return (Products.Contains(plCode) || (IsConsumerPrinterNoYMD(plCode) && SydaRo.Utils.Common.R6OptedIn));
        }

        public static bool IsConsumerPrinterNoYMD(string plCode)
        {
            return (plCode == "2B" || plCode == "SB");
        }


        public static bool IsCommercialPrinter(string plCode)
        {
            return (plCode == "30");
        }
        public static bool IsCommercialPrinterNoYMD(string plCode)
        {
            return (plCode == "C5" || plCode == "ST" || plCode == "4M" || plCode == "MA");
        }

        /// <summary>
        /// True for consumer printers in CN or HK, except the two excluded codes, or for the KR
        /// list in IsAPJPrinterForIwPw.
        /// </summary>
        public static bool IsAPJPrinter(string plCode, int HardwareFamilyCode)
        {
            return ((SystemInfo.CountryCode == "CN" || SystemInfo.CountryCode == "HK") && IsConsumerPrinter(plCode) && plCode != "4T" && plCode != "83") || IsAPJPrinterForIwPw(plCode, HardwareFamilyCode);
        }
        public static bool IsAPJPrinterForIwPw(string plCode, int HardwareFamilyCode)
        {
            return SystemInfo.CountryCode == "KR" && (plCode == "4H" || plCode == "5M" || plCode == "7T" || plCode == "PQ" || plCode == "2Q" || plCode == "8A" || plCode == "DU");
        }
        /// <summary>
        /// An empty argument means the current system country. The country passes when its region
        /// from LangCountry.GetRegion is NA, EMEA or LA, or when IsAPJCountry accepts it.
        /// </summary>
        public static bool IsValidCountryForOffers(string countryCode = "")
        {
            if (countryCode == string.Empty)
                countryCode = SystemInfo.CountryCode;
            string m_Region = JalleTro.Utils.LangCountry.GetRegion(countryCode);
            if (m_Region == "NA" || m_Region == "EMEA" || IsAPJCountry(m_Region, countryCode) || m_Region == "LA")
                return true;
            else
                return false;
        }
        public bool IsJapanCommercialPC()
        {
            return IsCommercialPC(AssociatedProduct.ProductLineCode) && SystemInfo.CountryCode == "JP";

        }

        public static bool IsUSCommercialPC(string plCode)
        {
            if (SystemInfo.CountryCode == "US")
            {
                List<string> Products;
                Products = new List<string>() { "AN", "7F", "6U", "5U", "TA", "8J", "5X", "DG", "EZ" };
                return (Products.Contains(plCode));
            }
            else
                return false;
        }
        public static bool IsEMEACommercialPC(string plCode)
        {
            if (SystemInfo.CountryCode == "GB" || SystemInfo.CountryCode == "DE" || SystemInfo.CountryCode == "NL" || SystemInfo.CountryCode == "SE" || SystemInfo.CountryCode == "FR" || SystemInfo.CountryCode == "ES" || SystemInfo.CountryCode == "IT" || SystemInfo.CountryCode == "CH")
            {
                List<string> Products;
                Products = new List<string>() { "AN", "7F" };
                return (Products.Contains(plCode));
            }
            else
                return false;
        }


        /// <summary>
        /// Matches a printer in the US whose product line code is null or empty and whose hardware
        /// family code is 0.
        /// </summary>
        public bool IsPrinterForPhoneInwarranty()
        {
            if (AssociatedProduct.IsPrinter && SystemInfo.CountryCode == "US" && string.IsNullOrEmpty(AssociatedProduct.ProductLineCode) && AssociatedProduct.HardwareFamilyCode == 0)
                return true;
            else
                return false;
        }
        /// <summary>
        /// Returns false for every product. As a result, SetReminderLimitsForCurrentCountry skips
        /// the second-CP limits and IsPastEligibilityPeriod does not take its second-CP branch.
        /// </summary>
        public bool IsPrinterFor2ndCP()
        {
            return false; // no current applicable product line
        }

        /// <summary>
        /// In US or CA, a printer with no line code and family 0 qualifies outright, and any other
        /// printer goes through IsProductLineEligible. Non-printers, and printers in other
        /// countries, fall through to the KR check.
        /// </summary>
        public bool IsPrinterForPostWarranty()
        {
            if (AssociatedProduct.IsPrinter)
            {
                if (SystemInfo.CountryCode == "US" || SystemInfo.CountryCode == "CA")
                {
                    if (string.IsNullOrEmpty(AssociatedProduct.ProductLineCode) && AssociatedProduct.HardwareFamilyCode == 0)
                        return true;
                    else
                        return IsProductLineEligible(AssociatedProduct.ProductLineCode, AssociatedProduct.HardwareFamilyCode);

                }
            }
            return IsAPJPrinterForIwPw(AssociatedProduct.ProductLineCode, AssociatedProduct.HardwareFamilyCode);
        }

        public bool IsProductInIwPw()
        {
            return CurrentUIType == HPWC.Resources.Controls.WarrantyWindow.StatusType.InWarranty || CurrentUIType == HPWC.Resources.Controls.WarrantyWindow.StatusType.PostWarranty || CurrentUIType == HPWC.Resources.Controls.WarrantyWindow.StatusType.SecondCP;
        }
        public bool IsPrinterInPw2ndCPOrOOW()
        {
            return IsPrinterForPostWarranty() && (CurrentUIType == HPWC.Resources.Controls.WarrantyWindow.StatusType.PostWarranty || CurrentUIType == HPWC.Resources.Controls.WarrantyWindow.StatusType.SecondCP || CurrentUIType == HPWC.Resources.Controls.WarrantyWindow.StatusType.OutOfWarranty);
        }
        /// <summary>
        /// Only product line groups "CPC" and "NPC" can qualify, and then only in US, CA or the
        /// EMEA and APJ upgrade lists. "PRN", "BPC", "BNB" and unknown groups return false, so
        /// printer upgrade checks that call this also need one of those two groups.
        /// </summary>
        public bool IsCountryGBUForHwUpgrade()
        {
            switch (AssociatedProduct.ProductLineGroup)
            {
                case "PRN":
                    return (false);
                case "BPC":
                case "BNB":
                    return (false);
                case "CPC":
                case "NPC":
                    {
                        return (SystemInfo.CountryCode == "US" || SystemInfo.CountryCode == "CA" || IsEMEAForPCHwUpgrade() || IsAPJForPCHwUpgrade());
                    }
                default:
                    return (false);
            }
        }

        public bool IsAPJForPCHwUpgrade()
        {
            return (SystemInfo.CountryCode == "JP" || SystemInfo.CountryCode == "CN" || SystemInfo.CountryCode == "KR" || SystemInfo.CountryCode == "MY" || SystemInfo.CountryCode == "HK" || SystemInfo.CountryCode == "SG" || SystemInfo.CountryCode == "TH" || SystemInfo.CountryCode == "AU");
        }
        /// <summary>
        /// CH qualifies only after a valid entitlement has been parsed and the user has opted in,
        /// so the answer can change after parseEntitlement runs.
        /// </summary>
        public bool IsEMEAForPCHwUpgrade()
        {
            return (SystemInfo.CountryCode == "GB" || SystemInfo.CountryCode == "DE" || SystemInfo.CountryCode == "NL" || SystemInfo.CountryCode == "SE" || SystemInfo.CountryCode == "FR" || SystemInfo.CountryCode == "ES" || (SystemInfo.CountryCode == "CH" && IsValidEntitlement && SydaRo.Utils.Common.OptedIn));
        }

        public bool IsProductForHwUpgrade()
        {
            return ((AssociatedProduct.IsPCProduct && IsPCForUpgradeOffers()) || IsPrinterForHwUpgrade());
        }

        /// <summary>
        /// SimulatePCUpgrade makes any PC product qualify, whatever its country.
        /// </summary>
        public bool IsPCForUpgradeOffers()
        {
            return (AssociatedProduct.IsPCProduct && IsCountryGBUForHwUpgrade()) || (AssociatedProduct.IsPCProduct && SydaRo.Utils.Common.SimulatePCUpgrade);
        }

        /// <summary>
        /// Also requires IsCountryGBUForHwUpgrade, a consumer printer line, and neither of the two
        /// excluded line codes.
        /// </summary>
        public bool IsConsumerPrinterForHwUpgrade()
        {
            return IsCountryGBUForHwUpgrade() && IsConsumerPrinter(AssociatedProduct.ProductLineCode) && AssociatedProduct.ProductLineCode != "83" && AssociatedProduct.ProductLineCode != "5M";
        }
        public bool IsCommercialPrinterForHwUpgrade()
        {
            return false;
        }
        public bool IsPrinterForHwUpgrade()
        {
            return IsCommercialPrinterForHwUpgrade() || IsConsumerPrinterForHwUpgrade();
        }

        /// <summary>
        /// True only in the OutOfWarranty type, and only for products eligible for PC or printer
        /// upgrade offers.
        /// </summary>
        public bool IsProductInOOW()
        {
            return (CurrentUIType == HPWC.Resources.Controls.WarrantyWindow.StatusType.OutOfWarranty && (IsPCForUpgradeOffers() || IsPrinterForHwUpgrade()));
        }

        /// <summary>
        /// Three cases. In US or CA, consumer and commercial printer lines match while the type is
        /// numerically below PostWarranty, which relies on the declaration order of StatusType. APJ
        /// printers match in InWarranty or PostWarranty. LA printers match only in InWarranty.
        /// </summary>
        public bool IsOnlineHPLinkForPrinter()
        {
            if ((SystemInfo.CountryCode == "US" || SystemInfo.CountryCode == "CA") && CurrentUIType < HPWC.Resources.Controls.WarrantyWindow.StatusType.PostWarranty && (IsConsumerPrinter(AssociatedProduct.ProductLineCode) || IsCommercialPrinter(AssociatedProduct.ProductLineCode)))
            {
                return true;
            }
            // else condition of IsAPJPrinter datasheet covers for commercial printers
            else if (IsAPJPrinter(AssociatedProduct.ProductLineCode, AssociatedProduct.HardwareFamilyCode) && (CurrentUIType == HPWC.Resources.Controls.WarrantyWindow.StatusType.InWarranty || CurrentUIType == HPWC.Resources.Controls.WarrantyWindow.StatusType.PostWarranty))
                return true;

            else return IsLAPrinter(AssociatedProduct.ProductLineCode) && CurrentUIType == HPWC.Resources.Controls.WarrantyWindow.StatusType.InWarranty;
        }

        public bool OnlineLinkForOOW()
        {
            return ((CurrentUIType == HPWC.Resources.Controls.WarrantyWindow.StatusType.OutOfWarranty) && (IsEMEAForPCHwUpgrade() || IsAPJForPCHwUpgrade() || SystemInfo.CountryCode == "CA" || SystemInfo.CountryCode == "US"));
        }

        public bool EOSHeaderForOOW()
        {
            return ((CurrentUIType == HPWC.Resources.Controls.WarrantyWindow.StatusType.OutOfWarranty) && IsProductForHwUpgrade());
        }

        /// <summary>
        /// The region must be NA, or the country must be in the post-warranty subsets of APJ or
        /// EMEA. Within those, PCs always pass and other products need IsPrinterForPostWarranty.
        /// </summary>
        public bool IsCountryForPostWarranty()
        {
            if (SystemInfo.Region == "NA" || IsAPJCountryForPostWarranty() || IsEMEACountryForPostWarranty())
            {
                if (AssociatedProduct.IsPCProduct)
                    return true;
                else
                    return IsPrinterForPostWarranty();
            }
            else
                return false;
        }

        /// <summary>
        /// Always true, so the conditions that use it depend only on the stage checks beside it.
        /// </summary>
        public static bool IsCountryForEarlyPostWarranty()
        {
            return true;
        }

        /// <summary>
        /// The EMEA region minus FI, CH and TR.
        /// </summary>
        public static bool IsEMEACountryForPostWarranty()
        {
            return (SystemInfo.Region == "EMEA" && SystemInfo.CountryCode != "FI" && SystemInfo.CountryCode != "CH" && SystemInfo.CountryCode != "TR");
        }

        /// <summary>
        /// Empty arguments are filled from SystemInfo. The result is GetRegion of the country code
        /// compared with "APJ".
        /// </summary>
        public static bool IsAPJCountry(string region = "", string countryCode = "")
        {
            if (string.IsNullOrEmpty(region))
                region = SystemInfo.Region;
            if (countryCode == "")
                countryCode = SystemInfo.CountryCode;
            return (JalleTro.Utils.LangCountry.GetRegion(countryCode) == "APJ");
        }

        public bool IsAPJCountryForPostWarranty()
        {
            return IsAPJCountry() && !IsInwarrantyOnlyAPJCountry();
        }

        /// <summary>
        /// MY counts only when this machine's own PC product line, from
        /// SystemInfo.GetPCProductLine, is a commercial PC, whatever AssociatedProduct is.
        /// </summary>
        public bool IsInwarrantyOnlyAPJCountry()
        {
            return (SystemInfo.CountryCode == "HK" || SystemInfo.CountryCode == "CN" || SystemInfo.CountryCode == "JP" || SystemInfo.CountryCode == "TH" || SystemInfo.CountryCode == "AU" || (SystemInfo.CountryCode == "MY" && IsCommercialPC(SystemInfo.GetPCProductLine())));
        }

        public bool IsInwarrantyOnlyLACountry()
        {
            return (SystemInfo.CountryCode == "MX" || SystemInfo.CountryCode == "CO" || SystemInfo.CountryCode == "PE");
        }

        public bool IsInwarrantyExcludedCountry()
        {
            // offers cover in lib
            return (SystemInfo.CountryCode == "CH" || SystemInfo.CountryCode == "TR" || SystemInfo.CountryCode == "IN");
        }

        public bool IsPostwarrantyExcludedCountry()
        {
            // short entitlement, no offers
            return (SystemInfo.CountryCode == "CH" || SystemInfo.CountryCode == "TR" || SystemInfo.CountryCode == "IN" || IsInwarrantyOnlyCountry());
        }

        /// <summary>
        /// The country and machine-line checks run first and win. After that, PCs and post-warranty
        /// printers return false, and any other product returns true.
        /// </summary>
        public bool IsInwarrantyOnlyCountry()
        {
            if (IsInwarrantyOnlyAPJCountry() || IsUSCommercialPC(SystemInfo.GetPCProductLine()) || IsEMEACommercialPC(SystemInfo.GetPCProductLine()) || IsInwarrantyOnlyLACountry() || SystemInfo.CountryCode == "FI")
                return true;

            else if (AssociatedProduct.IsPCProduct || IsPrinterForPostWarranty())
                return false;

            else // all printers except excluded/enabled printers are eligible for inwarranty only 
                return true;
        }

        public bool IsPostWarrantyOnlyCountry()
        {
            return (SystemInfo.CountryCode == "BR");
        }

        /// <summary>
        /// True for US, CA, EMEA except CH and TR, CN, HK, KR, MX, CO and PE, or for any country
        /// while SimulateR6 is set. The code writes this as a negated chain that returns false.
        /// </summary>
        public static bool IsCountryForR6()
        {
            if (SystemInfo.CountryCode != "US" && SystemInfo.CountryCode != "CA" && !(SystemInfo.Region == "EMEA" && SystemInfo.CountryCode != "CH" && SystemInfo.CountryCode != "TR")
                && SystemInfo.CountryCode != "CN" && SystemInfo.CountryCode != "HK" && SystemInfo.CountryCode != "KR" && SystemInfo.CountryCode != "MX" && SystemInfo.CountryCode != "CO" && SystemInfo.CountryCode != "PE" && !SydaRo.Utils.Common.SimulateR6)
                return false;
            else
                return true;
        }

        public bool IsPhoneOfferOnly()
        {
            // if printer eligible for online offers, make it non-phone only to show Replace Printer button
            return (IsPrinterInPw2ndCPOrOOW() && !(IsAPJPrinter(AssociatedProduct.ProductLineCode, AssociatedProduct.HardwareFamilyCode))) || IsProductInOOW();
        }

        public bool IsForDynamicDiscount()
        {
            return true;
        }

        /// <summary>
        /// Expects exactly eight characters in yyyyMMdd form. Each part must pass the Visual Basic
        /// IsNumeric test, and the year must lie within 2000 to 2059, so a year of 2060 fails.
        /// Month and day are checked only for being numeric, not for range. A null string throws
        /// inside the try and yields false.
        /// </summary>
        public static bool IsValidWSDStr(string dateStr)
        {
            try
            {
                if (dateStr.Length != 8)
                    return false;
                string year = dateStr.Substring(0, 4);
                string month = dateStr.Substring(4, 2);
                string day = dateStr.Substring(6);
                if (!Information.IsNumeric(year) || !Information.IsNumeric(month) || !Information.IsNumeric(day))
                    return false;
                int iyear = Convert.ToInt32(year);
                if (iyear < 2000 || iyear > 2059)
                    return false;
                return true;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Does no validation of its own. Callers run IsValidWSDStr first, and an out-of-range
        /// month or day still makes the DateTime constructor throw.
        /// </summary>
        public static DateTime ConvertWSDStrToDate(string dateStr)
        {
            return new DateTime(Convert.ToInt32(dateStr.Substring(0, 4)), Convert.ToInt32(dateStr.Substring(4, 2)), Convert.ToInt32(dateStr.Substring(6)));
        }

        /// <summary>
        /// Registry key paths are set up lazily on first use. When not parsing, the order is
        /// required: the states need the dates, and the campaign snapshot needs the final
        /// CurrentUIType.
        /// </summary>
        void Initialize(bool isForParsing)
        {
            if (SydaRo.Utils.Common.WarrantyCheckerRegKeyPath == null)
                SydaRo.Utils.Common.SetRegKeyPaths(false, "");
            if (IXVEVO.SSF.Common.DebugLog.IsDebug)
                IXVEVO.SSF.Common.DebugLog.LogDebugMessage("Entered warrantyInfo.Initialize", IXVEVO.SSF.Common.DebugLog.IndentType.Indent);

            if (!isForParsing)
            {
                SetWarrantyDates();
                SetWarrantyPeriodStates();
                InitialCampaignCode = CampaignCode;
            }

            if (IXVEVO.SSF.Common.DebugLog.IsDebug)
                IXVEVO.SSF.Common.DebugLog.LogDebugMessage("Exiting warrantyInfo.Initialize", IXVEVO.SSF.Common.DebugLog.IndentType.Outdent);
        }
        /// <summary>
        /// A non-empty pLine sets ProductLineGroup and also puts Initialize in parsing mode, so
        /// dates and states are left at their defaults. An empty pLine computes them.
        /// </summary>
        public warrantyInfo(string DORDALIOWarrantyRegKeyPath, ref RegistryKey wcKeyPassed, string pLine = "", bool isSimulated = false)
        // parsing registry mode
        {
            AssociatedProduct = new ComputerProduct(this);
            if (pLine != string.Empty)
                AssociatedProduct.ProductLineGroup = pLine;

            Initialize(pLine != string.Empty);
        }

        /// <summary>
        /// With isForParsing true, only the product link is set and no dates or states are
        /// computed. parseEntitlement creates its full-serial lookup object this way.
        /// </summary>
        public warrantyInfo(GenericProductBase attachedProductRef, bool isForParsing = false)
        {
            AssociatedProduct = attachedProductRef;
            Initialize(isForParsing);
        }
        /// <summary>
        /// Emits key=value lines separated by CRLF. The entitlement file is left out when UseOSWSD
        /// is set. Dates use DateTime.ToString with the current culture, and unknown dates print as
        /// year 1.
        /// </summary>
        public override string ToString()
        {
            string output = string.Empty;

            output += "carePackFound=" + carePackFound.ToString() + "\r\n";
            output += "contractEndDate=" + ContractEndDate.ToString() + "\r\n";
            if (!SydaRo.Utils.Common.UseOSWSD)
                output += "entitlementXmlFile=" + EntitlementXmlFile.ToString() + "\r\n";
            output += "errorIds=" + ErrorIds.ToString() + "\r\n";
            output += "optedIn=" + SydaRo.Utils.Common.OptedIn.ToString() + "\r\n";

            output += "overallWarrantyEndDate=" + overallWarrantyEndDate.ToString() + "\r\n";
            output += "productDesc=" + ProductDescFromEntitlement.ToString() + "\r\n";
            output += "productNumber=" + AssociatedProduct.ProductNumber.ToString() + "\r\n";
            output += "serialNumber=" + AssociatedProduct.SerialNumber.ToString() + "\r\n";
            output += "warrantyEndDate=" + WarrantyEndDate.ToString() + "\r\n";
            output += "warrantyStartDate=" + WarrantyStartDate.ToString() + "\r\n";
            return output;
        }

        /// <summary>
        /// Tries three sources in order: the entitlement, then the SimulatedBOD string, then the
        /// product's BornOnDate. In the two fallbacks the end date is the start plus
        /// BaseWarrantyPeriod years; for example, with a period of 1, the end is exactly one year
        /// after the start.
        /// </summary>
        public void SetWarrantyDates()
        {
            if (IXVEVO.SSF.Common.DebugLog.IsDebug)
                IXVEVO.SSF.Common.DebugLog.LogDebugMessage("SetWarrantyDates, parsing entitlement if available", IXVEVO.SSF.Common.DebugLog.IndentType.None);
            if (parseEntitlement())
            {
                if (IXVEVO.SSF.Common.DebugLog.IsDebug)
                    IXVEVO.SSF.Common.DebugLog.LogDebugMessage("ES xml was parsed in warrantyInfo new object", IXVEVO.SSF.Common.DebugLog.IndentType.None);
            }
            else
            {
                if (IXVEVO.SSF.Common.DebugLog.IsDebug)
                    IXVEVO.SSF.Common.DebugLog.LogDebugMessage("Entitlement is not available, looking for SimulatedBOD" + "=" + AssociatedProduct.SimulatedBOD, IXVEVO.SSF.Common.DebugLog.IndentType.None);
                if (AssociatedProduct.SimulatedBOD != string.Empty)
                {
                    if (IXVEVO.SSF.Common.DebugLog.IsDebug)
                        IXVEVO.SSF.Common.DebugLog.LogDebugMessage("Using SimulatedBOD of " + AssociatedProduct.SimulatedBOD + " as WSD", IXVEVO.SSF.Common.DebugLog.IndentType.None);

                    // DateTime.Parse uses the current culture and throws on a malformed value.
                    // Nothing here catches it, so the exception escapes through Initialize to the
                    // constructor's caller.
                    WarrantyStartDate = DateTime.Parse(AssociatedProduct.SimulatedBOD);
                    WarrantyEndDate = WarrantyStartDate.AddYears(AssociatedProduct.BaseWarrantyPeriod);
                    overallWarrantyEndDate = WarrantyEndDate;
                }
                else
                {
                    WarrantyStartDate = AssociatedProduct.BornOnDate;
                    if (IXVEVO.SSF.Common.DebugLog.IsDebug)
                        IXVEVO.SSF.Common.DebugLog.LogDebugMessage("Using BOD of the product: " + WarrantyStartDate + " as WSD", IXVEVO.SSF.Common.DebugLog.IndentType.None);
                    // An unknown born-on date keeps the end date unknown too, so later checks that
                    // test Year == 1 see no expiry.
                    if (WarrantyStartDate.Year == 1)
                        WarrantyEndDate = DateTime.MinValue;
                    else
                        WarrantyEndDate = WarrantyStartDate.AddYears(AssociatedProduct.BaseWarrantyPeriod);
                    overallWarrantyEndDate = WarrantyEndDate;
                }
            }

        }

        /// <summary>
        /// Returns true once the tool has started and exited without an exception, and false on any
        /// exception. The process exit code is not examined.
        /// </summary>
        public bool RunESQuery(string otherProductsSKUList = "")
        {
            ESRunning = true;
            if (IXVEVO.SSF.Common.DebugLog.IsDebug)
                IXVEVO.SSF.Common.DebugLog.LogDebugMessage("About to run BRIVAZA", IXVEVO.SSF.Common.DebugLog.IndentType.None);
            try
            {
                System.Diagnostics.ProcessStartInfo si = new System.Diagnostics.ProcessStartInfo(SydaRo.Utils.Common.BRIVAZAPath);
                si.Arguments = string.Empty;
                // Simulated PC SKUs and attached products get a temporary list file, passed with
                // /f, so the tool queries exactly these serial and product numbers.
                if ((AssociatedProduct.IsPCProduct && ((ComputerProduct)AssociatedProduct).IsSimulatedSKU) || AssociatedProduct.IsAttachedProduct)
                {
                    string tmpPnSnFile = Path.GetTempPath() + @"\wcSimPnSn.txt";
                    si.Arguments = "/f \"" + tmpPnSnFile + "\"";
                    StreamWriter tfStream = new StreamWriter(tmpPnSnFile);
                    if (AssociatedProduct.ProductNumber != string.Empty)
                    {
                        // Each line holds the serial, then a space (or "_root " for a simulated PC
                        // under UseOSWSD), then the product number. For example, serial S and
                        // product P give "S P".
                        tfStream.WriteLine(AssociatedProduct.SerialNumberForWarranty + ((AssociatedProduct.IsPCProduct && SydaRo.Utils.Common.UseOSWSD && ((ComputerProduct)AssociatedProduct).IsSimulatedSKU) ? "_root " : " ") + AssociatedProduct.ProductNumber);
                        // The full serial is written as a second query when it is longer than 10
                        // characters and differs from the warranty serial. This gives
                        // parseEntitlement both files to compare.
                        if ((!SydaRo.Utils.Common.UseOSWSDFullSN) && AssociatedProduct.FullSerialNumber.Length > 10 && !AssociatedProduct.SerialNumberForWarranty.Equals(AssociatedProduct.FullSerialNumber))
                            tfStream.WriteLine(AssociatedProduct.FullSerialNumber + " " + AssociatedProduct.ProductNumber);
                    }
                    // Written as given, so the caller supplies its own line breaks between
                    // entries.
                    if (otherProductsSKUList != string.Empty)
                        tfStream.Write(otherProductsSKUList);
                    tfStream.Flush();
                    tfStream.Close();
                }
                // Only the first character of the version string is read, so a version of "10"
                // reads as 1. A non-digit first character throws, and the catch returns false. Old
                // versions get /u only when no file argument is present, while newer ones always
                // get the /u switch with its tag.
                if (Convert.ToInt32(SydaRo.Utils.Common.BRIVAZAVersion.Substring(0, 1)) <= 4)
                {
                    if (si.Arguments == string.Empty)
                        si.Arguments += @"/u";
                }
                else
                    si.Arguments += @" /u HPWC";
                // An empty saved time means the clock is left alone and the stopwatch is never
                // started.
                string elapsedTime = SydaRo.Utils.Common.SavedTimeForSimulation;
                DateTime currentTime = DateTime.Now;
                Stopwatch watch = new Stopwatch();
                // With a saved simulation time, the system clock is set to that time while the
                // tool runs. TimeLockForBRIVAZA is raised for the duration.
                if (elapsedTime != string.Empty)
                {
                    // The stopwatch runs on a counter that does not depend on the system clock, so
                    // watch.Elapsed measures real run time even while the clock is set to the
                    // saved time.
                    watch.Start();
                    SydaRo.Utils.Common.TimeLockForBRIVAZA = true;
                    SydaRo.Utils.SetDateTime.UpdateSystemTime(DateTime.Parse(elapsedTime));
                    SydaRo.Utils.SetDateTime.UpdateSystemTime(DateTime.Parse(elapsedTime));
                }
                
                //temporarily ignore recheck entitlemnt -- it's safer to skip recheck entitlement yet optin=true, it's safe to skip storing cached query and ignore machine/isSP = false status, and
                bool savedOptinSetting = SydaRo.Utils.Common.OptedIn;
                // OptedIn is forced to true only for the duration of the tool run, and the saved
                // value is written back after a normal exit.
                if (!savedOptinSetting)
                {
                    if (IXVEVO.SSF.Common.DebugLog.IsDebug)
                        IXVEVO.SSF.Common.DebugLog.LogDebugMessage("temporarily setting Optin before running BRIVAZA", IXVEVO.SSF.Common.DebugLog.IndentType.None);
                    SydaRo.Utils.Common.OptedIn = true;
                }
                if (IXVEVO.SSF.Common.DebugLog.IsDebug)
                    IXVEVO.SSF.Common.DebugLog.LogDebugMessage("Running " + si.FileName + " " + si.Arguments + " ...", IXVEVO.SSF.Common.DebugLog.IndentType.None);

                // The loop polls every 100 ms and calls DoEvents, so the Windows Forms message
                // queue keeps being pumped while this method blocks until the tool exits.
                System.Diagnostics.Process procBRIVAZA = System.Diagnostics.Process.Start(si);
                while (!procBRIVAZA.HasExited)
                {
                    System.Threading.Thread.Sleep(100);
                    System.Windows.Forms.Application.DoEvents();
                }
                if (!savedOptinSetting)
                {
                    if (IXVEVO.SSF.Common.DebugLog.IsDebug)
                        IXVEVO.SSF.Common.DebugLog.LogDebugMessage("Resetting Optin after running BRIVAZA to " + savedOptinSetting.ToString(), IXVEVO.SSF.Common.DebugLog.IndentType.None);
                    SydaRo.Utils.Common.OptedIn = savedOptinSetting;
                }
                if (elapsedTime != string.Empty)
                {
                    // Restores the clock to the real current time, which is the start time plus
                    // the measured run time. It then waits 3000 ms before clearing
                    // TimeLockForBRIVAZA.
                    SydaRo.Utils.SetDateTime.UpdateSystemTime(currentTime.Add(watch.Elapsed));
                    SydaRo.Utils.SetDateTime.UpdateSystemTime(currentTime.Add(watch.Elapsed));
                    SydaRo.Utils.Common.yieldedDelay(3000);
                    SydaRo.Utils.Common.TimeLockForBRIVAZA = false;
                }
            }
            catch (Exception ex)
            {
                if (IXVEVO.SSF.Common.DebugLog.IsDebug)
                    IXVEVO.SSF.Common.DebugLog.LogDebugMessage("Error running BRIVAZA: " + ex.Message, IXVEVO.SSF.Common.DebugLog.IndentType.None);

                ESRunning = false;
                return false;
            }
            ESRunning = false;
            return true;
        }

        /// <summary>
        /// Holds the raw InnerText of the ErrorID, ErrorLevel and ErrorText children of one warning
        /// element.
        /// </summary>
        public class warning
        {
            public string errorLevel;
            public string errorID;
            public string errorText;

            public warning()
            {
            }
        }

        /// <summary>
        /// If any of the three child elements is missing, SelectSingleNode returns null and reading
        /// InnerText throws. The catch logs it, and because Add comes later, nothing is recorded
        /// for that node. Ids accumulate with commas; for example, warnings 416 then 8000 give
        /// "416,8000".
        /// </summary>
        void ParseWarningNode(XmlNode warningNode)
        {
            try
            {
                warning warn = new warning();
                warn.errorID = warningNode.SelectSingleNode("ErrorID").InnerText;
                warn.errorLevel = warningNode.SelectSingleNode("ErrorLevel").InnerText;
                warn.errorText = warningNode.SelectSingleNode("ErrorText").InnerText;
                Warnings.Add(warn);
                if (ErrorIds != string.Empty)
                    ErrorIds += ",";
                ErrorIds += warn.errorID;
            }
            catch (Exception ex)
            {
                if (IXVEVO.SSF.Common.DebugLog.IsDebug)
                    IXVEVO.SSF.Common.DebugLog.LogDebugMessage("Error in ParseWarningNode: " + ex.Message, IXVEVO.SSF.Common.DebugLog.IndentType.None);
            }
        }

        // parseentilment doesn't have new element like buildnumber. currently only get output from parsing, later it would support updating db permanently
        public bool parseEntitlement(string xmlFile = "")
        {
            // Resets validity and ErrorIds, then collects start, end and contract-end dates into
            // locals, where year 1 means not found. The entitlement is valid only when both start
            // and end were found. Before the dates are copied into the properties, a full-serial
            // alternative may replace them. The method returns IsValidEntitlement.
            if (IXVEVO.SSF.Common.DebugLog.IsDebug)
                IXVEVO.SSF.Common.DebugLog.LogDebugMessage("Entered parseEntitlement for " + AssociatedProduct.ToString() + " xmlFile=" + xmlFile, IXVEVO.SSF.Common.DebugLog.IndentType.Indent);

            IsValidEntitlement = false;
            ErrorIds = string.Empty;
            DateTime warrantyStartDateFromXml = new DateTime();
            DateTime warrantyEndDateFromXml = new DateTime();
            DateTime contractEndDateFromXml = new DateTime();
            // An empty argument selects the default path from EntitlementXmlFileName.
            if (xmlFile == string.Empty)
                EntitlementXmlFile = EntitlementXmlFileName;
            else
                EntitlementXmlFile = xmlFile;
            if (SydaRo.Utils.Common.UseOSWSD)
            {
                try
                {
                    // PCs read values straight from the shared warranty key, and other products
                    // read the subkey named after their warranty serial. A missing subkey skips
                    // the whole block, including the XML fallback, so the dates stay unset.
                    RegistryKey wcKey = AssociatedProduct.IsPCProduct ? SydaRo.Utils.Common.HPSFWarrantyRegKey : SydaRo.Utils.Common.HPSFWarrantyRegKey.OpenSubKey(AssociatedProduct.SerialNumberForWarranty);
                    if (wcKey != null)
                    {
                        // SimulateMsgCodes, when present, replaces MsgCodes as the source of
                        // ErrorIds. A MsgCodes value stored as a non-string type makes the cast
                        // throw, and the outer catch handles it.
                        object simulateErrId = wcKey.GetValue("SimulateMsgCodes");
                        if (simulateErrId != null)
                            ErrorIds = simulateErrId.ToString();
                        else
                            ErrorIds = ((string)wcKey.GetValue("MsgCodes", string.Empty)).Trim();

                        if (IXVEVO.SSF.Common.DebugLog.IsDebug)
                            IXVEVO.SSF.Common.DebugLog.LogDebugMessage("Getting wsd from registry", IXVEVO.SSF.Common.DebugLog.IndentType.None);
                        // WSD, WED and CED are each read as yyyyMMdd strings. A missing or invalid
                        // value leaves its local date at year 1.
                        string wsdFromReg = (string)(wcKey.GetValue("WSD", string.Empty));
                        if (IsValidWSDStr(wsdFromReg))
                        {
                            if (IXVEVO.SSF.Common.DebugLog.IsDebug)
                                IXVEVO.SSF.Common.DebugLog.LogDebugMessage("wsd date is valid", IXVEVO.SSF.Common.DebugLog.IndentType.None);

                            warrantyStartDateFromXml = ConvertWSDStrToDate(wsdFromReg);

                        }
                        if (IXVEVO.SSF.Common.DebugLog.IsDebug)
                            IXVEVO.SSF.Common.DebugLog.LogDebugMessage("Getting wed from registry", IXVEVO.SSF.Common.DebugLog.IndentType.None);
                        string wedFromReg = (string)(wcKey.GetValue("WED", string.Empty));
                        if (IsValidWSDStr(wedFromReg))
                        {
                            if (IXVEVO.SSF.Common.DebugLog.IsDebug)
                                IXVEVO.SSF.Common.DebugLog.LogDebugMessage("wed date is valid", IXVEVO.SSF.Common.DebugLog.IndentType.None);

                            warrantyEndDateFromXml = ConvertWSDStrToDate(wedFromReg);
                        }
                        if (IXVEVO.SSF.Common.DebugLog.IsDebug)
                            IXVEVO.SSF.Common.DebugLog.LogDebugMessage("Getting ced from registry", IXVEVO.SSF.Common.DebugLog.IndentType.None);
                        string cedFromReg = (string)(wcKey.GetValue("CED", string.Empty));
                        if (IsValidWSDStr(cedFromReg))
                        {
                            if (IXVEVO.SSF.Common.DebugLog.IsDebug)
                                IXVEVO.SSF.Common.DebugLog.LogDebugMessage("wed date is valid", IXVEVO.SSF.Common.DebugLog.IndentType.None);

                            contractEndDateFromXml = ConvertWSDStrToDate(cedFromReg);
                        }
                        // On this path any valid contract end date counts as a care pack. The flag
                        // is only ever set to true here, never cleared.
                        if (contractEndDateFromXml.Year > 1)
                            carePackFound = true;
                        ShipToCountryCode = (string)wcKey.GetValue("Countries", string.Empty);
                        if (ShipToCountryCode.Length > 2)
                            ShipToCountryCode = ShipToCountryCode.Substring(0, 2);
                        // The XML is consulted only when the registry lacks the start date or the
                        // end date. Values the registry did provide can then be overwritten by the
                        // XML nodes that exist.
                        if (warrantyStartDateFromXml.Year == 1 || warrantyEndDateFromXml.Year == 1)
                            parseESXml(xmlFile, ref warrantyStartDateFromXml, ref warrantyEndDateFromXml, ref contractEndDateFromXml);
                    }
                }
                catch (Exception ex)
                {
                    if (IXVEVO.SSF.Common.DebugLog.IsDebug)
                        IXVEVO.SSF.Common.DebugLog.LogDebugMessage("Exception in registry parseEntitlement: " + ex.Message, IXVEVO.SSF.Common.DebugLog.IndentType.None);
                }
            }
            else
            {
                parseESXml(xmlFile, ref warrantyStartDateFromXml, ref warrantyEndDateFromXml, ref contractEndDateFromXml);
            }
            // The full-serial comparison runs only when the warranty serial is exactly 10
            // characters, the full serial is longer and different, and UseOSWSDFullSN is off.
            if (warrantyStartDateFromXml.Year != 1 && warrantyEndDateFromXml.Year != 1)
            {
                if (!SydaRo.Utils.Common.UseOSWSDFullSN && AssociatedProduct.SerialNumberForWarranty.Length == 10 && AssociatedProduct.FullSerialNumber.Length > 10 && !AssociatedProduct.SerialNumberForWarranty.Equals(AssociatedProduct.FullSerialNumber))
                {
                    if (IXVEVO.SSF.Common.DebugLog.IsDebug)
                        IXVEVO.SSF.Common.DebugLog.LogDebugMessage("Serial number is greater than 10, entering Harlow logic", IXVEVO.SSF.Common.DebugLog.IndentType.None);
                    // Takes the folder of the current file, including its trailing backslash. With
                    // no backslash present, LastIndexOf gives -1, so the folder becomes an empty
                    // string and the name is relative.
                    string folderPathOfExistingEntitlementFile = EntitlementXmlFile.Substring(0, EntitlementXmlFile.LastIndexOf(@"\") + 1);
                    string currentSerialNumber = AssociatedProduct.FullSerialNumber;
                    string alternateXmlFileName = folderPathOfExistingEntitlementFile + currentSerialNumber + ".xml";
                    // Created in parsing mode, so its own Initialize computes nothing. Its
                    // parseEntitlement call below fills its dates and ErrorIds.
                    warrantyInfo wcAlternateLength = new warrantyInfo(new AttachedDevice(AssociatedProduct.ProductLineGroup, AssociatedProduct.ProductNumber, currentSerialNumber, string.Empty, false, true), true);
                    
                    // The full serial wins when this reply is Severe and the alternative is
                    // Success. It loses when the alternative is Severe or Recheck. Otherwise the
                    // end dates decide, with compareToDate as the later of this contract end and
                    // this warranty end. For example, if the full serial's overall end is 10 days
                    // later than compareToDate, it is used.
                    if (wcAlternateLength.parseEntitlement(alternateXmlFileName))
                    {
                        bool useFullSerial = false;
                        string prioritizationReason = string.Empty;
                        if (ESReplyState == ESErrorType.Severe && wcAlternateLength.ESReplyState == ESErrorType.Success)
                        {
                            useFullSerial = true;
                            prioritizationReason = "Full serial ES errors";
                        }
                        else if (wcAlternateLength.ESReplyState == ESErrorType.Severe || wcAlternateLength.ESReplyState == ESErrorType.Recheck)
                        {
                            prioritizationReason = "Partial serial ES errors";
                            if (IXVEVO.SSF.Common.DebugLog.IsDebug)
                                IXVEVO.SSF.Common.DebugLog.LogDebugMessage("Exiting parseEntitlement, returning true from Harlow logic", IXVEVO.SSF.Common.DebugLog.IndentType.None);
                            IsValidEntitlement = true;

                        }
                        else
                        {
                            DateTime compareToDate = contractEndDateFromXml > warrantyEndDateFromXml ? contractEndDateFromXml : warrantyEndDateFromXml;
                            // When neither side has a contract date, the full serial's overall end
                            // is compared only against this warranty end.
                            if (contractEndDateFromXml.Year == 1 && wcAlternateLength.ContractEndDate.Year == 1)
                            {
                                if (wcAlternateLength.overallWarrantyEndDate > warrantyEndDateFromXml)
                                {
                                    useFullSerial = true;
                                    prioritizationReason = "Both no contract dates, full serial has farther WED";
                                }
                                else
                                    prioritizationReason = "Both no contract dates, partial serial has farther WED";

                            }
                            else if (wcAlternateLength.ContractEndDate.Year != 1 && contractEndDateFromXml.Year == 1)
                            {
                                if (wcAlternateLength.overallWarrantyEndDate > compareToDate)
                                {
                                    useFullSerial = true;
                                    prioritizationReason = "full serial has contract dates and farther end date";
                                }
                                else
                                    prioritizationReason = "full serial has contract dates, but has not farther end date";
                            }
                            else
                            {
                                if (wcAlternateLength.overallWarrantyEndDate > compareToDate)
                                {
                                    useFullSerial = true;
                                    prioritizationReason = "Full serial has farther end date";
                                }
                                else
                                    prioritizationReason = "Partial serial has farther end date";
                            }
                        }
                        if (useFullSerial)
                        {
                            // UseFullSerial tells the product to use the full serial from now on.
                            // The three dates are taken from the alternative's properties, which
                            // its own parse has already set.
                            AssociatedProduct.UseFullSerial = true;
                            if (IXVEVO.SSF.Common.DebugLog.IsDebug)
                                IXVEVO.SSF.Common.DebugLog.LogDebugMessage("Exiting parseEntitlement, returning result of 14 digit serial parsing from Harlow logic with PrioritizationReason: " + prioritizationReason, IXVEVO.SSF.Common.DebugLog.IndentType.None);

                            IsValidEntitlement = true;
                            warrantyStartDateFromXml = wcAlternateLength.WarrantyStartDate;
                            warrantyEndDateFromXml = wcAlternateLength.WarrantyEndDate;
                            contractEndDateFromXml = wcAlternateLength.ContractEndDate;
                        }
                    }
                    wcAlternateLength = null;
                }
                // Reached whenever both dates were found, so validity does not depend on the
                // outcome of the comparison above.
                IsValidEntitlement = true;
            }
            if (IsValidEntitlement)
            {
                if (IXVEVO.SSF.Common.DebugLog.IsDebug)
                    IXVEVO.SSF.Common.DebugLog.LogDebugMessage("Calculating base warranty", IXVEVO.SSF.Common.DebugLog.IndentType.None);
                // This assignment goes through the property setter, which also resets the
                // product's default EOS date.
                WarrantyStartDate = warrantyStartDateFromXml;
                if (!carePackFound)
                {
                    SetBaseWarranty(warrantyStartDateFromXml);
                }
                WarrantyEndDate = warrantyEndDateFromXml;
                overallWarrantyEndDate = WarrantyEndDate;
                ContractEndDate = contractEndDateFromXml;
                // The overall end is the later of warranty end and contract end. For example, a
                // contract ending 365 days after the warranty makes overallWarrantyEndDate the
                // contract end.
                if (ContractEndDate > overallWarrantyEndDate)
                    overallWarrantyEndDate = ContractEndDate;
            }
            if (DebugLog.IsDebug)
                DebugLog.LogDebugMessage("Exiting parseEntitlement returning " + IsValidEntitlement.ToString(), IXVEVO.SSF.Common.DebugLog.IndentType.Outdent);
            return IsValidEntitlement;
        }
        /// <summary>
        /// Falls back to the legacy log folder, using the plain SerialNumber rather than
        /// SerialNumberForWarranty, and clears EntitlementXmlFile when neither file exists. Every
        /// exception is caught and logged, and each ref date changes only when its node is present.
        /// </summary>
        private void parseESXml(string xmlFile, ref DateTime warrantyStartDateFromXml, ref DateTime warrantyEndDateFromXml, ref DateTime contractEndDateFromXml)
        {
            if (IXVEVO.SSF.Common.DebugLog.IsDebug)
                IXVEVO.SSF.Common.DebugLog.LogDebugMessage("Entered parseESXml for " + AssociatedProduct.ToString() + " xmlFile=" + xmlFile, IXVEVO.SSF.Common.DebugLog.IndentType.Indent);

            try
            {
                if (IXVEVO.SSF.Common.DebugLog.IsDebug)
                    IXVEVO.SSF.Common.DebugLog.LogDebugMessage("Looking for EntitlementXmlFile, " + EntitlementXmlFile, IXVEVO.SSF.Common.DebugLog.IndentType.None);
                bool entitlementXmlFound = false;
                bool entitlementXmlLoaded = false;
                if (File.Exists(EntitlementXmlFile))
                {
                    entitlementXmlFound = true;
                }
                else
                {
                    // if entitlementXmlFile not found in standard location - look in the old location
                    EntitlementXmlFile = @"C:\BRIVAZALogs\" + AssociatedProduct.SerialNumber + ".xml";
                    if (File.Exists(EntitlementXmlFile))
                    {
                        entitlementXmlFound = true;
                    }
                    else
                    {  // get here if neither .\System\Serial.xml or c:\BRIVAZALogs\Serial.xml exists - fail this attempt
                        EntitlementXmlFile = string.Empty;
                        if (IXVEVO.SSF.Common.DebugLog.IsDebug)
                            IXVEVO.SSF.Common.DebugLog.LogDebugMessage("entitlementXmlFile, " + EntitlementXmlFile + " doesn't exist", IXVEVO.SSF.Common.DebugLog.IndentType.None);
                    }
                }
                if (entitlementXmlFound)
                {
                    XmlDocument entitlementXmlDoc = new XmlDocument();
                    try
                    {
                        entitlementXmlDoc.Load(EntitlementXmlFile);
                        entitlementXmlLoaded = true;
                    }
                    catch (Exception ex)
                    {
                        if (IXVEVO.SSF.Common.DebugLog.IsDebug)
                            IXVEVO.SSF.Common.DebugLog.LogDebugMessage("error loading entitlementXmlFile, " + EntitlementXmlFile + ": " + ex.Message, IXVEVO.SSF.Common.DebugLog.IndentType.None);
                    }
                    if (entitlementXmlLoaded)
                    {
                        if (IXVEVO.SSF.Common.DebugLog.IsDebug)
                            IXVEVO.SSF.Common.DebugLog.LogDebugMessage("parsing entitlementXmlFile, " + EntitlementXmlFile, IXVEVO.SSF.Common.DebugLog.IndentType.None);
                        // Header warnings are collected for both normal replies and error replies,
                        // before the root element name is checked.
                        XmlNode warnings = entitlementXmlDoc.DocumentElement.SelectSingleNode(@"EsHeader/Warnings");
                        if (warnings != null)
                        {
                            foreach (XmlNode warningNode in warnings.ChildNodes)
                            {
                                ParseWarningNode(warningNode);
                            }
                        }
                        // An EIAError root is parsed as a single warning and no dates are read, so
                        // the caller sees the entitlement as invalid.
                        if (entitlementXmlDoc.DocumentElement.Name == "EIAError")
                            ParseWarningNode(entitlementXmlDoc.DocumentElement);
                        else
                        {
                            XmlNode warrantyStartNode = entitlementXmlDoc.DocumentElement.SelectSingleNode(@"CombinedUnitEntitlement/OverallWarrantyStartDate");
                            // Without OverallWarrantyStartDate nothing else is read: no end dates,
                            // care pack, countries or description.
                            if (warrantyStartNode == null)
                            {
                                if (IXVEVO.SSF.Common.DebugLog.IsDebug)
                                    IXVEVO.SSF.Common.DebugLog.LogDebugMessage("OverallwarrantyStartDate doesn't exist", IXVEVO.SSF.Common.DebugLog.IndentType.None);
                            }
                            else
                            {
                                warrantyStartDateFromXml = GetDateFromESString(warrantyStartNode.InnerText);
                                if (IXVEVO.SSF.Common.DebugLog.IsDebug)
                                    IXVEVO.SSF.Common.DebugLog.LogDebugMessage("Looking for carepacks", IXVEVO.SSF.Common.DebugLog.IndentType.None);
                                XmlNode wComment = entitlementXmlDoc.DocumentElement.SelectSingleNode(@"CombinedUnitEntitlement/Warranty/WarrantyComment");
                                // A warranty comment that does not contain "refurbish", in any
                                // letter case, marks a care pack. Failing that, a Contract with
                                // SvcProductType 'HS' counts when ActiveContractEntitlement is
                                // "true", or when a care-pack serial number node exists under any
                                // Contract, which need not be that same one.
                                if (wComment != null && !wComment.InnerText.ToLower().Contains("refurbish"))
                                {
                                    carePackFound = true;
                                }
                                if (!carePackFound)
                                {
                                    XmlNode carePackName1 = entitlementXmlDoc.DocumentElement.SelectSingleNode(@"CombinedUnitEntitlement/Contract[SvcProductType='HS']");
                                    XmlNode activeContractNode = entitlementXmlDoc.DocumentElement.SelectSingleNode(@"CombinedUnitEntitlement/ActiveContractEntitlement");
                                    if (activeContractNode != null && activeContractNode.InnerText.ToLower() == "true")
                                    {
                                        if (carePackName1 != null)
                                        {
                                            carePackFound = true;
                                        }
                                    }
                                    if (!carePackFound)
                                    {
                                        XmlNode hpCarePackSerialNumber = entitlementXmlDoc.DocumentElement.SelectSingleNode(@"CombinedUnitEntitlement/Contract/HPCarePackSerialNumber");
                                        if (hpCarePackSerialNumber != null)
                                        {
                                            if (carePackName1 != null)
                                                carePackFound = true;
                                        }
                                    }
                                }
                                if (IXVEVO.SSF.Common.DebugLog.IsDebug)
                                    IXVEVO.SSF.Common.DebugLog.LogDebugMessage("carePackFound = " + carePackFound.ToString(), IXVEVO.SSF.Common.DebugLog.IndentType.None);

                                // GetDateFromESString returns year 1 for malformed text, which the
                                // caller then treats the same as a missing node.
                                XmlNode warrantyEndNode = entitlementXmlDoc.DocumentElement.SelectSingleNode(@"CombinedUnitEntitlement/OverallWarrantyEndDate");
                                if (warrantyEndNode != null)
                                {
                                    warrantyEndDateFromXml = GetDateFromESString(warrantyEndNode.InnerText);
                                }

                                XmlNode contractEndNode = entitlementXmlDoc.DocumentElement.SelectSingleNode(@"CombinedUnitEntitlement/OverallContractEndDate");
                                if (contractEndNode != null)
                                {
                                    contractEndDateFromXml = GetDateFromESString(contractEndNode.InnerText);
                                }

                                // Country codes from the XML are taken in full. Only the registry
                                // path truncates them to two characters.
                                XmlNode shipToCountryNode = entitlementXmlDoc.DocumentElement.SelectSingleNode(@"CombinedUnitEntitlement/OOS/ShipToCountry");
                                if (shipToCountryNode != null)
                                    ShipToCountryCode = shipToCountryNode.InnerText;
                                XmlNode shipFromCountryNode = entitlementXmlDoc.DocumentElement.SelectSingleNode(@"CombinedUnitEntitlement/OOS/ShipFromCountry");
                                if (shipFromCountryNode != null)
                                    ShipFromCountryCode = shipFromCountryNode.InnerText;

                                XmlNode productDesc = entitlementXmlDoc.DocumentElement.SelectSingleNode(@"CombinedUnitEntitlement/OOS/Product/ProductDescription");
                                if (productDesc != null)
                                {
                                    ProductDescFromEntitlement = productDesc.InnerText;
                                    ProductDescFromEntitlement.ToLower();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (IXVEVO.SSF.Common.DebugLog.IsDebug)
                    IXVEVO.SSF.Common.DebugLog.LogDebugMessage("Exception in parseESXml: " + ex.Message, IXVEVO.SSF.Common.DebugLog.IndentType.None);
            }
            if (IXVEVO.SSF.Common.DebugLog.IsDebug)
                IXVEVO.SSF.Common.DebugLog.LogDebugMessage("Exiting parseESXml", IXVEVO.SSF.Common.DebugLog.IndentType.Outdent);

        }
        /// <summary>
        /// Rounds the day span from the start to WarrantyEndDate to whole years: over 913 days
        /// gives 3, over 548 gives 2, and anything else gives 1, including negative spans. For
        /// example, 730 days gives 2. It also marks the base warranty as no longer assumed.
        /// </summary>
        void SetBaseWarranty(DateTime warrantyStartDateFromXml)
        {

            long dateTimeDiff = (int)(WarrantyEndDate - warrantyStartDateFromXml).TotalDays;
            if (dateTimeDiff > 913)
            {
                AssociatedProduct.BaseWarrantyPeriod = 3;
            }
            else if (dateTimeDiff > 548)
            {
                AssociatedProduct.BaseWarrantyPeriod = 2;
            }
            else
            {
                AssociatedProduct.BaseWarrantyPeriod = 1;
            }
            AssociatedProduct.UsingAssumedBaseWarranty = false;
        }

        /// <summary>
        /// Reads the year from characters 0-3, the month from 5-6 and the day from character 8 to
        /// the end. The separators at 4 and 7 are skipped, not checked. Trailing text after the
        /// day, a short string or null makes the conversion throw, and the result is then
        /// default(DateTime), year 1.
        /// </summary>
        public DateTime GetDateFromESString(string dateStr)
        {
            DateTime dt = default(DateTime);
            try
            {
                int iYear = Convert.ToInt32(dateStr.Substring(0, 4));
                int iMonth = Convert.ToInt32(dateStr.Substring(5, 2));
                int iDay = Convert.ToInt32(dateStr.Substring(8));
                dt = new DateTime(iYear, iMonth, iDay);
            }
            catch (Exception ex)
            {
                if (IXVEVO.SSF.Common.DebugLog.IsDebug)
                    IXVEVO.SSF.Common.DebugLog.LogDebugMessage("Exception in GetDateFromESString converting datetime for " + dateStr + " : " + ex.Message, IXVEVO.SSF.Common.DebugLog.IndentType.None);
            }
            return dt;
        }

        public void SetReminderLimitsForCurrentCountry()
        {
            // This is not exactly a set function. It is also a calculation function.
            // Values set in here can change subject to current time or in some cases product info.

            EligibilityPeriodDaysAfterExpiryForPW = 0;
            // Recomputed on every call from the current product data, so nothing from an earlier
            // calculation is carried over.
            LastReminderStartDayAfterExpiryForPW = 0;

            EligibilityPeriodDaysAfterExpiryForOOW = 0;
            LastReminderStartDayAfterExpiryForOOW = 0;

            EligibilityPeriodDaysAfterExpiryForSecondCP = 0;
            LastReminderStartDayAfterExpiryForSecondCP = 0;

            // Stages are cleared here because SetWarrantyPeriodStates sets only the enums that
            // apply to the phase it reaches.
            CurrentInWarrantyStatus = warrantyInfo.InWarrantyStatus.None;
            CurrentPostWarrantyStatus = warrantyInfo.PostWarrantyStatus.None;
            CurrentSecondCPtatus = warrantyInfo.SecondCPStatus.None;
            CurrentOOWStatus = warrantyInfo.OOWWStatus.None;


            // Products that are neither PCs nor post-warranty printers keep every window at 0.
            if (AssociatedProduct.IsPCProduct || IsPrinterForPostWarranty())
            {
                // Repeating IsPrinterForPostWarranty means only PCs depend on
                // IsCountryForPostWarranty. A PC outside those countries keeps a period of 0 but
                // still goes through the clamp below.
                if (IsCountryForPostWarranty() || IsPrinterForPostWarranty())
                {
                    EligibilityPeriodDaysAfterExpiryForPW = 180; // Keeping the value as 180 as to have a bigger range and skip the decrement while remind me later in email campaign
                    LastReminderStartDayAfterExpiryForPW = 30;

                }
                int longestDiff;

                DateTime tmpDate = AssociatedProduct.EOSDate;
                tmpDate = tmpDate.AddYears(-1);
                // Measures days from the overall end to one month after the point one year before
                // EOS. TimeSpan.Days truncates toward zero. For example, with EOS about 400 days
                // after expiry, this is roughly 65, so the period drops from 180 to about 65 and
                // the last reminder stays 30.
                longestDiff = (int)(tmpDate.AddMonths(1) - overallWarrantyEndDate).Days;
                if (longestDiff < (EligibilityPeriodDaysAfterExpiryForPW))
                {
                    // The period never drops below 30. Even a period of 0 becomes 30 when
                    // longestDiff is negative. For example, a longestDiff of 40 gives a period of
                    // 40 and a last reminder day of 10.
                    EligibilityPeriodDaysAfterExpiryForPW = longestDiff > 30 ? longestDiff : 30;
                    if (EligibilityPeriodDaysAfterExpiryForPW - 30 < LastReminderStartDayAfterExpiryForPW)
                        LastReminderStartDayAfterExpiryForPW = EligibilityPeriodDaysAfterExpiryForPW - 30;
                }
                // move the situation only 2nd cp is available, or both pw and 2nd pw ai are available
                if (IsPrinterFor2ndCP())
                {
                    // The second-CP windows extend the post-warranty period by 395 and 150 days,
                    // then get the same EOS-based clamp.
                    EligibilityPeriodDaysAfterExpiryForSecondCP = EligibilityPeriodDaysAfterExpiryForPW + 395;
                    LastReminderStartDayAfterExpiryForSecondCP = EligibilityPeriodDaysAfterExpiryForPW + 150;
                    tmpDate = AssociatedProduct.EOSDate;
                    tmpDate = tmpDate.AddYears(-1);
                    int longestDiff2 = (int)(tmpDate.AddMonths(1) - overallWarrantyEndDate).Days;
                    if (longestDiff2 < EligibilityPeriodDaysAfterExpiryForSecondCP)
                    {
                        EligibilityPeriodDaysAfterExpiryForSecondCP = longestDiff2 > 30 ? longestDiff2 : 30;
                        if (EligibilityPeriodDaysAfterExpiryForSecondCP - 30 < LastReminderStartDayAfterExpiryForSecondCP)
                            LastReminderStartDayAfterExpiryForSecondCP = EligibilityPeriodDaysAfterExpiryForSecondCP - 30;
                    }
                }


                if (IsPrinterForHwUpgrade() || IsPCForUpgradeOffers())
                {
                    // For example, with EOS 200 days after the overall end, OOWStartDay is 200,
                    // the eligibility period is 595 and the last reminder starts at day 350.
                    OOWStartDay = AssociatedProduct.EOSDate > overallWarrantyEndDate.AddMonths(1) ? (AssociatedProduct.EOSDate - overallWarrantyEndDate).Days : 30;// to handle EA170 scenario that EOS can be less than or equal to ED
                    EligibilityPeriodDaysAfterExpiryForOOW = OOWStartDay + 395; // third year grace period (19 days) + 1 last year window
                    LastReminderStartDayAfterExpiryForOOW = OOWStartDay + 150; // roughly 4-5 months after expiry
                }
            }

            if (DebugLog.IsDebug)
                DebugLog.LogDebugMessage("SetReminderLimitsForCurrentCountry: BaseWarrantyPeriod=" + AssociatedProduct.BaseWarrantyPeriod.ToString() + "; EligibilityPeriodDaysAfterExpiryForPW=" + EligibilityPeriodDaysAfterExpiryForPW.ToString() + "; LastReminderStartDayAfterExpiryForPW=" + LastReminderStartDayAfterExpiryForPW.ToString(), DebugLog.IndentType.None);
        }

        public enum ESErrorType
        {
            Success = 0,
            Recheck,
            Severe
        }

        /// <summary>
        /// An empty ErrorIds means Success. Under UseOSWSD each numeric id is checked in list order
        /// against the severe list and then the recheck list, and the first id that matches either
        /// decides; ids that are non-numeric or unlisted are ignored. For example, "500,200" gives
        /// Recheck because 500 comes first.
        /// </summary>
        public ESErrorType ESReplyState
        {
            get
            {
                if (ErrorIds == string.Empty) return ESErrorType.Success;
                else
                {
                    if (SydaRo.Utils.Common.UseOSWSD)
                    {
                        int[] severeErrors = { 200, 201, 301, 302, 305, 319, 401, 403, 404, 405, 452, 453, 454, 455, 457, 620, 621, 622, 623, 624, 625, 630, 631, 632, 633, 634, 635, 640, 641, 642, 643, 644, 645, 650, 651, 652, 653, 654, 655, 660, 661, 662, 663, 664, 665, 666, 670, 671, 672, 673, 682, 683 };
                        int[] recheckErrors = { -1, 1, 500, 501, 503, 504, 505 };
                        foreach (string errId in ErrorIds.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
                        {
                            foreach (int severeErr in severeErrors)
                            {
                                if (Information.IsNumeric(errId) && Convert.ToInt32(errId) == severeErr)
                                {
                                    return ESErrorType.Severe;
                                }
                            }
                            foreach (int recheckErr in recheckErrors)
                            {
                                if (Information.IsNumeric(errId) && Convert.ToInt32(errId) == recheckErr)
                                {
                                    return ESErrorType.Recheck;
                                }
                            }
                        }
                        return ESErrorType.Success;
                    }
                    else
                    {
                        // This branch is a substring search over the whole string, so an id such
                        // as 12140 also matches "214". Severe ids are checked before recheck ids.
                        // Ids 400 and 402 count only when both are present.
                        if (ErrorIds.Contains("416") || ErrorIds.Contains("418") || ErrorIds.Contains("214"))
                            return ESErrorType.Severe;
                        else if (ErrorIds.Contains("8000") || ErrorIds.Contains("236") || (ErrorIds.Contains("400") && ErrorIds.Contains("402")))
                            return ESErrorType.Recheck;
                        else return ESErrorType.Success;

                    }

                }



            }
        }

        /// <summary>
        /// TotalDays is truncated toward zero, so a partial day before expiry would read 0. That
        /// case is set to -1. For example, 6 hours before the end gives -0.25, then 0, then -1,
        /// while 6 hours after gives 0. An unknown end date yields a very large positive count.
        /// </summary>
        public int GetDaysFromExpiryDate(DateTime toDate = default(DateTime)) // null to today's date; positive count after expiry, negative count before expiry
        {
            if (toDate.Year == 1)
                toDate = DateTime.Now;
            int diff = (int)(toDate - overallWarrantyEndDate).TotalDays;
            if (diff == 0)
            {
                if ((toDate - overallWarrantyEndDate).TotalMinutes < 0)
                    diff = -1;
            }

            return diff;

        }

        /// <summary>
        /// Recomputes the limits, then walks the stages from the start date and the expiry
        /// distance. For example, a start 100 days ago with expiry 400 days away gives InWarranty
        /// with Day32AfterBOD. Expiry in 45 days gives Day60BeforeED, 20 days gives Day30BeforeED
        /// and 10 days gives Day15BeforeED. An unknown start date makes daysAfterBOD very large.
        /// </summary>
        public void SetWarrantyPeriodStates()
        {
            if (IXVEVO.SSF.Common.DebugLog.IsDebug)
                IXVEVO.SSF.Common.DebugLog.LogDebugMessage("Entered SetWarrantyPeriodStates for " + AssociatedProduct.ToString(), IXVEVO.SSF.Common.DebugLog.IndentType.Indent);

            SetReminderLimitsForCurrentCountry();
            int daysAfterBOD = (int)(DateTime.Now - WarrantyStartDate).TotalDays;
            if (IXVEVO.SSF.Common.DebugLog.IsDebug)
                IXVEVO.SSF.Common.DebugLog.LogDebugMessage("daysAfterBOD=" + daysAfterBOD.ToString(), IXVEVO.SSF.Common.DebugLog.IndentType.None);
            int daysPastEndDate = GetDaysFromExpiryDate();
            if (IXVEVO.SSF.Common.DebugLog.IsDebug)
                IXVEVO.SSF.Common.DebugLog.LogDebugMessage("daysPastEndDate=" + daysPastEndDate.ToString(), IXVEVO.SSF.Common.DebugLog.IndentType.None);
            // InWarranty is the starting assumption. Later branches and the final gating can
            // replace it.
            CurrentUIType = HPWC.Resources.Controls.WarrantyWindow.StatusType.InWarranty;
            if (daysAfterBOD < DaysAfterBODFor1stReminder)
            {
                CurrentInWarrantyStatus = warrantyInfo.InWarrantyStatus.DayBefore2ndAfterBOD;
            }
            else if (daysAfterBOD < DaysAfterBODFor2ndReminder)
            {
                if (IXVEVO.SSF.Common.DebugLog.IsDebug)
                    IXVEVO.SSF.Common.DebugLog.LogDebugMessage("days from BOD is between " + DaysAfterBODFor1stReminder + " and " + DaysAfterBODFor2ndReminder, IXVEVO.SSF.Common.DebugLog.IndentType.None);

                CurrentInWarrantyStatus = warrantyInfo.InWarrantyStatus.Day2AfterBOD;
            }

            else if (daysAfterBOD < DaysAfterBODFor3rdReminder)
            {
                if (IXVEVO.SSF.Common.DebugLog.IsDebug)
                    IXVEVO.SSF.Common.DebugLog.LogDebugMessage("days from BOD is between " + DaysAfterBODFor2ndReminder + " and " + DaysAfterBODFor3rdReminder, IXVEVO.SSF.Common.DebugLog.IndentType.None);
                CurrentInWarrantyStatus = warrantyInfo.InWarrantyStatus.Day12AfterBOD;
            }

            else if (daysPastEndDate < -60 && daysAfterBOD < DaysAfterBODForFinalReminder)
            {
                if (IXVEVO.SSF.Common.DebugLog.IsDebug)
                    IXVEVO.SSF.Common.DebugLog.LogDebugMessage("APJ: setting CurrentInWarrantyStatus to Day32AfterBOD", IXVEVO.SSF.Common.DebugLog.IndentType.None);
                // Reached only from 32 days after the start until day 180, while expiry is still
                // more than 60 days away.
                CurrentInWarrantyStatus = warrantyInfo.InWarrantyStatus.Day32AfterBOD;
            }

            else if (daysPastEndDate < -60 && daysAfterBOD >= DaysAfterBODForFinalReminder)
            {
                CurrentUIType = HPWC.Resources.Controls.WarrantyWindow.StatusType.InWarrantyStatusOnly;
            }
            else
            {
                // From 60 days before expiry onward, the in-warranty offer gives way to the
                // post-warranty type. Countries without post-warranty get the status-only variant
                // here, and the past-expiry branch below sets the type again.
                CurrentUIType = HPWC.Resources.Controls.WarrantyWindow.StatusType.PostWarranty; // Default of Inside warranty should always be last one

                if (IsInwarrantyOnlyCountry() || IsPostwarrantyExcludedCountry())
                    CurrentUIType = HPWC.Resources.Controls.WarrantyWindow.StatusType.InWarrantyStatusOnly;

                if (daysPastEndDate < -30)
                {
                    if (IXVEVO.SSF.Common.DebugLog.IsDebug)
                        IXVEVO.SSF.Common.DebugLog.LogDebugMessage("Between ED-60 and ED-30", IXVEVO.SSF.Common.DebugLog.IndentType.None);
                    CurrentInWarrantyStatus = warrantyInfo.InWarrantyStatus.Day60BeforeED;
                    CurrentPostWarrantyStatus = warrantyInfo.PostWarrantyStatus.Day60BeforeED;
                }
                else
                {
                    CurrentPostWarrantyStatus = warrantyInfo.PostWarrantyStatus.Day30BeforeED;
                    CurrentInWarrantyStatus = warrantyInfo.InWarrantyStatus.Day30BeforeED;
                    if (daysPastEndDate < -15)
                    {
                        if (IXVEVO.SSF.Common.DebugLog.IsDebug)
                            IXVEVO.SSF.Common.DebugLog.LogDebugMessage("Between ED-30 and ED-15", IXVEVO.SSF.Common.DebugLog.IndentType.None);
                    }
                    else if (daysPastEndDate < 0)
                    {
                        if (IXVEVO.SSF.Common.DebugLog.IsDebug)
                            IXVEVO.SSF.Common.DebugLog.LogDebugMessage("Between ED-15 and ED", IXVEVO.SSF.Common.DebugLog.IndentType.None);
                        CurrentInWarrantyStatus = warrantyInfo.InWarrantyStatus.Day15BeforeED;
                    }
                    else
                    {
                        // daysPastEndDate is 0 or more here, so the product has expired.
                        if (IsPostwarrantyExcludedCountry())
                        {
                            if (IXVEVO.SSF.Common.DebugLog.IsDebug)
                                IXVEVO.SSF.Common.DebugLog.LogDebugMessage(SystemInfo.CountryCode + " - " + EligibilityPeriodDaysAfterExpiryForPW.ToString() + " days past expiry date", IXVEVO.SSF.Common.DebugLog.IndentType.None);

                            CurrentUIType = HPWC.Resources.Controls.WarrantyWindow.StatusType.PostWarrantyStatusOnly;
                        }
                        else
                        {
                            CurrentUIType = HPWC.Resources.Controls.WarrantyWindow.StatusType.PostWarranty;
                        }



                        // For example, with the windows at 30 and 180, day 10 gives AfterExpiry,
                        // day 100 gives AfterLastReminderDay, and day 200 gives AfterGracePeriod
                        // and then the EOS check.
                        if (daysPastEndDate < LastReminderStartDayAfterExpiryForPW)
                        {
                            if (IXVEVO.SSF.Common.DebugLog.IsDebug)
                                IXVEVO.SSF.Common.DebugLog.LogDebugMessage("Between ED and ED+" + LastReminderStartDayAfterExpiryForPW.ToString(), IXVEVO.SSF.Common.DebugLog.IndentType.None);
                            CurrentPostWarrantyStatus = warrantyInfo.PostWarrantyStatus.AfterExpiry;
                        }
                        else if (EligibilityPeriodDaysAfterExpiryForPW > 0 && daysPastEndDate < EligibilityPeriodDaysAfterExpiryForPW)
                        {
                            if (IXVEVO.SSF.Common.DebugLog.IsDebug)
                                IXVEVO.SSF.Common.DebugLog.LogDebugMessage("Between ED+" + LastReminderStartDayAfterExpiryForPW.ToString() + " and ED+" + EligibilityPeriodDaysAfterExpiryForPW.ToString(), IXVEVO.SSF.Common.DebugLog.IndentType.None);
                            CurrentPostWarrantyStatus = warrantyInfo.PostWarrantyStatus.AfterLastReminderDay;
                        }
                        else
                        {
                            if (IXVEVO.SSF.Common.DebugLog.IsDebug)
                                IXVEVO.SSF.Common.DebugLog.LogDebugMessage(SystemInfo.CountryCode + " - " + EligibilityPeriodDaysAfterExpiryForPW.ToString() + " days past expiry date", IXVEVO.SSF.Common.DebugLog.IndentType.None);
                            CurrentPostWarrantyStatus = warrantyInfo.PostWarrantyStatus.AfterGracePeriod;
                            // Once the post-warranty grace period is over, reaching the EOS date
                            // leads to the out-of-warranty stages, and otherwise to the second-CP
                            // stages.
                            if (DateTime.Today >= AssociatedProduct.EOSDate)
                            {
                                CurrentUIType = HPWC.Resources.Controls.WarrantyWindow.StatusType.OutOfWarranty;
                                // Products without upgrade offers go straight to OOWStatusOnly.
                                // The others step through their OOW windows the same way as the
                                // post-warranty stages.
                                if (IsProductInOOW())
                                {
                                    // includes past the grace period below
                                    if (daysPastEndDate < LastReminderStartDayAfterExpiryForOOW)
                                    {
                                        CurrentOOWStatus = warrantyInfo.OOWWStatus.AfterEOS;
                                    }
                                    else if (EligibilityPeriodDaysAfterExpiryForOOW > 0 && daysPastEndDate < EligibilityPeriodDaysAfterExpiryForOOW)
                                    {
                                        CurrentOOWStatus = warrantyInfo.OOWWStatus.AfterLastReminderDay;
                                    }
                                    else
                                    {
                                        CurrentOOWStatus = warrantyInfo.OOWWStatus.AfterGracePeriod;
                                        CurrentUIType = HPWC.Resources.Controls.WarrantyWindow.StatusType.OOWStatusOnly;
                                    }
                                }
                                else
                                {
                                    // includes past the grace period below
                                    CurrentOOWStatus = warrantyInfo.OOWWStatus.AfterGracePeriod;
                                    CurrentUIType = HPWC.Resources.Controls.WarrantyWindow.StatusType.OOWStatusOnly;
                                }
                            }
                            else
                            {
                                CurrentUIType = HPWC.Resources.Controls.WarrantyWindow.StatusType.SecondCP;
                                // With the second-CP windows left at 0, no past-expiry day is
                                // below either bound, so this path ends in SecondCPStatusOnly.
                                if (daysPastEndDate < LastReminderStartDayAfterExpiryForSecondCP)
                                {
                                    CurrentSecondCPtatus = warrantyInfo.SecondCPStatus.AfterExpiry;
                                }
                                else if (EligibilityPeriodDaysAfterExpiryForSecondCP > 0 && daysPastEndDate < EligibilityPeriodDaysAfterExpiryForSecondCP)
                                {
                                    CurrentSecondCPtatus = warrantyInfo.SecondCPStatus.AfterLastReminderDay;
                                }
                                else
                                {
                                    CurrentSecondCPtatus = warrantyInfo.SecondCPStatus.AfterGracePeriod;
                                    CurrentUIType = HPWC.Resources.Controls.WarrantyWindow.StatusType.SecondCPStatusOnly;
                                }
                            }
                        }
                    }
                }
            }
            // A care pack, a country without offers, a non-PC outside the R6 countries, or an
            // ineligible product line turns InWarranty or PostWarranty into its status-only
            // variant. The other types are left as they are.
            if (carePackFound || !IsValidCountryForOffers() || (!AssociatedProduct.IsPCProduct && !IsCountryForR6()) || !IsProductLineEligible(AssociatedProduct.ProductLineCode, AssociatedProduct.HardwareFamilyCode))
            {
                if (CurrentUIType == HPWC.Resources.Controls.WarrantyWindow.StatusType.InWarranty || CurrentUIType == HPWC.Resources.Controls.WarrantyWindow.StatusType.PostWarranty)
                {
                    if (IXVEVO.SSF.Common.DebugLog.IsDebug)
                        IXVEVO.SSF.Common.DebugLog.LogDebugMessage("Setting status only type", IXVEVO.SSF.Common.DebugLog.IndentType.None);
                    CurrentUIType = CurrentUIType == SydaRo.Resources.Controls.WarrantyWindow.StatusType.InWarranty ? SydaRo.Resources.Controls.WarrantyWindow.StatusType.InWarrantyStatusOnly : SydaRo.Resources.Controls.WarrantyWindow.StatusType.PostWarrantyStatusOnly;
                }
            }
            else if (CurrentUIType == HPWC.Resources.Controls.WarrantyWindow.StatusType.InWarranty)
            {
                // Countries excluded from in-warranty offers get status only. BR also gets status
                // only at every in-warranty stage before Day60BeforeED, which includes None.
                if (IsInwarrantyExcludedCountry())
                    CurrentUIType = HPWC.Resources.Controls.WarrantyWindow.StatusType.InWarrantyStatusOnly;
                else if (CurrentInWarrantyStatus < warrantyInfo.InWarrantyStatus.Day60BeforeED && IsPostWarrantyOnlyCountry())
                    CurrentUIType = HPWC.Resources.Controls.WarrantyWindow.StatusType.InWarrantyStatusOnly;

            }
            if (IXVEVO.SSF.Common.DebugLog.IsDebug)
                IXVEVO.SSF.Common.DebugLog.LogDebugMessage("Exiting SetWarrantyPeriodStates with CurrentUIType=" + CurrentUIType.ToString(), IXVEVO.SSF.Common.DebugLog.IndentType.Outdent);
        }

        /// <summary>
        /// The declaration order matters, because SetWarrantyPeriodStates compares these values
        /// with &lt; to mean earlier than Day60BeforeED.
        /// </summary>
        public enum InWarrantyStatus
        {
            None = -1,
            DayBefore2ndAfterBOD = 0,
            Day2AfterBOD,
            Day12AfterBOD,
            Day32AfterBOD,
            Day60BeforeED,
            Day30BeforeED,
            Day15BeforeED
        }

        /// <summary>
        /// The stages before expiry are declared after the ones after expiry, so the test &gt;=
        /// Day60BeforeED in GetUserChoices selects exactly the three stages before expiry.
        /// </summary>
        public enum PostWarrantyStatus
        {
            None = 0,
            AfterExpiry,
            AfterLastReminderDay,
            AfterGracePeriod,
            Day60BeforeED,
            Day30BeforeED,
            Day15BeforeED
        }

        public enum SecondCPStatus
        {
            None = 0,
            AfterExpiry,
            AfterLastReminderDay,
            AfterGracePeriod
        }

        public enum OOWWStatus
        {
            None = 0,
            AfterEOS,
            AfterLastReminderDay,
            AfterGracePeriod
        }

        /// <summary>
        /// Values start at 1. GetUserChoices returns them in display order.
        /// </summary>
        public enum UserOptions
        {
            UpgradeOrExtend = 1,
            RemindMeIn10,
            RemindMeCloserToED,
            RemindMe30BeforeED,
            RemindMeAfterED,
            NoThanksDontRemindMe,
            RemindMeIn30,
            NoThanksDontRemindMeAtAll,
            INoLongerUseThisPrinter
        }

        /// <summary>
        /// An unknown discount expiry, with year 1, counts as within the period. The expiry day
        /// itself is included.
        /// </summary>
        public bool WithinDiscountPeriod()
        {
            return (AssociatedProduct.DiscountExpiryDate.Year == 1 || DateTime.Today <= AssociatedProduct.DiscountExpiryDate);
        }

        /// <summary>
        /// In the offer phases, the result is true when an out-of-warranty product's discount ends
        /// in fewer than 30 days, including one already past, or when any phase is at
        /// AfterLastReminderDay. In warranty, only Day32AfterBOD counts as final.
        /// </summary>
        public bool IsFinalReminderPeriod()
        {
            if (CurrentUIType == HPWC.Resources.Controls.WarrantyWindow.StatusType.PostWarranty || IsPrinterInPw2ndCPOrOOW() || IsProductInOOW())
            {
                if (IsProductInOOW() && IsForDynamicDiscount() && AssociatedProduct.DiscountExpiryDate.Year > 1)
                {
                    if ((AssociatedProduct.DiscountExpiryDate - DateTime.Today).TotalDays < 30)
                        return true;
                }
                if (CurrentPostWarrantyStatus == warrantyInfo.PostWarrantyStatus.AfterLastReminderDay || CurrentOOWStatus == warrantyInfo.OOWWStatus.AfterLastReminderDay || CurrentSecondCPtatus == warrantyInfo.SecondCPStatus.AfterLastReminderDay)
                    return true;
            }
            else if (CurrentUIType == HPWC.Resources.Controls.WarrantyWindow.StatusType.InWarranty && CurrentInWarrantyStatus == warrantyInfo.InWarrantyStatus.Day32AfterBOD)
                return true;
            return false;
        }
        /// <summary>
        /// Returns null, not an empty list, for InWarrantyStatusOnly and for PostWarranty after its
        /// grace period, so callers must check for null. Otherwise the list is built in display
        /// order.
        /// </summary>
        public List<UserOptions> GetUserChoices(bool forReminderScreen)
        {
            if (CurrentUIType == HPWC.Resources.Controls.WarrantyWindow.StatusType.InWarrantyStatusOnly || (CurrentUIType == HPWC.Resources.Controls.WarrantyWindow.StatusType.PostWarranty && CurrentPostWarrantyStatus == warrantyInfo.PostWarrantyStatus.AfterGracePeriod))
                return null;
            List<UserOptions> uoItems = new List<UserOptions>();

            if (CurrentUIType == HPWC.Resources.Controls.WarrantyWindow.StatusType.InWarranty)
            {
                // For visual consistency in figures, place UpgradeOrExtend first for 
                // 1. UI derived from healthcheck ES status only MS only in lib for example Switzerland, India
                // 2. UI derived from healthcheck ES and MS both in Lib
                //    a. Inwarranty only for MX, CO, PE, not sold in lib
                //    b. Country/printer combination not sold in lib example: USA commercial printers, old printers..
                //    c. All the countries with healthcheck ES and MS both in lib
                if (!IsPhoneOfferOnly())
                {
                    // UpgradeOrExtend is offered only on the reminder screen, and only when the
                    // offer is not phone-only.
                    if (forReminderScreen)
                        uoItems.Add(UserOptions.UpgradeOrExtend);
                }
                // The three earliest in-warranty stages offer a 10-day reminder.
                // IsCountryForEarlyPostWarranty always returns true, so Day12AfterBOD qualifies
                // too.
                if (CurrentInWarrantyStatus == warrantyInfo.InWarrantyStatus.Day2AfterBOD || CurrentInWarrantyStatus == warrantyInfo.InWarrantyStatus.DayBefore2ndAfterBOD || (IsCountryForEarlyPostWarranty() && CurrentInWarrantyStatus == warrantyInfo.InWarrantyStatus.Day12AfterBOD))
                    uoItems.Add(UserOptions.RemindMeIn10);
                if ((IsCountryForEarlyPostWarranty() && CurrentInWarrantyStatus == warrantyInfo.InWarrantyStatus.Day32AfterBOD) && (!IsInwarrantyOnlyCountry()))
                    uoItems.Add(UserOptions.RemindMeCloserToED);
                if (CurrentInWarrantyStatus == warrantyInfo.InWarrantyStatus.Day60BeforeED)
                    uoItems.Add(UserOptions.RemindMe30BeforeED);
            }
            else if (CurrentUIType == HPWC.Resources.Controls.WarrantyWindow.StatusType.PostWarranty || IsPrinterInPw2ndCPOrOOW() || IsProductInOOW())
            {
                if (!IsPhoneOfferOnly() || OnlineLinkForOOW())
                {
                    if (forReminderScreen)
                        uoItems.Add(UserOptions.UpgradeOrExtend);
                }
                // Countries with post-warranty offers get RemindMeIn30 in the stages before expiry
                // and in AfterExpiry.
                if (IsCountryForPostWarranty())
                {
                    if (CurrentPostWarrantyStatus >= warrantyInfo.PostWarrantyStatus.Day60BeforeED || CurrentPostWarrantyStatus == warrantyInfo.PostWarrantyStatus.AfterExpiry)
                    {
                        uoItems.Add(UserOptions.RemindMeIn30);
                    }
                }
                // Out of warranty, this reminder is added only outside the final reminder period.
                // Other types add it whenever none of the phases is at AfterLastReminderDay and
                // the post-warranty stage is earlier than Day60BeforeED.
                if (CurrentPostWarrantyStatus != warrantyInfo.PostWarrantyStatus.AfterLastReminderDay && CurrentPostWarrantyStatus < warrantyInfo.PostWarrantyStatus.Day60BeforeED && CurrentOOWStatus != warrantyInfo.OOWWStatus.AfterLastReminderDay && CurrentSecondCPtatus != warrantyInfo.SecondCPStatus.AfterLastReminderDay)
                {
                    if (CurrentUIType == HPWC.Resources.Controls.WarrantyWindow.StatusType.OutOfWarranty)
                    {
                        if (!IsFinalReminderPeriod())
                            uoItems.Add(UserOptions.RemindMeIn30);
                    }
                    else
                        uoItems.Add(UserOptions.RemindMeIn30);
                }
                if (IsPrinterForPostWarranty())
                    uoItems.Add(UserOptions.INoLongerUseThisPrinter);
            }
            // NoThanksDontRemindMe always ends the reminder-screen list. Elsewhere it is added
            // only when at least one other option exists.
            if (forReminderScreen)
                uoItems.Add(UserOptions.NoThanksDontRemindMe);
            else if (uoItems.Count > 0)
                uoItems.Add(UserOptions.NoThanksDontRemindMe);

            // A list of exactly [INoLongerUseThisPrinter, NoThanksDontRemindMe] is reordered to
            // [NoThanksDontRemindMe, INoLongerUseThisPrinter]. Longer lists keep their order.
            if (uoItems.Count == 2 && uoItems[0] == UserOptions.INoLongerUseThisPrinter && uoItems[1] == UserOptions.NoThanksDontRemindMe)
            {
                uoItems.Clear();
                uoItems.Add(UserOptions.NoThanksDontRemindMe);
                uoItems.Add(UserOptions.INoLongerUseThisPrinter);
            }
            return uoItems;
        }

        /// <summary>
        /// An unknown end date, or a date before expiry, returns false. After expiry, products with
        /// upgrade offers are measured against the OOW window and other products against the
        /// post-warranty window. For example, an OOW period of 425 at day 430 gives true.
        /// </summary>
        public bool IsPastEligibilityPeriod()
        {
            if (overallWarrantyEndDate.Year == 1)
                return false;
            int daysPastEndDate = GetDaysFromExpiryDate();
            if (daysPastEndDate >= 0)
            {
                if (IsPCForUpgradeOffers() || IsPrinterForHwUpgrade())
                    return (daysPastEndDate >= EligibilityPeriodDaysAfterExpiryForOOW);
                else if (IsPrinterFor2ndCP())
                    return (daysPastEndDate >= EligibilityPeriodDaysAfterExpiryForSecondCP);
                return (daysPastEndDate >= EligibilityPeriodDaysAfterExpiryForPW);
            }
            return false;
        }

    }

}
