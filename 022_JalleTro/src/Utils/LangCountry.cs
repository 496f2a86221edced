/*
 * Maps the user's locale and country to two-letter country codes, region codes, language codes and
 * localized country names. The OS country comes either from the Kernel32 geo API
 * (GetLangCountryCode, which GetRegion calls when it is given no code) or from the Nation registry
 * value of the system profile (GetOOBECountryCode). Two embedded XML resources back the XML
 * lookups. Each is loaded on its first use into a static field and reused on every later call. The
 * switch tables in GetRegion, getLangCountryCodeForTranslationXML, getDefaultLanguageForCountry
 * and GetOOBECountryCode fall back to WW, en-US or en when the input matches no case.
 */
using IXVEVO.SupportFramework.Common.Utilities;
using IXVEVO.SSF.Common;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;

namespace JalleTro.Utils
{
    /// <summary>
    /// Helper class to determine the country code, such as WW, US, etc for the locale of user environment.
    /// </summary>
    public class LangCountry
    {
        /// <summary>
        /// Named values for the GeoType and geoclass arguments of the imported Kernel32 geo
        /// functions declared below.
        /// </summary>
        private const int GEO_NATION = 1;
        private const int GEO_LATITUDE = 2;
        private const int GEO_Int32ITUDE = 3;
        private const int GEO_ISO2 = 4;
        private const int GEO_ISO3 = 5;
        private const int GEO_RFC1766 = 6;
        private const int GEO_LCID = 7;
        private const int GEO_FRIENDLYNAME = 8;
        private const int GEO_OFFICIALNAME = 9;
        private const int GEO_TIMEZONES = 10;
        private const int GEO_OFFICIALLANGUAGES = 11;
        private const int GEOCLASS_NATION = 16;
        private const int GEOCLASS_REGION = 14;
        private const int GEOID_NOT_AVAILABLE = -1;

        /// <summary>
        /// Structure to contain all related region names of the selected country.
        /// </summary>
        public class RegionInfo
        {
            /// <summary>
            /// Comma-joined RegionCodes texts of every Country entry that shares CountryRegion,
            /// each prefixed by a comma, so the value starts with a comma, e.g. ",A,B" for two
            /// matches.
            /// </summary>
            public string ProductRegionCodes;
            /// <summary>
            /// Region text of the requested country's entry in the mapping XML; it stays empty when
            /// no entry matches.
            /// </summary>
            public string CountryRegion;

            /// <summary>
            /// Both fields start empty rather than null, so the += concatenation and the
            /// IsNullOrEmpty check in GetProductRegionCodesForCountry work on a fresh object.
            /// </summary>
            public RegionInfo()
            {
                ProductRegionCodes = string.Empty;
                CountryRegion = string.Empty;
            }
        }

        /// <summary>
        /// Cache filled by the first GetProductRegionCodesForCountry call; while it is non-null,
        /// the method returns it without reading the XML again.
        /// </summary>
        private static RegionInfo RegionInfoObj;
        /// <summary>
        /// Country-names document, loaded from the embedded resource on the first
        /// GetLocalizedCountryName call and reused by every later call.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1802:UseLiteralsWhereAppropriate", Justification = "App standard")]
        private static XmlDocument static_GetLocalizedCountryName_countryNamesXmlDoc = null;

        /// <summary>
        /// Returns the user's geographical location identifier for the given geo class;
        /// GetLangCountryCode passes GEOCLASS_NATION.
        /// </summary>
        [DllImport("Kernel32.dll", EntryPoint = "GetUserGeoID", CharSet = CharSet.Auto)]
        static extern int GetUserGeoID(int geoclass);

        /// <summary>
        /// Binds to the ANSI entry point, so the buffer is marshalled as LPStr; cchData is the
        /// buffer capacity in characters and langid selects the language of the returned text.
        /// </summary>
        [DllImport("Kernel32.dll", EntryPoint = "GetGeoInfoA", CharSet = CharSet.Auto)]
        static extern int GetGeoInfo(int geoid, int GeoType, [MarshalAs(UnmanagedType.LPStr)]
            StringBuilder lpGeoData, int cchData, int langid);

