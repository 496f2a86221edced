/*
 * Holds process-wide locale and product-line values in static fields. The static constructor runs
 * UpdateLangCountry once before first use. That method splits the combined language-country code,
 * applies a registry language override and pushes the country into ConfigParser, and callers can
 * run it again to refresh. GetPCProductLine resolves a short product line code from a registry
 * override, the machine's registry value or WMI, and caches the result.
 */
using System;
using System.Management;
using System.Text.RegularExpressions;
using System.Web.UI;
using IXVEVO.SupportFramework.Common.Utilities;
using IXVEVO.SSF.Common;
using Microsoft.Win32;

namespace JalleTro.Models
{
    public static class SystemInfo
    {
        static String m_CountryCode;
        static String m_OOBECountryCode;
        static String m_LanguageCode;
        static string _pcProductLine;
        static SystemInfo()
        {
            UpdateLangCountry();
        }

        public static String CountryCode
        {
            get
            {
                return m_CountryCode;
            }
        }
        public static String OOBECountryCode
        {
            get
            {
                return m_OOBECountryCode;
            }
        }
        public static String LanguageCode
        {
            get
            {
                return m_LanguageCode;
            }
        }

        public static String Region { get; private set; }

        /// <summary>
        /// Expects a code with the separator at index 2 and at least one country character after
        /// it, so en-US gives language en and country US. A shorter string makes Substring throw,
        /// and nothing here catches it. A SimulateLang value replaces only the language. The change
        /// is logged only when either code differs from the previous call.
        /// </summary>
        public static void UpdateLangCountry()
        {
            String prevCountryCode = (m_CountryCode == null ? String.Empty : m_CountryCode);
            String prevLanguageCode = (m_LanguageCode == null ? String.Empty : m_LanguageCode);
            String languageCountryCode = Utils.LangCountry.GetLangCountryCode();
            String simLang = String.Empty;
            if (Utils.Common.PrinterLowInkRegKey != null)
                simLang = (String)Utils.Common.PrinterLowInkRegKey.GetValue("SimulateLang", String.Empty);

            if (simLang == String.Empty)
            {
                m_LanguageCode = languageCountryCode.Substring(0, 2);
            }
            else
            {
                m_LanguageCode = simLang;

            }

            m_CountryCode = languageCountryCode.Substring(3).ToUpperInvariant();

            ConfigParser.CountryCode = m_CountryCode;

            Region = Utils.LangCountry.GetRegion(m_CountryCode);
            if (prevCountryCode != m_CountryCode || prevLanguageCode != m_LanguageCode)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("UpdateLangCountry: CountryCode=" + m_CountryCode + "; LanguageCode=" + m_LanguageCode + " previousCountryCode=" + prevCountryCode + "; previousLanguageCode=" + prevLanguageCode, IXVEVO.SSF.Common.DebugLog.IndentType.None);
            }

            m_OOBECountryCode = Utils.LangCountry.GetOOBECountryCode();
        }

        /// <summary>
        /// Retrieves the PC product line.
        /// </summary>
        /// <returns></returns>
        public static string GetPCProductLine()
        {
            // A cached non-empty value is returned at once. An empty result fails this check, so
            // the lookup runs again on the next call.
            if (!string.IsNullOrEmpty(_pcProductLine)) return _pcProductLine;

            // This initial value survives only if opening the registry key throws before the
            // assignment below; otherwise it is overwritten.
            string productLine = "6J";
            //Check if a simulated product line is set in the registry
            string simPLC = string.Empty;

            if (Utils.Common.PrinterLowInkRegKey != null)
                simPLC = (string)Utils.Common.PrinterLowInkRegKey.GetValue("SimulateProductLineCode", string.Empty);

            if (simPLC == string.Empty) //not simulated
            {
                try
                {
                    //Check DORDALIO Registry for PL value
                    using (RegistryKey plKey = Registry.LocalMachine.OpenSubKey(RegPaths.Local_HPActiveSupport))
                        productLine = (string)plKey?.GetValue("ProductLine", "");

                    // The pattern is anchored only at the start, so any value whose first 11
                    // characters are letters, digits or underscores passes, longer values
                    // included.
                    Regex regCheckForProductLine = new Regex("^[a-zA-Z0-9_]{11}");
                    if ((String.IsNullOrEmpty(productLine)) || (!regCheckForProductLine.IsMatch(productLine)))
                    {
                        productLine = "";
                    }

                    if (String.IsNullOrEmpty(productLine))
                    {
                        //DORDALIO Value is not available.  Go to WMI
                        string selectClause = "Select SystemFamily from MS_SystemInformation";

                        // Takes SystemFamily from the first WMI instance only. That value may be
                        // null, which the check below treats as empty.
                        using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\wmi", selectClause))
                        {
                            foreach (ManagementObject mo in searcher.Get())
                            {
                                productLine = (string)mo["SystemFamily"];
                                break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (DebugLog.IsDebug)
                        DebugLog.LogDebugMessage("Exception in getProductLine: " + ex.Message, DebugLog.IndentType.None);
                }
                // return productLine based on 10th and 11th char

                if (!string.IsNullOrEmpty(productLine))
                {
                    // Keeps the 10th and 11th characters; shorter values are used whole. For
                    // example, ABCDEFGHI6VX gives 6V, which the mapping below turns into 6J.
                    if (productLine.Length >= 11)
                    {
                        productLine = productLine.Substring(9, 2);
                    }

                    productLine = productLine.ToUpperInvariant();
                    if (productLine == "6V")
                    {
                        productLine = "6J";
                    }
                    else if (productLine == "7S" || productLine == "4T")
                    {
                        productLine = "KV";
                    }
                }
            }
            else
            {
                // A simulated value is used as it is, without the character extraction or
                // remapping, and it is cached like a real one.
                productLine = simPLC;
            }

            _pcProductLine = productLine;
            return productLine;
        }
    }
}
