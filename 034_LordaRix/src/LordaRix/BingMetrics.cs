/*
 * Builds a diagnostic status string for a search-offer popup, and separately finds the Windows
 * user SID of a running support app. GetBrowserErrorInfo is the entry point. It reads the popup's
 * registry values, asks BingCheckCommon which browsers are installed, and calls GetDefaultBrowser,
 * GetbrowserPlugin, GetFirefoxSearchEnabledStatus and GetChromePluginEnabledStatus, appending each
 * short result in a fixed order. The Chrome checks go through ParseChromeFile, which reads
 * extension state from the Default profile's Preferences JSON. The Firefox checks read
 * profiles.ini and extensions.json of the first listed profile. GetSIDValue locates a WWAHost
 * process through WMI, duplicates its token and converts the token user's SID to text;
 * GetDefaultBrowserV2 and IsOperaInstalled extend default-browser detection to msedge and opera
 * ProgIds.
 */
namespace LordaRix
{
    using BingPopup;
    using IXVEVO.SupportFramework.Common.Utilities;
    using IXVEVO.SSF.Common;
    using Microsoft.Win32;
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Management;
    using System.Runtime.InteropServices;
    using System.Security.Permissions;
    using System.Text;
    using System.Web.Script.Serialization;

    /// <summary>
    /// Class to construct the metric for the new Popup
    /// </summary>
    internal class BingMetrics
    {
        /// <summary>
        /// https://msdn.microsoft.com/en-us/library/windows/desktop/aa379626(v=vs.85).aspx
        /// Prior to Windows 8, duplicated tokens are assigned a SecurityIdentification impersonation level no matter what impersonation level is requested, and the requesting process must have the SeImpersonatePrivilege privilege. In Windows 8, duplicated tokens are assigned the impersonation level requested and the SeImpersonatePrivilege privilege is not required.
        /// </summary>
        private const UInt32 TOKEN_DUPLICATE = 0x0002;

        /// <summary>
        /// Requested on the duplicated token in GetPrimaryToken. This right is what lets
        /// GetTokenInformation read the TokenUser class from that token in GetSidFromPid.
        /// </summary>
        private const UInt32 TOKEN_QUERY = 0x0008;
        /// <summary>
        /// OR-ed with TOKEN_DUPLICATE and TOKEN_QUERY when the process token is duplicated as a
        /// primary token, so the requested access is 0x1 | 0x2 | 0x8 = 0xB.
        /// </summary>
        private const uint TOKEN_ASSIGN_PRIMARY = 0x00000001;

        #region Structure
        /// <summary>
        /// Members take the values 0 to 3 in the native order. GetPrimaryToken casts one of them to
        /// Int32 for DuplicateTokenEx, so reordering them would change the level requested.
        /// </summary>
        internal enum SECURITY_IMPERSONATION_LEVEL
        {
            SecurityAnonymous,
            SecurityIdentification,
            SecurityImpersonation,
            SecurityDelegation
        }

        /// <summary>
        /// Passed by reference to DuplicateTokenEx with a sequential layout that mirrors the native
        /// struct. nLength must hold the marshaled size, which GetPrimaryToken sets with
        /// Marshal.SizeOf before the call.
        /// </summary>
        internal struct SECURITY_ATTRIBUTES
        {
            public UInt32 nLength;
            /// <summary>
            /// Left as IntPtr.Zero by GetPrimaryToken, so the new token gets a default security
            /// descriptor.
            /// </summary>
            public IntPtr lpSecurityDescriptor;
            /// <summary>
            /// A C# bool field marshals as a four-byte Win32 BOOL by default, which keeps the
            /// native layout. It stays false, so the duplicated handle is not inheritable.
            /// </summary>
            public bool bInheritHandle;
        }

        /// <summary>
        /// Read out of the TokenUser buffer. Sid is a pointer into that same unmanaged buffer, so
        /// it is valid only until GetSidFromPid frees the buffer.
        /// </summary>
        public struct SID_AND_ATTRIBUTES
        {
            internal IntPtr Sid;
            internal int Attributes;
        }

        /// <summary>
        /// Matches what GetTokenInformation writes for TokenUser: a single SID_AND_ATTRIBUTES at
        /// the start of the buffer, which Marshal.PtrToStructure copies out.
        /// </summary>
        public struct TOKEN_USER
        {
            public SID_AND_ATTRIBUTES User;
        }

        /// <summary>
        /// The explicit values 1 and 2 match the native TOKEN_TYPE. GetPrimaryToken passes
        /// TokenPrimary as an Int32.
        /// </summary>
        internal enum TOKEN_TYPE
        {
            TokenPrimary = 1,
            TokenImpersonation = 2
        }

        /// <summary>
        /// Numbering starts at 1 and each later member takes the next integer, as in the native
        /// enumeration. Inserting or reordering members would make GetTokenInformation fill the
        /// buffer with a different structure. Only TokenUser is used here.
        /// </summary>
        private enum TOKEN_INFORMATION_CLASS
        {
            /// <summary>
            /// The buffer receives a TOKEN_USER structure that contains the user account of the token.
            /// </summary>
            TokenUser = 1,

            /// <summary>
            /// The buffer receives a TOKEN_GROUPS structure that contains the group accounts associated with the token.
            /// </summary>
            TokenGroups,

            /// <summary>
            /// The buffer receives a TOKEN_PRIVILEGES structure that contains the privileges of the token.
            /// </summary>
            TokenPrivileges,

            /// <summary>
            /// The buffer receives a TOKEN_OWNER structure that contains the default owner security identifier (SID) for newly created objects.
            /// </summary>
            TokenOwner,

            /// <summary>
            /// The buffer receives a TOKEN_PRIMARY_GROUP structure that contains the default primary group SID for newly created objects.
            /// </summary>
            TokenPrimaryGroup,

            /// <summary>
            /// The buffer receives a TOKEN_DEFAULT_DACL structure that contains the default DACL for newly created objects.
            /// </summary>
            TokenDefaultDacl,

            /// <summary>
            /// The buffer receives a TOKEN_SOURCE structure that contains the source of the token. TOKEN_QUERY_SOURCE access is needed to retrieve this information.
            /// </summary>
            TokenSource,

            /// <summary>
            /// The buffer receives a TOKEN_TYPE value that indicates whether the token is a primary or impersonation token.
            /// </summary>
            TokenType,

            /// <summary>
            /// The buffer receives a SECURITY_IMPERSONATION_LEVEL value that indicates the impersonation level of the token. If the access token is not an impersonation token, the function fails.
            /// </summary>
            TokenImpersonationLevel,

            /// <summary>
            /// The buffer receives a TOKEN_STATISTICS structure that contains various token statistics.
            /// </summary>
            TokenStatistics,