        /// <summary>
        /// This will get the country code based on the OS Culture Info
        /// </summary>
        /// <returns></returns>
        public static string GetLangCountryCode()
        {
            // The capacity of 64 matches the cchData argument on the next line.
            StringBuilder sbData = new StringBuilder(64);
            // The API's return value is ignored, so when the call writes nothing the buffer stays
            // empty and the method returns an empty string.
            GetGeoInfo(GetUserGeoID(GEOCLASS_NATION), GEO_RFC1766, sbData, 64, System.Globalization.CultureInfo.CurrentUICulture.LCID);
            // Trimmed and lowercased, so a buffer holding "en-US" yields "en-us".
            string fullCountryCode = sbData.ToString().Trim().ToLowerInvariant();

            sbData = null;
            return fullCountryCode;
        }

        /// <summary>
        /// Convert the country code to region code.
        /// </summary>
        /// <param name="countryCode">Country code.</param>
        /// <returns>Region code</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Too many case statements.")]
        public static string GetRegion(string countryCode = "")
        {
            // Only an empty string triggers the OS lookup; a null argument skips it and reaches
            // the default case below.
            if (countryCode == string.Empty)
            {
                // Drops the first three characters of the lowercased tag and uppercases the rest:
                // "en-us" becomes "us", then "US", which maps to NA. This needs at least three
                // characters, or Substring throws.
                countryCode = GetLangCountryCode().Substring(3).ToUpperInvariant();
            }
            string region = null;
            // The match is case-sensitive, so "us" or any lowercase code falls to the default case
            // and returns WW.
            switch (countryCode)
            {
                case "US":
                case "CA":
                    {
                        region = "NA";
                        break;
                    }

                case "AR":
                case "BR":
                case "CL":
                case "CO":
                case "EC":
                case "MX":
                case "PE":
                    {
                        region = "LA";
                        break;
                    }

                case "ES":
                case "ZA":
                case "FR":
                case "TR":
                case "NL":
                case "PL":
                case "NO":
                case "IE":
                case "BE":
                case "DE":
                case "SE":
                case "GB":
                case "AT":
                case "IT":
                case "PT":
                case "CH":
                case "DK":
                case "FI":
                    {
                        region = "EMEA";
                        break;
                    }

                case "KR":
                case "TH":
                case "HK":
                case "SG":
                case "MY":
                case "CN":
                case "IN":
                case "JP":
                case "AU":
                case "ID":
                    {
                        region = "APJ";
                        break;
                    }

                // Any code not listed above, null included, maps to WW.
                default:
                    {
                        region = "WW";
                        break;
                    }
            }
            return region;
        }

