/*
 * Country rules for the warranty checker: GetRegion maps two-letter country codes to a region, and
 * two version-gated tests decide whether a country is served. IsCountryForR6 reads the version
 * from CommonVariable.currentWarrantyCheckerVersion, while IsCountryApplicable takes it as an
 * argument and is what initializeVariables uses for isValidCountryCode. Codes are compared
 * exactly, so lower-case input matches no listed case.
 */
using System;
using WarrantyObjectChecker;
using IXVEVO.SupportFramework.Common.Utilities;

namespace WarrantyObjectChecker
{
    internal static class HPWCUtil
    {
        public static bool IsCountryForR6(string country)
        {
            System.Version warrantyCheckerVersion = CommonVariable.currentWarrantyCheckerVersion;

            if (country == "US")
                return true;
            if (warrantyCheckerVersion >= new System.Version("5.16.0.0") && country == "CA")
                return true;
            if (warrantyCheckerVersion >= new System.Version("3.1.0.0") && GetRegion(country) == "EMEA" && country != "TR")
                return true;
            if (warrantyCheckerVersion >= new System.Version("6.1.1.0") && (country == "MX" || country == "CO"))
                return true;
            if (warrantyCheckerVersion >= new System.Version("6.2.1.0") && country == "PE")
                return true;
            if (warrantyCheckerVersion >= new System.Version("6.22.0.0") && country == "CL")
                return true;

            return Predicates.CWEnabledCountry() && warrantyCheckerVersion >= new System.Version("6.22.0.0");
        }

        /// <summary>
        /// Anything not listed, including an empty or null code, maps to WW. TR counts as EMEA here
        /// even though IsCountryForR6 excludes it from its EMEA rule.
        /// </summary>
        public static string GetRegion(string country)
        {
            string region = null;
            switch (country)
            {
                case "US":
                case "CA":
                    region = "NA";
                    break;
                case "AR":
                case "BR":
                case "CL":
                case "CO":
                case "EC":
                case "MX":
                case "PE":
                    region = "LA";
                    break;
                case "CH":
                case "FR":
                case "GB":
                case "ZA":
                case "NO":
                case "IE":
                case "AT":
                case "BE":
                case "DE":
                case "DK":
                case "ES":
                case "FI":
                case "IT":
                case "NL":
                case "PL":
                case "PT":
                case "SE":
                case "TR":
                    region = "EMEA";
                    break;
                case "AU":
                case "SG":
                case "MY":
                case "HK":
                case "CN":
                case "JP":
                case "KR":
                case "IN":
                case "TH":
                case "ID":
                    region = "APJ";
                    break;
                default:
                    region = "WW";
                    break;
            }

            return region;
        }

        internal static bool IsCountryApplicable(string inCountryCode, System.Version currentWarrantyCheckerVersion)
        {
            switch (inCountryCode)
            {
                case "CL":
                    return currentWarrantyCheckerVersion >= new System.Version("6.20.0.0");
                case "CO":
                    return currentWarrantyCheckerVersion >= new System.Version("6.1.1.0");
                case "MX":
                    return currentWarrantyCheckerVersion >= new System.Version("6.1.1.0");
                case "PE":
                    return currentWarrantyCheckerVersion >= new System.Version("6.2.1.0");
                case "US":
                    return true;
                case "CA":
                    return true;
                case "AT":
                    return true;
                case "BE":
                    return true;
                case "DE":
                    return true;
                case "DK":
                    return true;
                case "ES":
                    return true;
                case "FI":
                    return true;
                case "FR":
                    return true;
                case "GB":
                    return true;
                case "ZA":
                    return true;
                case "NO":
                    return true;
                case "IE":
                    return true;
                case "IT":
                    return true;
                case "NL":
                    return true;
                case "PL":
                    return true;
                case "PT":
                    return true;
                case "SE":
                    return true;
                case "CH":
                    // CH is the only listed European country with a version gate, 5.5.0.0.
                    return currentWarrantyCheckerVersion >= new System.Version("5.5.0.0");
                case "TR":
                    return false;
                case "SG":
                    return currentWarrantyCheckerVersion >= new System.Version("6.22.0.0");
                case "MY":
                    return currentWarrantyCheckerVersion >= new System.Version("6.22.0.0");
                case "HK":
                    return currentWarrantyCheckerVersion >= new System.Version("6.22.0.0");
                case "ID":
                    return currentWarrantyCheckerVersion >= new System.Version("6.22.0.0");
                case "IN":
                    return currentWarrantyCheckerVersion >= new System.Version("6.19.0.0");
                case "CN":
                    return false;
                case "JP":
                    return currentWarrantyCheckerVersion >= new System.Version("2.3.0.0");
                case "KR":
                    return currentWarrantyCheckerVersion >= new System.Version("6.22.0.0");
                case "TH":
                    return currentWarrantyCheckerVersion >= new System.Version("6.22.0.0");
                case "AU":
                    return currentWarrantyCheckerVersion >= new System.Version("5.15.0.0");
                default:
                    return false;
            }
        }
    }
}