            /// <summary>
            /// The buffer receives a TOKEN_GROUPS structure that contains the list of restricting SIDs in a restricted token.
            /// </summary>
            TokenRestrictedSids,

            /// <summary>
            /// The buffer receives a DWORD value that indicates the Terminal Services session identifier that is associated with the token.
            /// </summary>
            TokenSessionId
        }
        #endregion // Structure

        #region P-Invoke

        /// <summary>
        /// Fills a caller-supplied buffer of tokeInfoLength bytes. reqLength receives the size
        /// actually needed, and a buffer that is too small makes the call return false.
        /// </summary>
        [DllImport("advapi32", CharSet = CharSet.Auto)]
        private static extern bool GetTokenInformation(IntPtr hToken, TOKEN_INFORMATION_CLASS tokenInfoClass, IntPtr TokenInformation, int tokeInfoLength, ref int reqLength);

        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error report why opening the token failed.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool OpenProcessToken(IntPtr ProcessHandle, UInt32 DesiredAccess, ref IntPtr TokenHandle);

        /// <summary>
        /// The text SID comes back through a ref string marshaled as LPTStr. CharSet.Auto binds the
        /// wide-character entry point, so both sides agree on the character width.
        /// </summary>
        [DllImport("advapi32", CharSet = CharSet.Auto)]
        private static extern bool ConvertSidToStringSid(IntPtr pSID, [In, Out, MarshalAs(UnmanagedType.LPTStr)] ref string pStringSid);

        /// <summary>
        /// Used to close the process token once DuplicateTokenEx has made its copy.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr hObject);

        /// <summary>
        /// Impersonation level and token type are plain Int32 values, so the enum casts in
        /// GetPrimaryToken decide them. phNewToken receives the new handle, or stays IntPtr.Zero on
        /// failure.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool DuplicateTokenEx(IntPtr hExistingToken, uint dwDesiredAccess, ref SECURITY_ATTRIBUTES lpThreadAttributes, Int32 ImpersonationLevel, Int32 dwTokenType, ref IntPtr phNewToken);

        #endregion // P-Invoke

        /// <summary>
        /// Create Browser & plugin info for metrics
        /// </summary>
        /// <returns>Browser & plugin info</returns>
        public static string GetBrowserErrorInfo()
        {
            // Every failure inside this block goes to the catch, including a malformed date or a
            // short partner code. The whole metric then becomes an empty string and the partly
            // built text is dropped.
            try
            {
                // The metric is B6_, LastResult, an underscore, ScheduledTask, then parts with no
                // separators. For example: LastResult 00, ScheduledTask 1, both browsers, Chrome
                // default, equal dates, plugin parts 0, 0, 0 and 8, OfferEligibility 1,
                // InstallType 1, reminders 0, response 1, no partner code and a true beta flag.
                // These give B6_00_131200081101031.
                StringBuilder bingOutputMetric = new StringBuilder();
                // Base key built with the segment from Common.Set64BitPath. The popup values sit
                // under its Resources\BingPopup subkey, and the BingSearch key is a sibling of the
                // base built the same way.
                string errorbingMetricName = "SOFTWARE\\" + Common.Set64BitPath() + "HP\\HPActiveSupport";
                RegistryKey errorResourceRegKey = Registry.LocalMachine.OpenSubKey(errorbingMetricName + "\\Resources\\BingPopup");
                // Without the popup key no popup values exist. The else-if below then writes a
                // fixed default only when the BingSearch key exists; if neither key exists, the
                // result is an empty string.
                if (errorResourceRegKey != null)
                {
                    // A missing LastResult yields FF. That value later decides whether an empty
                    // MastiffResponseResult becomes F or 0.
                    string lastResult = errorResourceRegKey.GetValue("LastResult", "FF").ToString();
                    bingOutputMetric.Append("B6_" + lastResult);

                    // The underscore keeps ScheduledTask apart from a LastResult of any length.
                    // From here on, parts are appended with no separator, so their positions
                    // depend on each earlier part's width.
                    string inSchdeluedTask = errorResourceRegKey.GetValue("ScheduledTask", "0").ToString();
                    bingOutputMetric.Append("_" + inSchdeluedTask);
                    //2 First Available browser plugins
                    int isChromeInstalled = 0;
                    bool installedChrome = BingCheckCommon.IsChromeInstalled();
                    bool installedFirefox = BingCheckCommon.IsFirefoxInstalled();
                    // Installed browsers are encoded as a sum of bits, Chrome 1 and Firefox 2:
                    // none gives 0, Chrome only 1, Firefox only 2, both 3. A single digit is
                    // appended.
                    if (installedChrome && installedFirefox)
                    {
                        isChromeInstalled = 3;
                    }
                    else if (installedFirefox)
                    {
                        isChromeInstalled = 2;
                    }
                    else if (installedChrome)
                    {
                        isChromeInstalled = 1;
                    }

                    bingOutputMetric.Append(isChromeInstalled);
                    //3 default browser
                    int defaultBrowser = GetDefaultBrowser();
                    // GetDefaultBrowser returns only 0, 1 or 2, so this part is one digit. The V2
                    // codes 3 and 4 cannot appear here.
                    bingOutputMetric.Append(defaultBrowser);

                    //4 last shown date under BingSearch regsitry
                    int bingSearchCheck = 0;
                    // When the BingSearch key is absent, bingSearchCheck stays 0.
                    RegistryKey rkBingSearch = Registry.LocalMachine.OpenSubKey("SOFTWARE\\" + Common.Set64BitPath() + "HP\\BingSearch");
                    if (rkBingSearch != null)
                    {
                        // A missing BingLastShownDate falls back to DateTime.MinValue, so a
                        // missing date and a stored minimum date compare the same. Stored text is
                        // parsed with en-US rules, for example month before day.
                        DateTime lastShownDateUnderBingSearch = DateTime.Parse(rkBingSearch.GetValue("BingLastShownDate", DateTime.MinValue).ToString(),
                             new System.Globalization.CultureInfo("en-US"));
                        DateTime lastShownDateUnderBingPopUp = DateTime.Parse(errorResourceRegKey.GetValue("BingLastShownDate", DateTime.MinValue).ToString(),
                        new System.Globalization.CultureInfo("en-US"));
                        // Outcomes: 2 when both dates are equal and set. 1 when the BingSearch
                        // date is later, or only BingSearch holds a value. 0 when neither is set
                        // or the popup date is later, because no branch matches that last case.
                        if (lastShownDateUnderBingPopUp == DateTime.MinValue && lastShownDateUnderBingSearch == DateTime.MinValue)
                        {
                            bingSearchCheck = 0;
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("lastShownDateUnderBingSearch and lastShownDateUnderBingPopUp are empty");
                            }

                            // Both parsed dates equal MinValue here. A BingSearch value that
                            // exists still counts as present and gives 1, but only when the popup
                            // key has no BingLastShownDate value at all.
                            if (rkBingSearch.GetValue("BingLastShownDate") != null && errorResourceRegKey.GetValue("BingLastShownDate") == null)
                            {
                                bingSearchCheck = 1;
                                if (DebugLog.IsDebug)
                                {
                                    DebugLog.LogDebugMessage("lastShownDateUnderBingSearch exist and lastShownDateUnderBingPopUp not exist");
                                }
                            }
                        }
                        else if (lastShownDateUnderBingPopUp == lastShownDateUnderBingSearch)
                        {
                            bingSearchCheck = 2;
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("lastShownDateUnderBingSearch is equal to lastShownDateUnderBingPopUp");
                            }
                        }
                        else if (lastShownDateUnderBingSearch > lastShownDateUnderBingPopUp)
                        {
                            bingSearchCheck = 1;
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("lastShownDateUnderBingSearch is greater than lastShownDateUnderBingPopUp");
                            }
                        }
                    }