        /// <summary>
        /// Get the available Region names for the selected country.
        /// </summary>
        /// <param name="country">Country code</param>
        /// <returns>Region information object</returns>
        public static RegionInfo GetProductRegionCodesForCountry(string country)
        {
            // Once any call has set RegionInfoObj, later calls return it as it is, whatever
            // country they pass.
            if (RegionInfoObj == null)
            {
                try
                {
                    var xmlDoc = new XmlDocument();
                    var asm = Assembly.GetExecutingAssembly();
                    // The embedded resource is read by its manifest name. An exception thrown
                    // while loading or parsing it is logged by the catch below, and RegionInfoObj
                    // stays null.
                    xmlDoc.Load(asm.GetManifestResourceStream("JalleTro.Resources.RegionCodeMappings.xml"));

                    // The object is assigned before the lookups, so once this line runs, later
                    // calls return it even if a step below throws.
                    RegionInfoObj = new RegionInfo();
                    // Selects the first Country child of the root whose Code child text equals the
                    // argument. The argument is placed inside single quotes in the XPath.
                    var fetchCountryRegionInfo = xmlDoc.DocumentElement.SelectSingleNode("Country[Code='" + country + "']");
                    if (fetchCountryRegionInfo != null)
                    {
                        // A matching Country without a Region child makes SelectSingleNode return
                        // null, and the resulting NullReferenceException is caught below.
                        RegionInfoObj.CountryRegion = fetchCountryRegionInfo.SelectSingleNode("Region").InnerText;
                    }
                    // An unknown country leaves CountryRegion empty, so ProductRegionCodes stays
                    // empty too.
                    if (!string.IsNullOrEmpty(RegionInfoObj.CountryRegion))
                    {
                        // Collects every Country sharing the found region, the requested one
                        // included, in document order.
                        var regionList = xmlDoc.DocumentElement.SelectNodes("Country[Region='" + RegionInfoObj.CountryRegion + "']");
                        foreach (XmlNode node in regionList)
                        {
                            // For two matching entries with RegionCodes "A" and "B", the loop
                            // builds ",A,B".
                            RegionInfoObj.ProductRegionCodes += "," + node.SelectSingleNode("RegionCodes").InnerText;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The exception is logged only in debug mode and otherwise swallowed, so
                    // callers get whatever was filled before the failure, or null.
                    if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception in GetProductRegionCodesForCountry: " + ex.Message, DebugLog.IndentType.None);
                }
            }
            return RegionInfoObj;
        }

        /// <summary>
        /// Gets the name of the localized country.
        /// </summary>
        /// <param name="countryCode">The country code.</param>
        /// <param name="languageCode">The language code.</param>
        /// <returns></returns>
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "Remove this when this member is taken care of")]
        public static string GetLocalizedCountryName(string countryCode, string languageCode)
        {
            // lazy-init static xmldoc
            if (static_GetLocalizedCountryName_countryNamesXmlDoc == null)
            {
                // The document is assigned before Load runs, so if loading throws, the field is
                // already non-null and later calls skip loading.
                static_GetLocalizedCountryName_countryNamesXmlDoc = new XmlDocument();
                // Logged only when debug logging is on.
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("loading country names from xml", DebugLog.IndentType.None);
                Assembly asm = Assembly.GetExecutingAssembly();
                // The names document is expected to have one child element per locale, each with
                // child elements named by country code.
                static_GetLocalizedCountryName_countryNamesXmlDoc.Load(asm.GetManifestResourceStream("JalleTro.Resources.Strings.CountryNames.xml"));
            }

            // see if we just have the language code, or we have language code and country code pair, for the specified locale code        
            string currentCulture = System.Globalization.CultureInfo.CurrentUICulture.Name;
            // Both branches below assign codePair again.
            string codePair = languageCode + "-" + countryCode;

            // For Chinese, or when the UI culture is exactly pt-BR, the culture name replaces the
            // language-country pair. With languageCode "zh" and UI culture "zh-TW", codePair
            // becomes "zh-TW" whatever countryCode is.
            if (languageCode == "zh" || currentCulture == "pt-BR")
            {
                codePair = currentCulture;
            }
            else
            {
                //Cat,Basque &Galician language should map to Spanish
                if (languageCode == "ca" || languageCode == "eu" || languageCode == "gl")
                {
                    // With ("ca", "ES") the lookup becomes "es-ES", then "es" if that element is
                    // missing.
                    languageCode = "es";
                }
                codePair = languageCode + "-" + countryCode;
            }



            // get the locale node
            XmlNode localeNode = static_GetLocalizedCountryName_countryNamesXmlDoc.DocumentElement.SelectSingleNode(codePair);

            // Lookup order: the full pair, then the language alone, then "en". Each step is tried
            // only when the previous one found nothing.
            if (localeNode == null)
            {
                // check for language code only
                localeNode = static_GetLocalizedCountryName_countryNamesXmlDoc.DocumentElement.SelectSingleNode(languageCode);
            }

            // can't find node so set it to 'en'
            if (localeNode == null) localeNode = static_GetLocalizedCountryName_countryNamesXmlDoc.DocumentElement.SelectSingleNode("en");

            if (localeNode != null)
            {
                // get the right country node based on the country code
                XmlNode countryNode = localeNode.SelectSingleNode(countryCode);

                // Returns the country element's text under the chosen locale. A country missing
                // from that locale does not fall back to another locale.
                if (countryNode != null) return countryNode.InnerText;
            }
            // Fixed English fallback when neither a locale node nor the country node under it is
            // found.
            return "United States";
        }

