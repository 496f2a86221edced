/*
 * Derives a PC's end-of-support date from registry dates, warranty data and the product line, and
 * decides from it whether the PC is still in its service-offer window. GetPCEOSDate combines the
 * stored EOS date with LiveDate, ObsoleteDate and the WSD warranty value, all read through
 * PCRegKey, and EligibilityPeriod applies the window to its result. DateTime.MinValue marks a
 * missing or unparsable date throughout, tested either directly or as Year == 1.
 */
using Microsoft.Win32;
using System;

namespace WarrantyObjectChecker
{
    class EOSDate
    {
        /// <summary>
        /// Set by GetPCEOSDate only when CommonVariable.pl matches a listed code. Otherwise it
        /// keeps its previous value, null at first.
        /// </summary>
        internal static string ProductLineGroup { get; private set; }

        internal static bool EligibilityPeriod()
        {
            try
            {
                DateTime EOSDate = GetPCEOSDate();
                if (EOSDate == DateTime.MinValue)
                {
                    return false;
                }

                // A missing or unparsable date gave false above. Otherwise the PC stays eligible
                // until 395 days after EOSDate, e.g. 200 days past it still gives true and 400
                // days gives false.
                if (DateTime.Now < EOSDate && CommonVariable.NotifyServiceOffers == 1)
                {
                    return true;
                }

                return (DateTime.Now < EOSDate.AddDays(395));
            }
            catch
            {
                return false;
            }
        }

        internal static DateTime GetEOSDateFromRegistryKey(RegistryKey deviceKey)
        {
            // EOSDate2 is read as compact year-month-day text. Only when it is missing or empty
            // does the EOSDate value go through Convert.ToDateTime, and either path yields
            // MinValue on failure.
            string eosDateStr = RegUtil.GetValueAsString(deviceKey, "EOSDate2", null);
            DateTime retVal = DateTime.MinValue;

            if (string.IsNullOrEmpty(eosDateStr))
            {
                eosDateStr = RegUtil.GetValueAsString(deviceKey, "EOSDate", null);
                try
                {
                    retVal = Convert.ToDateTime(eosDateStr);
                }
                catch
                { }
            }
            else
            {
                retVal = Common.GetDateFromOSString(eosDateStr);
            }
            return retVal;
        }

        internal static DateTime GetPCEOSDateFromRegistryKey()
        {
            return GetEOSDateFromRegistryKey(CommonVariable.PCRegKey);
        }

        /// <summary>
        /// Reads a date by name and, when that value is empty, tries the name without its final 2,
        /// e.g. LiveDate2 then LiveDate. A null PCRegKey gives a null string that fails parsing, so
        /// MinValue is returned.
        /// </summary>
        static private DateTime GetDateValueFromRegistry(string regName)
        {
            DateTime retVal = DateTime.MinValue;
            bool regNameEndsWith2 = true;

            String dateRegStr = (String)CommonVariable.PCRegKey?.GetValue(regName, String.Empty);
            // the value ending in 2 can be missing, if missing, we try the name without the 2
            if (dateRegStr == String.Empty && regName.EndsWith("2"))
            {
                dateRegStr = (String)CommonVariable.PCRegKey.GetValue(regName.Substring(0, regName.Length - 1), String.Empty);
                regNameEndsWith2 = false;
            }

            if (dateRegStr != String.Empty)
            {
                try
                {
                    // return supported end date only if it ends in 2 and can be converted to date
                    if (regName.EndsWith("2") & regNameEndsWith2)
                    {
                        retVal = Common.GetDateFromOSString(dateRegStr);
                    }
                    else
                    {
                        try
                        {
                            retVal = Convert.ToDateTime(dateRegStr);
                        }
                        catch
                        {
                            // An eight-character value that Convert.ToDateTime rejects is retried
                            // as compact year-month-day text.
                            if (dateRegStr.Length == 8)
                            {
                                retVal = Common.GetDateFromOSString(dateRegStr);
                            }
                        }
                    }
                }
                catch (System.Exception)
                { }
            }

            return retVal;
        }

        internal static DateTime GetPCEOSDate()
        {
            DateTime EOSDate = GetEOSDateFromRegistryKey(CommonVariable.PCRegKey);
            

            DateTime LiveDate = GetDateValueFromRegistry("LiveDate2");
            DateTime obsoleteDate = GetDateValueFromRegistry("ObsoleteDate2");
            
            DateTime WSDDate = DateTime.MinValue;
            // The WSD warranty entry, in the same compact format, replaces LiveDate when LiveDate
            // is missing or earlier.
            string dateWarranty = IISReport.GetWarrantyData("WSD", "");

            if (!string.IsNullOrEmpty(dateWarranty))
            {
                WSDDate = Common.GetDateFromOSString(dateWarranty);
            }

            if (WSDDate != DateTime.MinValue)
            {
                if (LiveDate.Year == 1 || WSDDate > LiveDate)
                {
                    LiveDate = WSDDate;

                }
            }

            // set obsoleteDate 
            if (obsoleteDate.Year == 1 && LiveDate.Year != 1)
            {
                // When ObsoleteDate is missing or less than a year after LiveDate, it becomes
                // LiveDate plus one year, here or in the branch below. With no LiveDate it stays
                // as read.
                obsoleteDate = LiveDate.AddYears(1);
            }
            else if (LiveDate.Year != 1 && obsoleteDate < LiveDate.AddYears(1))
            {
                obsoleteDate = LiveDate.AddYears(1);
            }

            // With neither a stored EOS date nor an obsolete date, MinValue is returned and
            // ProductLineGroup is left untouched.
            if (EOSDate.Year == 1 && obsoleteDate.Year == 1)
            {
                return EOSDate;
            }
            
            switch (CommonVariable.pl)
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
                case "AN":
                case "6U":
                case "TA":
                case "8J":
                case "EZ":
                    ProductLineGroup = "BNB";
                    break;
            }

            // BNB and BPC lines get five years after the obsolete date and all others get three.
            // For example, a LiveDate in year Y with no obsolete date gives obsolete Y+1, and an
            // NPC line then gets an EOS date no earlier than Y+4.
            int years = ((ProductLineGroup == "BNB") || (ProductLineGroup == "BPC")) ? 5 : 3;
            if ((EOSDate.Year == 1) || (EOSDate < obsoleteDate.AddYears(years)))
            {
                EOSDate = obsoleteDate.AddYears(years);
            }

            return EOSDate;
        }

    }
}