                    //5 check the install type
                    string installType = errorResourceRegKey.GetValue("InstallType", "1").ToString();

                    //6 check chrome plugin enabled status
                    string chromePluginEnabledStatus = GetbrowserPlugin(true);
                    // GetbrowserPlugin returns one hex digit built from four flags, or an empty
                    // string on failure. An empty result moves every later character one position
                    // left.
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("GetchromePlugin:" + chromePluginEnabledStatus);
                    }

                    //7 check firefox plugin enabled status
                    string firefoxPluginEnabledStatus = GetbrowserPlugin(false);
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("GetfirefoxPlugin:" + firefoxPluginEnabledStatus);
                    }

                    //8 check firefox search provider enabled status
                    int firefoxSearchEnabledStatus = GetFirefoxSearchEnabledStatus();
                    // Yields 0 to 3 depending on which of the two Firefox extension files exist
                    // and report enabled.
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("GetfirefoxSearchEnabledStatus:" + firefoxSearchEnabledStatus.ToString());
                    }

                    //9 check chrome search provider enabled status
                    string chromeEnabledStatus = GetChromePluginEnabledStatus(installType);
                    // Also one hex digit, or an empty string when any Chrome state is outside 0
                    // and 1 or reading fails.
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("GetChromePluginEnabledStatus:" + chromeEnabledStatus);
                    }

                    // 10,11,12,13 browser plugins/engines status based on device settings
                    bingOutputMetric.Append(bingSearchCheck).Append(chromePluginEnabledStatus).Append(firefoxPluginEnabledStatus).Append(firefoxSearchEnabledStatus).Append(chromeEnabledStatus);

                    //14 OfferEligibility
                    string offerEligibility = errorResourceRegKey.GetValue("OfferEligibility", "0").ToString();
                    // GetValue's default of 0 covers a missing value. Only a value stored as empty
                    // text leaves this part out.
                    if (!string.IsNullOrEmpty(offerEligibility))
                    {
                        bingOutputMetric.Append(offerEligibility);
                    }

                    //install type is 15
                    if (!string.IsNullOrEmpty(installType))
                    {
                        // Same text that chose the Chrome extension IDs above. It is skipped only
                        // when stored as empty text.
                        bingOutputMetric.Append(installType);
                    }

                    //16-ReminderCountonAccept
                    string userRetryCount = errorResourceRegKey.GetValue("ReminderCountOnAccept", "0").ToString();
                    // Only a stored empty string reaches here, because a missing value already
                    // defaulted to 0.
                    if (string.IsNullOrEmpty(userRetryCount))
                    {
                        userRetryCount = "0";
                    }

                    bingOutputMetric.Append(userRetryCount);

                    //17-MastiffResponseResult
                    string mastiffResponseResult = errorResourceRegKey.GetValue("MastiffResponseResult", "").ToString();
                    // An empty or missing MastiffResponseResult becomes F when LastResult was FF,
                    // whether stored as FF or defaulted, and 0 otherwise. The chosen value also
                    // drives the partner code below.
                    if (string.IsNullOrEmpty(mastiffResponseResult))
                    {
                        if (lastResult.Equals("FF"))
                        {
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("LastResult not exist");
                            }

                            mastiffResponseResult = "F";
                        }
                        else
                        {
                            mastiffResponseResult = "0";
                        }
                    }

                    bingOutputMetric.Append(mastiffResponseResult);

                    //18-PartnerCode
                    string partnerCode = errorResourceRegKey.GetValue("PartnerCode", "").ToString();
                    // When no partner code is stored, it is derived from the response result: 1
                    // gives 03; 2, 3 or 4 give 01; 0 or F give FF. Any other result leaves it
                    // empty, and nothing is appended for this part.
                    if (string.IsNullOrEmpty(partnerCode))
                    {
                        if (mastiffResponseResult.Equals("1"))
                        {
                            partnerCode = "03";
                        }
                        else if (mastiffResponseResult.Equals("2") || mastiffResponseResult.Equals("3") || mastiffResponseResult.Equals("4"))
                        {
                            partnerCode = "01";
                        }
                        else if (mastiffResponseResult.Equals("0") || mastiffResponseResult.Equals("F"))
                        {
                            partnerCode = "FF";
                        }
                    }
                    else
                    {
                        // A stored code keeps its last two characters, so ABC12 gives 12.
                        // Substring needs at least two characters; a one-character value throws,
                        // and the catch returns an empty metric.
                        partnerCode = partnerCode.Substring(partnerCode.Length - 2, 2);
                    }

                    bingOutputMetric.Append(partnerCode);

                    //19-IsBetaUser
                    string isBetaUser = errorResourceRegKey.GetValue("IsBetaUser", "").ToString();
                    // Beta flag: true in any letter case gives 1, any other stored text gives 0,
                    // and a missing or empty value gives 2.
                    if (!string.IsNullOrEmpty(isBetaUser))
                    {
                        if (isBetaUser.ToLowerInvariant().Equals("true"))
                        {
                            bingOutputMetric.Append("1");
                        }
                        else
                        {
                            bingOutputMetric.Append("0");
                        }
                    }
                    else
                    {
                        bingOutputMetric.Append("2");
                    }
                }
                else if (Registry.LocalMachine.OpenSubKey("SOFTWARE\\" + Common.Set64BitPath() + "HP\\BingSearch") != null)
                {
                    // Fixed text used when only the BingSearch key exists, so the metric still
                    // starts with B6_ followed by an FF result.
                    bingOutputMetric.Append("B6_FF_00010000000FFFF");
                }

                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("the browser info " + bingOutputMetric.ToString());
                }

                return bingOutputMetric.ToString();
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("the exception in GetBrowserErrorInfo " + ex.Message);
                }
            }

            // Reached only after an exception. Callers get an empty string, never a partial
            // metric.
            return string.Empty;
        }

        /// <summary>
        /// Create browser plugin info for metrics
        /// </summary>
        /// <param name="isChrome">If true then check chrome settings else check firefoxx</param>
        /// <returns>Validated browser settings</returns>
        private static string GetbrowserPlugin(bool isChrome)
        {
            // BingCheckCommon exceptions land in the catch, which returns an empty string instead
            // of a digit.
            try
            {
                StringBuilder output = new StringBuilder();

                bool browserSearchProvider;
                bool browserSearchPlugin;
                bool oldBrowserSearchProvider;
                bool oldBrowserSearchPlugin;

                // The same four checks run for either browser. The bool passed to each
                // BingCheckCommon call selects the new variant (true) or the old one (false).
                if (isChrome)
                {
                    // chrome new search provider
                    browserSearchProvider = BingCheckCommon.IsSpecificHomePageExists_Chrome(true);

                    // chrome new search plugin
                    browserSearchPlugin = BingCheckCommon.IsSpecificExtensionExist_Chrome(true);

                    // chrome old search provider
                    oldBrowserSearchProvider = BingCheckCommon.IsSpecificHomePageExists_Chrome(false);

                    // chrome old search plugin
                    oldBrowserSearchPlugin = BingCheckCommon.IsSpecificExtensionExist_Chrome(false);
                }
                else
                {
                    // firefox new search provider
                    browserSearchProvider = BingCheckCommon.IsSpecificHomePageExists_FireFox(true);

                    // firefox new search plugin
                    browserSearchPlugin = BingCheckCommon.IsSpecificExtensionExists_FireFox(true);

                    // firefox old search provider
                    oldBrowserSearchProvider = BingCheckCommon.IsSpecificHomePageExists_FireFox(false);

                    // firefox old search plugin
                    oldBrowserSearchPlugin = BingCheckCommon.IsSpecificExtensionExists_FireFox(false);
                }

                // Bits are written most significant first: old plugin, old provider, new plugin,
                // new provider.
                output.Append(oldBrowserSearchPlugin ? "1" : "0").Append(oldBrowserSearchProvider ? "1" : "0").Append(browserSearchPlugin ? "1" : "0").Append(browserSearchProvider ? "1" : "0");

                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage(isChrome ? "ChromePlugin:" + output.ToString() : "Firefoxplugin:" + output.ToString());
                }

                // The flags are parsed as binary, then printed as hex. Old plugin and new provider
                // alone give 1001, which is 9 and prints 9; all four give 1111, which is 15 and
                // prints F. Four bits always fit a single hex digit.
                return string.Format("{0:X}", Convert.ToInt32(output.ToString(), 2)).ToString();
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("the exception in GetbrowserPlugin " + ex.Message);
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the default browser set on the machine.
        /// </summary>
        /// <returns>Default browser with chrome set as 1 firefox as 2 and 0 if not set</returns>
        private static int GetDefaultBrowser()
        {
            // Stays 0 when the key, the ProgId or a match is missing, and when any exception is
            // caught.
            int defaultBrowser = 0;
            try
            {
                // A non-empty SID sends the lookup to that user's hive under HKEY_USERS. An empty
                // SID falls back to HKEY_CURRENT_USER of the running process.
                string SIDValue = Common.GetCurrentUserSID();
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("SIDValue:" + SIDValue);
                }

                RegistryKey userChoiceKey;

                if (string.IsNullOrEmpty(SIDValue))
                {
                    userChoiceKey = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\Shell\\Associations\\UrlAssociations\\http\\UserChoice");
                }
                else
                {
                    userChoiceKey = Registry.Users.OpenSubKey(SIDValue + "\\Software\\Microsoft\\Windows\\Shell\\Associations\\UrlAssociations\\http\\UserChoice");
                }

                if (userChoiceKey != null)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("userChoiceKey:" + userChoiceKey.ToString());
                    }

                    // The http UserChoice ProgId names the application chosen to open http links.
                    object defaultBrowserProgID = userChoiceKey.GetValue("ProgId");

                    if (defaultBrowserProgID != null)
                    {
                        // Matching is a lower-cased substring test, with chrome checked before
                        // firefox. ChromeHTML gives 1, FirefoxURL-abc gives 2, and any other
                        // ProgId leaves 0. No check is made that the browser is installed.
                        if (defaultBrowserProgID.ToString().ToLower().Contains("chrome"))
                        {
                            defaultBrowser = 1;

                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("defaultBrowser:chrome");
                            }
                        }
                        else if (defaultBrowserProgID.ToString().ToLower().Contains("firefox"))
                        {
                            defaultBrowser = 2;

                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("defaultBrowser:firefox");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("the exception in GetDefaultBrowser:" + ex.Message);
                }
            }

            return defaultBrowser;
        }

        /// <summary>
        /// Gets the default browser set on the machine.
        /// </summary>
        /// <returns>Default browser with chrome set as 1 firefox as 2 and 0 if not set</returns>
        public static int GetDefaultBrowserV2()
        {
            // Codes: 0 for none or unknown, 1 chrome, 2 firefox, 3 msedge, 4 opera. Unlike
            // GetDefaultBrowser, each code also needs a sign that the browser is present.
            int defaultBrowser = 0;
            try
            {
                string SIDValue = Common.GetCurrentUserSID();
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("SIDValue:" + SIDValue);
                }

                RegistryKey userChoiceKey;

                if (string.IsNullOrEmpty(SIDValue))
                {
                    userChoiceKey = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\Shell\\Associations\\UrlAssociations\\http\\UserChoice");
                }
                else
                {
                    userChoiceKey = Registry.Users.OpenSubKey(SIDValue + "\\Software\\Microsoft\\Windows\\Shell\\Associations\\UrlAssociations\\http\\UserChoice");
                }

                if (userChoiceKey != null)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("userChoiceKey:" + userChoiceKey.ToString());
                    }

                    // The same ProgId read as GetDefaultBrowser, from the same SID-chosen hive.
                    object defaultBrowserProgID = userChoiceKey.GetValue("ProgId");

                    if (defaultBrowserProgID != null)
                    {
                        // The else-if chain stops at the first ProgId test that matches. A chrome
                        // ProgId whose browser BingCheckCommon does not report as installed
                        // therefore leaves 0 rather than reaching a later branch.
                        if (defaultBrowserProgID.ToString().ToLower().Contains("chrome"))
                        {
                            if (BingCheckCommon.IsChromeInstalled())
                            {
                                defaultBrowser = 1;

                                if (DebugLog.IsDebug)
                                {
                                    DebugLog.LogDebugMessage("defaultBrowser:chrome");
                                }
                            }
                        }
                        else if (defaultBrowserProgID.ToString().ToLower().Contains("firefox") || defaultBrowserProgID.ToString().Equals("AppXjypx16eftps6gcjyq8asztacrcqpgf48"))
                        {
                            // Concatenating the ProgId object uses its text. A ProgId of
                            // FirefoxURL-abc opens
                            // HKEY_CLASSES_ROOT\FirefoxURL-abc\shell\open\command. This branch
                            // also accepts one fixed AppX ProgId by exact, case-sensitive
                            // comparison.
                            var key = Registry.ClassesRoot.OpenSubKey(defaultBrowserProgID + "\\shell\\open\\command", false);
                            // Either an installed Firefox or a registered open command for this
                            // ProgId is enough for 2.
                            if (BingCheckCommon.IsFirefoxInstalled() || key != null)
                            {
                                defaultBrowser = 2;
                                if (DebugLog.IsDebug)
                                {
                                    DebugLog.LogDebugMessage("defaultBrowser:firefox");
                                }
                            }
                        }
                        else if (defaultBrowserProgID.ToString().ToLower().Contains("msedge") || defaultBrowserProgID.ToString().Equals("AppXq0fevzme2pys62n3e0fbqa7peapykr8v"))
                        {
                            // For an msedge ProgId, or the other fixed AppX ProgId, only the
                            // registered open command counts. Without it the result stays 0 and
                            // only a debug line is written.
                            var key = Registry.ClassesRoot.OpenSubKey(defaultBrowserProgID + "\\shell\\open\\command", false);
                            if (key != null)
                            {
                                defaultBrowser = 3;
                                if (DebugLog.IsDebug)
                                {
                                    DebugLog.LogDebugMessage("defaultBrowser:msedge");
                                }
                            }
                            else if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("defaultBrowser:msedge is not installed");
                            }
                        }
                        else if (defaultBrowserProgID.ToString().ToLower().Contains("opera") && IsOperaInstalled())
                        {
                            // The opera substring test and IsOperaInstalled share one condition.
                            // An opera ProgId without an install path matches no branch and leaves
                            // 0.
                            defaultBrowser = 4;

                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("defaultBrowser:opera");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("the exception in GetDefaultBrowserV2:" + ex.Message);
                }
            }

            return defaultBrowser;
        }

        /// <summary>
        /// Gets the FireFox Search Enabled Status.
        /// </summary>
        /// <returns>Newsearch</returns>
        private static int GetFirefoxSearchEnabledStatus()
        {
            // Returns 0 when Firefox is not installed, profiles.ini is missing, neither extension
            // is present and enabled, or an exception is caught.
            int isnew = 0;

            // check firefox is installed.
            if (!BingCheckCommon.IsFirefoxInstalled())
            {
                return isnew;
            }

            try
            {
                // The Path of Profile0 in profiles.ini is appended to the user's Mozilla\Firefox
                // folder. Only that first listed profile is inspected, and its path is used as
                // relative to that folder.
                string firefoxini = Common.GetLoggedOnUserAppDataPath() + "\\Mozilla\\Firefox\\profiles.ini";
                if (File.Exists(firefoxini))
                {
                    string defaultProfilepath = Common.ReadINISetting(firefoxini, "Profile0", "Path");

                    string oldfirefoxPath = Common.GetLoggedOnUserAppDataPath() + "\\Mozilla\\Firefox\\" + defaultProfilepath
                           + "\\extensions\\bingsearchwebinline_HIBF@microsoft.com.xpi";

                    string newfirefoxPath = Common.GetLoggedOnUserAppDataPath() + "\\Mozilla\\Firefox\\" + defaultProfilepath
                          + "\\extensions\\bingsearch_HIBF@microsoft.com.xpi";

                    bool oldfirefoxExtensionsStatus = false;

                    // CheckFireFoxExtensionStatus is called only when the .xpi file is present. An
                    // entry in extensions.json without its file still counts as disabled.
                    if (File.Exists(oldfirefoxPath))
                    {
                        // true-enabled or false-disabled
                        oldfirefoxExtensionsStatus = CheckFireFoxExtensionStatus(false);
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("check firefoxExtensionsStatus for old plugin");
                        }
                    }

                    bool newfirefoxExtensionsStatus = false;
                    if (File.Exists(newfirefoxPath))
                    {
                        // true-enabled or false-disabled
                        newfirefoxExtensionsStatus = CheckFireFoxExtensionStatus(true);
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("check firefoxExtensionsStatus for new plugin");
                        }
                    }

                    // "3";enabled on new plugin and old plugin
                    // "2";enabled on new plugin and disabled on old plugin
                    // "1";disabled on new plugin and enabled on old plugin
                    if (newfirefoxExtensionsStatus && oldfirefoxExtensionsStatus)
                    {
                        isnew = 3;
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("enabled on both new plugin and old plugin for firefox");
                        }
                    }
                    else if (newfirefoxExtensionsStatus && !oldfirefoxExtensionsStatus)
                    {
                        isnew = 2;
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("enabled on new plugin and disabled on old plugin for firefox");
                        }
                    }
                    else if (!newfirefoxExtensionsStatus && oldfirefoxExtensionsStatus)
                    {
                        // When neither extension is enabled, none of the three tests match and
                        // isnew stays 0.
                        isnew = 1;
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("disabled on new plugin and enabled on old plugin for firefox");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("the exception in GetFirefoxSearchEnabledStatus " + ex.Message);
                }
            }

            // Equivalent to 2 for the new extension plus 1 for the old one, so both give 3 and
            // neither gives 0.
            return isnew;
        }

        /// <summary>
        /// Gets the firefox extensions enabled or disabled status.
        /// </summary>
        /// <param name="isV2">if set to <c>true</c> [Check for bingsearch_HIBF else bingsearchwebinline_HIBF].</param>
        /// <returns>extensions enabled or disabled status.{true is enabled and false is disabled}</returns>
        private static bool CheckFireFoxExtensionStatus(bool isV2)
        {
            // No catch of its own. A read failure propagates to GetFirefoxSearchEnabledStatus,
            // whose catch leaves 0.
            bool firefoxExtensionsStatus = false;
            string firefoxini = Common.GetLoggedOnUserAppDataPath() + "\\Mozilla\\Firefox\\profiles.ini";
            if (File.Exists(firefoxini))
            {
                // Reads profiles.ini again, so both methods resolve the same Profile0 folder.
                string defaultProfilepath = Common.ReadINISetting(firefoxini, "Profile0", "Path");

                string firefoxJson = Common.GetLoggedOnUserAppDataPath() + "\\Mozilla\\Firefox\\" + defaultProfilepath + "\\extensions.json";
                if (File.Exists(firefoxJson))
                {
                    // extensions.json is not parsed as JSON. The text is split on commas, and the
                    // fragments are searched as plain strings.
                    string[] jsonText = File.ReadAllText(firefoxJson).Split(',');
                    int index = 0;
                    string extensionID = string.Empty;

                    if (isV2)
                    {
                        // The id must appear exactly, with no whitespace around the colon. When no
                        // fragment contains it, extensionID is null and the result stays false.
                        extensionID = jsonText.ToList().FirstOrDefault(p => p.Contains("\"id\":\"bingsearch_HIBF@microsoft.com\""));
                    }
                    else
                    {
                        extensionID = jsonText.ToList().FirstOrDefault(p => p.Contains("\"id\":\"bingsearchwebinline_HIBF@microsoft.com\""));
                    }

                    if (extensionID != null)
                    {
                        // IndexOf finds the same first matching fragment. Skipping to it makes the
                        // userDisabled search start at this add-on's id rather than at the top of
                        // the file.
                        index = jsonText.ToList().IndexOf(extensionID);
                        jsonText = jsonText.ToList().Skip(index).ToArray();
                        // Takes the first fragment at or after the id that contains userdisabled
                        // in any letter case. For the fragments "id":"x", "version":"2",
                        // "userDisabled":false, the result is enabled, because that fragment
                        // contains false.
                        string Status = jsonText.ToList().FirstOrDefault(p => p.ToLowerInvariant().Contains("userdisabled"));
                        if (Status != null)
                        {
                            // Any other value, such as true, reports disabled. If no userDisabled
                            // fragment follows the id, the result also stays false.
                            if (Status.ToLowerInvariant().Contains("false"))
                            {
                                firefoxExtensionsStatus = true;
                            }
                            else
                            {
                                firefoxExtensionsStatus = false;
                            }
                        }
                    }
                }
            }

            return firefoxExtensionsStatus;
        }

        /// <summary>
        /// Gets the chrome plugin enabled status.
        /// </summary>
        /// <param name="installType">Type of the install.</param>
        /// <returns>int-0-All disable, 1-Search Provider:Bing.com Only is enabled, 2-Search Provider:Standard = Chrome Default, Search Plugin:Standard = Chrome Default,Browser Helper Object-Standard=Chrome Default</returns>            
        private static string GetChromePluginEnabledStatus(string installType)
        {
            // Builds four digits (new provider, new plugin, old provider, old plugin), parses them
            // as binary and returns one hex digit. Any exception gives an empty string.
            try
            {
                StringBuilder chromeinfo = new StringBuilder();

                // Each part starts at 0 and changes only through ParseChromeFile results.
                string newPluginSearchProvider = "0";
                string newPluginSearchPlugin = "0";
                string oldPluginSearchProvider = "0";
                string oldPluginSearchPlugin = "0";

                // new Plugin
                string newHomePageAndEngine = installType.Equals("2") ? ParseChromeFile("ddojnmkongaimkdddgmcccldlfhokcfb") : ParseChromeFile("cflanjgoamglnnocilcllegbbbfogfjc");
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("newHomePageAndEngine:" + newHomePageAndEngine);
                }

                // If the combined new extension, chosen by whether installType is 2, reports 1,
                // both new parts become 1. Otherwise engine and homepage extensions are checked
                // one by one.
                if (string.IsNullOrEmpty(newHomePageAndEngine) || !newHomePageAndEngine.Equals("1"))
                {
                    string newPluginOnlyEngine = string.Empty;
                    string newPluginOnlyHomePage = string.Empty;
                    // With installType 2, a separate pair of IDs is tried first. Each one that
                    // does not report 1 falls back to the same ID that other install types query
                    // directly.
                    if (installType.Equals("2"))
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("check V3 engine");
                        }

                        newPluginOnlyEngine = ParseChromeFile("hkecabaloghleaicfhefejdijblljpco");
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("check V3 homepage");
                        }

                        newPluginOnlyHomePage = ParseChromeFile("bgloedfmlbhadhmokjlglkainpfpkcol");

                        if (string.IsNullOrEmpty(newPluginOnlyEngine) || !newPluginOnlyEngine.Equals("1"))
                        {
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("check V2 engine");
                            }

                            newPluginOnlyEngine = ParseChromeFile("gaialadjjkjjkdhfmehfgmgkoeniabam");
                        }

                        if (string.IsNullOrEmpty(newPluginOnlyHomePage) || !newPluginOnlyHomePage.Equals("1"))
                        {
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("check V2 homepage");
                            }

                            newPluginOnlyHomePage = ParseChromeFile("obkbegmlhbcannjaipgolkppiccljkof");
                        }
                    }
                    else
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("check V2 engine");
                        }

                        newPluginOnlyEngine = ParseChromeFile("gaialadjjkjjkdhfmehfgmgkoeniabam");
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("check V2 homepage");
                        }

                        newPluginOnlyHomePage = ParseChromeFile("obkbegmlhbcannjaipgolkppiccljkof");
                    }

                    // ParseChromeFile returns empty only after an exception, which maps to 0 here.
                    // Any other text, such as a state value, passes through unchanged.
                    newPluginSearchProvider = newPluginOnlyEngine == string.Empty ? "0" : newPluginOnlyEngine;
                    newPluginSearchPlugin = newPluginOnlyHomePage == string.Empty ? "0" : newPluginOnlyHomePage;
                }
                else
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("both new engine and homepage");
                    }

                    newPluginSearchProvider = newHomePageAndEngine;
                    newPluginSearchPlugin = newHomePageAndEngine;
                }

                // old plugin
                string oldHomePageAndEngine = ParseChromeFile("nfedoihopcjdfjihhhojdclnfdgomdho");
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("OldHomePageAndEngine:" + oldHomePageAndEngine);
                }

                // An empty result and any result other than 1 lead to the same two separate old
                // checks, both here and in the final else. Only 1 sets both old parts at once.
                if (string.IsNullOrEmpty(oldHomePageAndEngine))
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("check old engine v1");
                    }

                    // parse old engine v1
                    string oldPluginEngine = ParseChromeFile("bmkckgpgekmanipelfidlhmkfcjicion");
                    oldPluginSearchProvider = oldPluginEngine == string.Empty ? "0" : oldPluginEngine;

                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("check old homepage v1");
                    }

                    // parse old homepage v1
                    string oldHomePage = ParseChromeFile("cdldbgojabdbiapkfeldpfmbecmcaoec");
                    oldPluginSearchPlugin = oldHomePage == string.Empty ? "0" : oldHomePage;
                }
                else if (oldHomePageAndEngine == "1")
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("both old engine and homepage");
                    }

                    oldPluginSearchProvider = oldHomePageAndEngine;
                    oldPluginSearchPlugin = oldHomePageAndEngine;
                }
                else
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("check old engine v1");
                    }

                    // parse old engine v1
                    string oldPluginEngine = ParseChromeFile("bmkckgpgekmanipelfidlhmkfcjicion");
                    oldPluginSearchProvider = oldPluginEngine == string.Empty ? "0" : oldPluginEngine;

                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("check old homepage v1");
                    }

                    // parse old homepage v1
                    string oldHomePage = ParseChromeFile("cdldbgojabdbiapkfeldpfmbecmcaoec");
                    oldPluginSearchPlugin = oldHomePage == string.Empty ? "0" : oldHomePage;
                }

                // Digit order, most significant first: new provider, new plugin, old provider, old
                // plugin.
                chromeinfo.Append(newPluginSearchProvider).Append(newPluginSearchPlugin).Append(oldPluginSearchProvider).Append(oldPluginSearchPlugin);

                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("chromePluginEnabledStatus is:" + chromeinfo);
                }

                // For example, only the new provider at 1 gives 1000, which is 8 and prints 8.
                // Every part must be 0 or 1; a state such as 2 makes the base-2 parse throw, and
                // the method returns empty.
                return string.Format("{0:X}", Convert.ToInt32(chromeinfo.ToString(), 2)).ToString();
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("the exception in GetChromePluginEnabledStatus " + ex.Message);
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Parses the Chrome Preferences file based on the regKey passed.
        /// </summary>
        /// <param name="regKey">The Registry Entry Key used to parse the chrome preferences file.</param>
        /// <returns>String return specifying the extension state, or empty on failure.</returns>
        private static string ParseChromeFile(string regKey)
        {
            // Result text: the extension's numeric state when one is stored, 1 when it has no
            // state and no disable reasons, and 0 otherwise. 0 also covers a missing file,
            // extensions, settings or ID. An empty string is returned only after an exception.
            int output = 0;
            try
            {
                // Only the Default profile under Common.LocalAPPDataPath is read.
                string chromepreferencesFile = Common.LocalAPPDataPath() + "\\Google\\Chrome\\User Data\\Default\\Preferences";
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Chrome preference file path:" + chromepreferencesFile);
                }

                if (File.Exists(chromepreferencesFile))
                {
                    string withSigCalculationContent = File.ReadAllText(chromepreferencesFile);
                    JavaScriptSerializer serializer = new JavaScriptSerializer();
                    // DeserializeObject produces nested Dictionary<string, object> values, so
                    // ContainsKey and indexers resolve through dynamic. Text that is not valid
                    // JSON throws, and the method returns empty.
                    dynamic deserializedJsonObj = serializer.DeserializeObject(withSigCalculationContent);

                    if (deserializedJsonObj.ContainsKey("extensions"))
                    {
                        if (deserializedJsonObj["extensions"].ContainsKey("settings"))
                        {
                            // regKey is the extension ID used as a key inside extensions.settings,
                            // not a registry path.
                            if (deserializedJsonObj["extensions"]["settings"].ContainsKey(regKey))
                            {
                                dynamic extensionsettings = deserializedJsonObj["extensions"]["settings"][regKey];
                                if (extensionsettings.ContainsKey("state"))
                                {
                                    if (DebugLog.IsDebug)
                                    {
                                        DebugLog.LogDebugMessage("check state in Chrome preference file");
                                    }

                                    // The state is assigned through dynamic to an int, so a
                                    // non-integer state throws and the method returns empty.
                                    output = extensionsettings["state"];
                                }
                                else
                                {
                                    // With no state, the extension counts as enabled when
                                    // disable_reasons is absent or has a Count of zero or less.
                                    // Otherwise output stays 0.
                                    if (!extensionsettings.ContainsKey("disable_reasons") || extensionsettings["disable_reasons"].Count <= 0)
                                    {
                                        if (DebugLog.IsDebug)
                                        {
                                            DebugLog.LogDebugMessage("check disable_reasons in Chrome preference file");
                                        }

                                        output = 1;
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("No extensions settings found in Chrome preference file.");
                            }

                            // Secure Preferences is read only when Preferences has an extensions
                            // object without settings. A Preferences file with no extensions
                            // object at all returns 0 without trying it.
                            string securepreferencesFile = Common.LocalAPPDataPath() + "\\Google\\Chrome\\User Data\\Default\\Secure Preferences";
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("secure Chrome preference file path:" + securepreferencesFile);
                            }

                            if (File.Exists(securepreferencesFile))
                            {
                                var withSigCalculationContentSecure = File.ReadAllText(securepreferencesFile);
                                // Reuses the same serializer and applies the same state and
                                // disable_reasons rules to this file.
                                dynamic deserializedJsonObjSecure = serializer.DeserializeObject(withSigCalculationContentSecure);

                                if (deserializedJsonObjSecure.ContainsKey("extensions"))
                                {
                                    if (deserializedJsonObjSecure["extensions"].ContainsKey("settings"))
                                    {
                                        if (deserializedJsonObjSecure["extensions"]["settings"].ContainsKey(regKey))
                                        {
                                            dynamic extensionsettingsSecure = deserializedJsonObjSecure["extensions"]["settings"][regKey];

                                            if (extensionsettingsSecure.ContainsKey("state"))
                                            {
                                                if (DebugLog.IsDebug)
                                                {
                                                    DebugLog.LogDebugMessage("check state in  Chrome Secure preference file");
                                                }

                                                output = extensionsettingsSecure["state"];
                                            }
                                            else
                                            {
                                                if (!extensionsettingsSecure.ContainsKey("disable_reasons") || extensionsettingsSecure["disable_reasons"].Count <= 0)
                                                {
                                                    if (DebugLog.IsDebug)
                                                    {
                                                        DebugLog.LogDebugMessage("check disable_reasons in  Chrome Secure preference file");
                                                    }

                                                    output = 1;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in ParseChromeFile method:" + ex.Message);
                }

                return string.Empty;
            }

            // Converts the integer to text, so state 1 gives 1 and no match gives 0.
            return output.ToString();
        }

        /// <summary>
        /// Get HPSupportAssistant process id.
        /// </summary>
        /// <returns>Process id</returns>
        private static int GetDORDALIO9ProcessID()
        {
            // Returns the first WWAHost process whose command line contains the support app's
            // name, ignoring case. Returns 0 when none matches.
            int processID = 0;
            try
            {
                Process[] processList = Process.GetProcessesByName("WWAHost");
                for (int i = 0; i < processList.Length; i++)
                {
                    // The command line is read through WMI, one query per process ID. Because the
                    // filter names a single ProcessId, at most one object comes back, which
                    // SingleOrDefault expects.
                    using (var searcher = new ManagementObjectSearcher("SELECT CommandLine FROM Win32_Process WHERE ProcessId = " + processList[i].Id.ToString()))
                    {
                        using (ManagementObjectCollection objects = searcher.Get())
                        {
                            ManagementBaseObject managementObject = objects.Cast<ManagementBaseObject>().SingleOrDefault();
                            if (managementObject != null && managementObject["CommandLine"].ToString().IndexOf("HPSupportAssistant", StringComparison.OrdinalIgnoreCase) > -1)
                            {
                                processID = processList[i].Id;
                                // Stops at the first match, so with several matching processes the
                                // earliest in GetProcessesByName order wins.
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the whole search. processID is still 0 then, since a match
                // breaks out of the loop at once.
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in IsDORDALIO9Running method:" + ex.Message);
                }
            }

            return processID;
        }

        /// <summary>
        /// Gets the SID value
        /// </summary>
        /// <returns>SID value</returns>
        public static string GetSIDValue()
        {
            // Returns the SID text of the user who owns the matching process, or an empty string.
            string userSID = "";
            try
            {
                // With no match the ID is 0, and the lookup for it fails or throws.
                // GetPrimaryToken also runs outside GetSidFromPid's try, so its exceptions, such
                // as an ArgumentException for an exited process, end up here as an empty result.
                userSID = GetSidFromPid(GetDORDALIO9ProcessID());
            }
            catch
            {
                return userSID;
            }

            return userSID;
        }

        /// <summary>
        /// Get the SID value based on process id
        /// </summary>
        /// <param name="pid">The process id.</param>
        /// <returns>SID value</returns>
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.ControlThread)]
        public static string GetSidFromPid(int pid)
        {
            // An IntPtr.Zero token makes GetTokenInformation return false, and the result stays
            // empty.
            IntPtr token = GetPrimaryToken(pid);

            string stringSid = string.Empty;
            // Fixed 256-byte buffer. If TokenUser needs more, the call returns false and the
            // method returns an empty string.
            IntPtr tokenUser = Marshal.AllocHGlobal(256);
            try
            {
                Int32 size = 256;
                if (GetTokenInformation(token, TOKEN_INFORMATION_CLASS.TokenUser, tokenUser, size, ref size))
                {
                    // The SID is converted inside the try, before the finally frees the buffer,
                    // because TU.User.Sid points into that buffer.
                    TOKEN_USER TU = (TOKEN_USER)Marshal.PtrToStructure(tokenUser, typeof(TOKEN_USER));
                    ConvertSidToStringSid(TU.User.Sid, ref stringSid);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Runs on every path, including a failed GetTokenInformation call or a swallowed
                // exception.
                Marshal.FreeHGlobal(tokenUser);
            }

            return stringSid;
        }

        /// <summary>
        /// Gets the primary token based on the process id
        /// </summary>
        /// <param name="processId">The process id.</param>
        /// <returns>Duplicate primary token</returns>
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.ControlThread)]
        private static IntPtr GetPrimaryToken(int processId)
        {
            // Returns a new primary token handle for the process, or IntPtr.Zero when opening or
            // duplicating the token fails.
            IntPtr token = IntPtr.Zero;
            IntPtr primaryToken = IntPtr.Zero;
            Process p = null;

            try
            {
                // An unknown process ID throws ArgumentException, which is rethrown to the caller.
                p = Process.GetProcessById(processId);
            }
            catch (ArgumentException)
            {
                string.Format("ProcessID {0} Not Available", processId);
                throw;
            }

            // Gets impersonation token
            if (OpenProcessToken(p.Handle, TOKEN_DUPLICATE, ref token))
            {
                // Opening needs only TOKEN_DUPLICATE on the source token. The copy is granted the
                // query right that GetTokenInformation needs and is typed as primary.
                SECURITY_ATTRIBUTES sa = new SECURITY_ATTRIBUTES();
                sa.nLength = (UInt32)Marshal.SizeOf(sa);

                // Convert the impersonation token into Primary token
                bool ret = DuplicateTokenEx(
                    token,
                    TOKEN_ASSIGN_PRIMARY | TOKEN_DUPLICATE | TOKEN_QUERY,
                    ref sa,
                    (Int32)SECURITY_IMPERSONATION_LEVEL.SecurityIdentification,
                    (Int32)TOKEN_TYPE.TokenPrimary,
                    ref primaryToken);

                // Close the Token that was previously opened.
                CloseHandle(token);
                if (ret == false)
                {
                    string.Format("DuplicateTokenEx Error: {0}", Marshal.GetLastWin32Error());
                }
            }
            else
            {
                string.Format("OpenProcessToken Error: {0}", Marshal.GetLastWin32Error());
            }

            // IntPtr.Zero unless DuplicateTokenEx succeeded.
            return primaryToken;
        }

        /// <summary>
        /// Gets the opera install path
        /// </summary>
        /// <returns>Install path</returns>
        private static string GetOperaInstallPath()
        {
            // Reads the App Paths Path value, first from HKEY_LOCAL_MACHINE, then from the current
            // user's hive under HKEY_USERS. Returns that folder joined with opera.exe, or an empty
            // string.
            string operaPath = "";
            try
            {
                using (RegistryKey hkeyLocalMachine = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\App Paths\opera.exe"))
                {
                    if (hkeyLocalMachine != null)
                    {
                        // A key without a Path value gives the empty default, which triggers the
                        // per-user lookup below.
                        operaPath = hkeyLocalMachine.GetValue("Path", "").ToString();
                    }
                }

                if (string.IsNullOrEmpty(operaPath))
                {
                    var SIDValue = Common.GetCurrentUserSID();
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("SIDValue:" + SIDValue);
                    }

                    // Uses the SID from Common.GetCurrentUserSID. This is the per-user counterpart
                    // of the machine-wide key above.
                    RegistryKey hkeyUsers = Registry.Users.OpenSubKey(SIDValue + @"\Software\Microsoft\Windows\CurrentVersion\App Paths\opera.exe");
                    if (hkeyUsers != null)
                    {
                        operaPath = hkeyUsers.GetValue("Path", "").ToString();
                    }
                }

                if (!string.IsNullOrEmpty(operaPath))
                {
                    // Quotes are trimmed before joining, so a stored "C:\Apps\Opera" becomes
                    // C:\Apps\Opera\opera.exe.
                    operaPath = operaPath.Trim('\"');
                    operaPath = Path.Combine(operaPath, "opera.exe");
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("opera.exe app path:" + operaPath);
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in GetOperaVersion method: " + ex.Message);
                }
            }

            return operaPath;
        }

        /// <summary>
        /// To check whether opera browser is installed.
        /// </summary>
        /// <returns> yes/no</returns>
        private static bool IsOperaInstalled()
        {
            // Installed means only that a non-empty Path value was found in one of the two App
            // Paths keys.
            bool operaInstalled = false;
            try
            {
                operaInstalled = !string.IsNullOrEmpty(GetOperaInstallPath());
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in IsOperaInstalled method: " + ex.Message);
                }
            }

            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("IsOperaInstalled: " + operaInstalled.ToString());
            }

            return operaInstalled;
        }
    }
}