        /// <summary>
        /// Gets the lang country code for translation XML.
        /// </summary>
        /// <param name="countryCode">The country code.</param>
        /// <param name="languageCode">The language code.</param>
        /// <returns></returns>
        public static string getLangCountryCodeForTranslationXML(string countryCode, string languageCode)
        {
            // English returns en-US for every country, so ("CA", "en") and ("HK", "en") both give
            // "en-US".
            if (languageCode == "en")
            {
                return "en-US";
            }

            // Each case forces a language and sometimes a country, so the pair always names a
            // locale element of the translation XML. Localization uses the result as an XPath
            // element name.
            switch (countryCode)
            {
                case "US":
                case "ZA":
                    languageCode = "en";
                    break;
                // ("CA", "fr") gives "fr-FR". Any other non-English language is forced to en, so
                // ("CA", "de") gives "en-CA".
                case "CA":
                    if (languageCode != "en" && languageCode != "fr")
                        languageCode = "en";
                    if (languageCode == "fr")
                        countryCode = "FR";
                    break;

                // Spanish-speaking countries all use the Spain translation: ("MX", "pt") gives
                // "es-ES".
                case "CL":
                case "AR":
                case "CO":
                case "VE":
                case "EC":
                case "ES":
                case "MX":
                case "PE":
                    if (languageCode != "es")
                        languageCode = "es";
                    countryCode = "ES";
                    break;
                // Brazil keeps its own country code, so any language gives "pt-BR".
                case "BR":
                    if (languageCode != "pt")
                        languageCode = "pt";
                    break;
                // Austria shares the German translation: ("AT", "en") never gets here, and ("AT",
                // "fr") gives "de-DE".
                case "AT":
                case "DE":
                    countryCode = "DE";
                    languageCode = "de";
                    break;
                // A supported language picks its own country's translation: ("BE", "fr") gives
                // "fr-FR". Anything else becomes Dutch: ("BE", "it") gives "nl-NL".
                case "BE":
                    if (languageCode == "fr" || languageCode == "de" || languageCode == "nl")
                    {
                        countryCode = languageCode.ToUpper();
                    }
                    else
                    {
                        languageCode = "nl";
                        countryCode = languageCode.ToUpper();
                    }
                    break;
                // ("CH", "it") gives "it-IT". Languages other than fr, de and it give "de-DE".
                case "CH":
                    if (languageCode == "fr" || languageCode == "de" || languageCode == "it")
                    {
                        countryCode = languageCode.ToUpper();
                    }
                    else
                    {
                        languageCode = "de";
                        countryCode = languageCode.ToUpper();
                    }
                    break;
                // From here on, most countries keep their code and only the language is forced,
                // e.g. ("JP", "fr") gives "ja-JP" and ("NO", "de") gives "nb-NO".
                case "DK":
                    languageCode = "da";
                    break;
                case "FI":
                    languageCode = "fi";
                    break;
                case "FR":
                    languageCode = "fr";
                    break;
                case "IT":
                    languageCode = "it";
                    break;
                case "NL":
                    languageCode = "nl";
                    break;
                case "PL":
                    languageCode = "pl";
                    break;
                case "PT":
                    languageCode = "pt";
                    break;
                case "NO":
                    languageCode = "nb";
                    break;
                case "SE":
                    languageCode = "sv";
                    break;
                case "TR":
                    languageCode = "tr";
                    break;
                case "CN":
                    languageCode = "zh";
                    break;
                // Any non-English language becomes Chinese with the HK code kept, giving "zh-HK".
                case "HK":
                    if (languageCode == "en")
                    {
                        languageCode = "en";
                        countryCode = "US";
                    }
                    else
                        languageCode = "zh";
                    break;
                case "JP":
                    languageCode = "ja";
                    break;
                case "KR":
                    languageCode = "ko";
                    break;
                // Any non-English language gives "th-TH".
                case "TH":
                    if (languageCode == "en")
                    {
                        languageCode = "en";
                        countryCode = "US";
                    }
                    else
                        languageCode = "th";
                    break;
                // Any non-English language gives "id-ID".
                case "ID":
                    if (languageCode == "en")
                    {
                        languageCode = "en";
                        countryCode = "US";
                    }
                    else
                        languageCode = "id";
                    break;
                // Countries not listed, such as GB or AU with a non-English language, fall back to
                // "en-US".
                default:
                    countryCode = "US";
                    languageCode = "en";
                    break;
            }
            // The pair is joined with a hyphen, e.g. "de" and "DE" give "de-DE".
            return languageCode + "-" + countryCode;
        }

        /// <summary>
        /// Gets the default language for country.
        /// </summary>
        /// <param name="countryCode">The country code.</param>
        /// <returns></returns>
        public static string getDefaultLanguageForCountry(string countryCode)
        {
            // The default is "en"; the switch only overrides it for countries with another default
            // language.
            string locale = "en";
            switch (countryCode)
            {
                // English-speaking markets return "en" explicitly; the result is the same as the
                // default.
                case "US":
                case "CA":
                case "IE":
                case "GB":
                case "AU":
                case "SG":
                case "MY":
                case "IN":
                case "ZA":
                    locale = "en";
                    break;
                case "AR":
                case "CL":
                case "CO":
                case "EC":
                case "MX":
                case "PE":
                case "VE":
                    locale = "es";
                    break;
                case "BR":
                    locale = "pt";
                    break;
                case "AT":
                case "DE":
                    locale = "de";
                    break;
                // Belgium defaults to Dutch.
                case "BE":
                    locale = "nl";
                    break;
                case "DK":
                    locale = "da";
                    break;
                case "ES":
                    locale = "es";
                    break;
                case "FI":
                    locale = "fi";
                    break;
                // Switzerland defaults to French in this table.
                case "CH":
                case "FR":
                    locale = "fr";
                    break;
                case "IT":
                    locale = "it";
                    break;
                case "NL":
                    locale = "nl";
                    break;
                case "PL":
                    locale = "pl";
                    break;
                case "PT":
                    locale = "pt";
                    break;
                case "SE":
                    locale = "sv";
                    break;
                case "TR":
                    locale = "tr";
                    break;
                case "CN":
                    locale = "zh";
                    break;
                case "JP":
                    locale = "ja";
                    break;
                case "KR":
                    locale = "ko";
                    break;
                // Hong Kong shares the Chinese default with CN.
                case "HK":
                    locale = "zh";
                    break;
                case "TH":
                    locale = "th";
                    break;
                case "NO":
                    locale = "nb";
                    break;
                // Unlisted codes, null included, return "en"; the match is case-sensitive, so "de"
                // returns "en".
                default:
                    locale = "en";
                    break;

            }
            return locale;
        }

        /// <summary>
        /// Get oOBE Country Code.
        /// </summary>
        /// <returns>OOBE Country Code value.</returns>
        public static string GetOOBECountryCode()
        {
            // Reads the Nation value under the profile of the well-known LocalSystem SID
            // (S-1-5-18) in HKEY_USERS. The value defaults to an empty string when it is absent.
            // If the key itself is missing, OpenSubKey returns null and the chained GetValue
            // throws to the caller.
            string geoName = Microsoft.Win32.Registry.Users.OpenSubKey("S-1-5-18\\Control Panel\\International\\Geo")
                .GetValue("Nation", "").ToString();

            // The Nation value is matched as a decimal string against the table below; e.g. "244"
            // returns "US" and "94" returns "DE".
            switch (geoName)
            {
                case "3":
                    return "AF";
                case "6":
                    return "AL";
                case "8":
                    return "AD";
                case "9":
                    return "AO";
                case "10":
                    return "AS";
                case "10028789":
                    return "AX";
                case "4":
                    return "DZ";
                case "15":
                    return "AI";
                case "2":
                    return "AG";
                case "11":
                    return "AR";
                case "7":
                    return "AM";
                case "1":
                    return "AW";
                case "12":
                    return "AU";
                case "14":
                    return "AT";
                case "5":
                    return "AZ";
                case "19":
                    return "BW";
                case "22":
                    return "BS";
                case "17":
                    return "BH";
                case "23":
                    return "BD";
                case "18":
                    return "BB";
                case "28":
                    return "BJ";
                case "29":
                    return "BY";
                case "21":
                    return "BE";
                case "24":
                    return "BZ";
                case "20":
                    return "BM";
                case "26":
                    return "BO";
                case "27":
                    return "MM";
                case "25":
                    return "BA";
                case "32":
                    return "BR";
                case "34":
                    return "BT";
                case "35":
                    return "BG";
                case "37":
                    return "BN";
                case "38":
                    return "BI";
                case "40":
                    return "KH";
                case "39":
                    return "CA";
                case "41":
                    return "TD";
                case "43":
                    return "CG";
                case "44":
                    return "CD";
                case "47":
                    return "KY";
                case "46":
                    return "CL";
                case "45":
                    return "CN";
                case "49":
                    return "CM";
                case "50":
                    return "KM";
                case "135":
                    return "CX";
                case "48":
                    return "CC";
                case "51":
                    return "CO";
                case "58":
                    return "CK";
                case "54":
                    return "CR";
                case "55":
                    return "CF";
                case "56":
                    return "CU";
                case "57":
                    return "CV";
                case "108":
                    return "HR";
                case "59":
                    return "CY";
                case "75":
                    return "CZ";
                case "61":
                    return "DK";
                case "62":
                    return "DJ";
                case "63":
                    return "DM";
                case "65":
                    return "DO";
                case "66":
                    return "EC";
                case "67":
                    return "EG";
                case "69":
                    return "GQ";
                case "71":
                    return "ER";
                case "72":
                    return "SV";
                case "73":
                    return "ET";
                case "70":
                    return "EE";
                case "78":
                    return "FJ";
                case "77":
                    return "FI";
                case "80":
                    return "FM";
                case "81":
                    return "FO";
                case "84":
                    return "FR";
                case "76":
                    return "GF";
                case "86":
                    return "GM";
                case "87":
                    return "GA";
                case "88":
                    return "GE";
                case "94":
                    return "DE";
                case "89":
                    return "GH";
                case "98":
                    return "GR";
                case "90":
                    return "GI";
                case "91":
                    return "GD";
                case "93":
                    return "GL";
                case "96":
                    return "GP";
                case "99":
                    return "GT";
                case "100":
                    return "GN";
                case "101":
                    return "GY";
                case "103":
                    return "HT";
                case "106":
                    return "HN";
                case "104":
                    return "HK";
                case "109":
                    return "HU";
                case "110":
                    return "IS";
                case "113":
                    return "IN";
                case "114":
                    return "IO";
                case "111":
                    return "ID";
                case "116":
                    return "IR";
                case "119":
                    return "CI";
                case "121":
                    return "IQ";
                case "68":
                    return "IE";
                case "117":
                    return "IL";
                case "118":
                    return "IT";
                case "124":
                    return "JM";
                case "122":
                    return "JP";
                case "126":
                    return "JO";
                case "137":
                    return "KZ";
                case "129":
                    return "KE";
                case "131":
                    return "KP";
                case "133":
                    return "KI";
                case "134":
                    return "KR";
                case "136":
                    return "KW";
                case "130":
                    return "KG";
                case "138":
                    return "LA";
                case "140":
                    return "LV";
                case "139":
                    return "LB";
                case "141":
                    return "LT";
                case "142":
                    return "LR";
                case "145":
                    return "LI";
                case "146":
                    return "LS";
                case "147":
                    return "LU";
                case "148":
                    return "LY";
                case "151":
                    return "MO";
                case "149":
                    return "MG";
                case "167":
                    return "MY";
                case "160":
                    return "MU";
                case "165":
                    return "MV";
                case "166":
                    return "MX";
                case "152":
                    return "MD";
                case "156":
                    return "MW";
                case "158":
                    return "MC";
                case "154":
                    return "MN";
                case "155":
                    return "MS";
                case "157":
                    return "ML";
                case "159":
                    return "MA";
                case "162":
                    return "MR";
                case "163":
                    return "MT";
                case "176":
                    return "NL";
                case "168":
                    return "MZ";
                case "169":
                    return "AN";
                case "170":
                    return "NC";
                case "178":
                    return "NP";
                case "180":
                    return "NR";
                case "183":
                    return "NZ";
                case "182":
                    return "NI";
                case "175":
                    return "NG";
                case "52":
                    return "MP";
                case "177":
                    return "NO";
                case "164":
                    return "OM";
                case "190":
                    return "PK";
                case "161498099":
                    return "PS";
                case "192":
                    return "PA";
                case "194":
                    return "PG";
                case "185":
                    return "PY";
                case "187":
                    return "PE";
                case "195":
                    return "PW";
                case "196":
                    return "GW";
                case "201":
                    return "PH";
                case "191":
                    return "PL";
                case "193":
                    return "PT";
                case "202":
                    return "PR";
                case "197":
                    return "QA";
                case "198":
                    return "RE";
                case "200":
                    return "RO";
                case "203":
                    return "RU";
                case "204":
                    return "RW";
                case "207":
                    return "KN";
                case "208":
                    return "SC";
                case "210":
                    return "SN";
                case "214":
                    return "SM";
                case "218":
                    return "LC";
                case "248":
                    return "VC";
                case "259":
                    return "WS";
                case "205":
                    return "SA";
                case "215":
                    return "SG";
                case "143":
                    return "SK";
                case "212":
                    return "SI";
                case "213":
                    return "SL";
                case "30":
                    return "SB";
                case "209":
                    return "ZA";
                case "216":
                    return "SO";
                case "217":
                    return "ES";
                case "219":
                    return "SD";
                case "42":
                    return "LK";
                case "181":
                    return "SR";
                case "220":
                    return "SJ";
                case "221":
                    return "SE";
                case "222":
                    return "SY";
                case "223":
                    return "CH";
                case "232":
                    return "TG";
                case "237":
                    return "TW";
                case "228":
                    return "TJ";
                case "227":
                    return "TH";
                case "225":
                    return "TT";
                case "231":
                    return "TO";
                case "233":
                    return "ST";
                case "234":
                    return "TN";
                case "235":
                    return "TR";
                case "236":
                    return "TV";
                case "238":
                    return "TM";
                case "239":
                    return "TZ";
                case "229":
                    return "TC";
                case "240":
                    return "UG";
                case "241":
                    return "UA";
                case "224":
                    return "AE";
                case "242":
                    return "GB";
                case "244":
                    return "US";
                case "245":
                    return "BF";
                case "246":
                    return "UY";
                case "247":
                    return "UZ";
                case "174":
                    return "VU";
                case "206":
                    return "PM";
                case "249":
                    return "VE";
                case "251":
                    return "VN";
                case "250":
                    return "VG";
                case "252":
                    return "VI";
                case "253":
                    return "VA";
                case "254":
                    return "NA";
                case "257":
                    return "EH";
                case "260":
                    return "SZ";
                case "261":
                    return "YE";
                case "263":
                    return "ZM";
                case "264":
                    return "ZW";
                case "270":
                    return "ME";
                case "271":
                    return "RS";
                case "301":
                    return "AQ";
                case "306":
                    return "BV";
                case "315":
                    return "FK";
                case "318":
                    return "PF";
                case "319":
                    return "TF";
                case "322":
                    return "GU";
                case "324":
                    return "GG";
                case "325":
                    return "HM";
                case "328":
                    return "JE";
                case "330":
                    return "MQ";
                case "331":
                    return "YT";
                case "335":
                    return "NU";
                case "336":
                    return "NF";
                case "339":
                    return "PN";
                case "342":
                    return "GS";
                case "343":
                    return "SH";
                case "347":
                    return "TK";
                case "352":
                    return "WF";
                case "15126":
                    return "IM";
                case "19618":
                    return "MK";
                case "31706":
                    return "MF";
                case "161832015":
                    return "BL";
                case "161832256":
                    return "UM";
                // An empty or unlisted Nation value returns "WW", the same worldwide fallback
                // GetRegion uses.
                default:
                    return "WW";
            }
        }
        /// <summary>
        /// Turns the app's stored language code into the form used for the web, special-casing the
        /// three Chinese variants and passing every other value through lowercased.
        /// </summary>
        public static string getMappedLanguageCode()
        {
            // The null-conditional call yields null when SystemInfo.LanguageCode is null. A null
            // value matches no case, so the method then returns null.
            String culture = JalleTro.Models.SystemInfo.LanguageCode?.ToLowerInvariant();
            String cultureInWeb = culture;
            // "cn" maps to simplified Chinese, while "tw" and "hk" both map to traditional
            // Chinese.
            switch (culture)
            {
                case "cn":
                    cultureInWeb = "zh-hans";
                    break;
                case "tw":
                    cultureInWeb = "zh-hant";
                    break;
                case "hk":
                    cultureInWeb = "zh-hant";
                    break;
            }
            // For unmatched codes this is the lowercased input, e.g. "DE" returns "de".
            return cultureInWeb;
        }

    }
}
