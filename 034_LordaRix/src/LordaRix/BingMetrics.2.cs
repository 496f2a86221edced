/*
 * Builds a short diagnostic status string that describes the search-related browser setup on the
 * machine. GetBrowserErrorInfo reads values under the Resources\BingPopup and BingSearch registry
 * keys and appends digit or hex fields produced by the private helpers. Those helpers look at the
 * http association ProgId, at the Preferences JSON of the Default profile in the Chrome user-data
 * folder, and at profiles.ini and extensions.json in the Firefox profile. A separate chain,
 * GetSIDValue to GetSidFromPid to GetPrimaryToken, finds a WWAHost process by its command line and
 * reads the user SID from a duplicate of its token through advapi32 calls. All members are static,
 * and no state is shared between calls.
 */
using BingPopup;
using IXVEVO.SupportFramework.Common;
using IXVEVO.SupportFramework.Common.Utilities;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using System.Security.Principal;
using System.Text;
using System.Web.Script.Serialization;

namespace LordaRix
{
    /// <summary>
    /// Holds only static helpers and interop declarations, so nothing is kept between calls and
    /// each method reads the registry, files or processes again when it runs.
    /// </summary>
    internal class BingMetrics
    {
        /// <summary>
        /// These are Win32 access-right masks. OpenProcessToken asks only for TOKEN_DUPLICATE,
        /// while GetPrimaryToken ORs all three (0x2 | 0x8 | 0x1 = 0xB) as the rights of the
        /// duplicated token.
        /// </summary>
        private const uint TOKEN_DUPLICATE = 0x0002;
        private const uint TOKEN_QUERY = 0x00000008;
        private const uint TOKEN_ASSIGN_PRIMARY = 0x0001;

        /// <summary>
        /// Writes the requested information class into a buffer the caller allocates. reqLength
        /// goes in as the buffer size and comes back holding the size the call needed.
        /// </summary>
        [DllImport("advapi32", CharSet = CharSet.Auto)]
        private static extern bool GetTokenInformation(
            IntPtr hToken,
            TOKEN_INFORMATION_CLASS tokenInfoClass,
            IntPtr TokenInformation,
            int tokeInfoLength,
            ref int reqLength);

        /// <summary>
        /// Opens the access token of a process handle with the given rights. The handle written to
        /// TokenHandle has to be closed with CloseHandle.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool OpenProcessToken(
            IntPtr ProcessHandle,
            uint DesiredAccess,
            ref IntPtr TokenHandle);

        /// <summary>
        /// Converts a binary SID pointer into its text form, which starts with "S-1-", and marshals
        /// that text back into pStringSid.
        /// </summary>
        [DllImport("advapi32", CharSet = CharSet.Auto)]
        private static extern bool ConvertSidToStringSid(
            IntPtr pSID,
            [In] [Out] [MarshalAs(UnmanagedType.LPTStr)] ref string pStringSid);

        /// <summary>
        /// Releases both the token handle from OpenProcessToken and the duplicate from
        /// DuplicateTokenEx.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(
            IntPtr hObject);

        /// <summary>
        /// Creates a new token from an existing one with its own access mask, impersonation level
        /// and token type. The int parameters carry the numeric values of the enums declared below.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool DuplicateTokenEx(
            IntPtr hExistingToken,
            uint dwDesiredAccess,
            ref SECURITY_ATTRIBUTES lpThreadAttributes,
            int ImpersonationLevel,
            int dwTokenType,
            ref IntPtr phNewToken);


        /// <summary>
        /// Get Browser,Search URL details on the system.
        /// string.empty-->Not Windows 10
        /// 0-->HPAS 9.x is not running.
        /// 
        /// </summary>
        /// <returns></returns>
        public static string GetBrowserErrorInfo()
        {
            // An exception anywhere in the collection is logged and then falls through to the
            // final empty-string return. A caller therefore gets the same result for a failure as
            // for a machine where neither registry key exists.
            try
            {
                // The result is "B5_" + LastResult + "_" + ScheduledTask, followed by fields
                // appended with no separators. A reader has to split it by position, and an empty
                // field from a failed helper shifts every field after it.
                StringBuilder browserInfoResult = new StringBuilder();

                // Common.Set64BitPath() supplies the segment placed right after SOFTWARE\. The
                // same prefix is built again below for the BingSearch key, so both lookups go
                // through the same registry view.
                string hpaPath = @"SOFTWARE\" +
                    Common.Set64BitPath() + "HP\\HPActiveSupport";

                // The full code is built only when this key exists. Otherwise a fixed code is used
                // if the BingSearch key exists, and an empty string is returned if neither key
                // exists.
                using (RegistryKey RegistryKeyBing = Registry.LocalMachine.OpenSubKey(hpaPath + "\\Resources\\BingPopup"))
                if (RegistryKeyBing != null)
                {
                    // A missing LastResult defaults to "FF". That value later decides the fallback
                    // for MastiffResponseResult.
                    string lastResult = RegistryKeyBing.GetValue("LastResult", "FF").ToString();

                    browserInfoResult.Append("B5_" + lastResult);

                    // A missing ScheduledTask defaults to "0". It is the last field that has a
                    // separator before it.
                    string scheduledTask = RegistryKeyBing.GetValue("ScheduledTask", "0").ToString();

                    browserInfoResult.Append("_" + scheduledTask);

                    //1.chromeInstalled=true;firefoxInstalled=false;
                    //2.chromeInstalled=false;firefoxInstalled=true;
                    //3.chromeInstalled=true;firefoxInstalled=true;
                    int installStatus = 0;
                    // Both browsers installed gives 3, the Firefox check alone gives 2, the Chrome
                    // check alone gives 1, and neither leaves 0. The combined test must come
                    // first, because either single test would also match the case where both are
                    // installed.
                    bool chromeInstalled = BingCheckCommon.IsChromeInstalled();
                    bool firefoxInstalled = BingCheckCommon.IsFirefoxInstalled();
                    if (chromeInstalled && firefoxInstalled)
                    {
                        installStatus = 3;
                    }
                    else if (firefoxInstalled)
                    {
                        installStatus = 2;
                    }
                    else if (chromeInstalled)
                    {
                        installStatus = 1;
                    }

                    browserInfoResult.Append(installStatus);

                    // Appends one digit from the older detector: 0 for other or unknown, 1 for a
                    // ProgId containing "chrome", 2 for one containing "firefox".
                    // GetDefaultBrowserV2 is not used here.
                    int defaultBrowser = GetDefaultBrowser();

                    browserInfoResult.Append(defaultBrowser);

                    // Stays 0 unless the BingSearch key exists. When it does, the
                    // BingLastShownDate values stored under the two keys are compared.
                    int defaultSearchProvider = 0;
                    using (RegistryKey RegistryKeyBingSearch = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\" + Common.Set64BitPath() + "HP\\BingSearch"))

                    if (RegistryKeyBingSearch != null)
                    {
                        // An absent value falls back to DateTime.MinValue, so a missing date
                        // compares as MinValue. The stored text is parsed with en-US rules.
                        DateTime lastShownDateUnderBingSearch = DateTime.Parse(RegistryKeyBingSearch.GetValue("BingLastShownDate", DateTime.MinValue).ToString(), new CultureInfo("en-US"));
                        DateTime lastShownDateUnderBingPopUp = DateTime.Parse(RegistryKeyBing.GetValue("BingLastShownDate", DateTime.MinValue).ToString(), new CultureInfo("en-US"));

                        // When neither key holds a usable date the result is 0. It is raised to 1
                        // only when the BingSearch key has a BingLastShownDate value and the popup
                        // key has none at all.
                        if (lastShownDateUnderBingPopUp == DateTime.MinValue && lastShownDateUnderBingSearch == DateTime.MinValue)
                        {
                            defaultSearchProvider = 0;

                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("lastShownDateUnderBingSearch and lastShownDateUnderBingPopUp are empty", DebugLog.IndentType.None);
                            }

                            if (RegistryKeyBingSearch.GetValue("BingLastShownDate") != null && RegistryKeyBing.GetValue("BingLastShownDate") == null)
                            {
                                defaultSearchProvider = 1;

                                if (DebugLog.IsDebug)
                                {
                                    DebugLog.LogDebugMessage("lastShownDateUnderBingSearch exist and lastShownDateUnderBingPopUp not exist", DebugLog.IndentType.None);
                                }
                            }
                        }
                        else if (lastShownDateUnderBingPopUp == lastShownDateUnderBingSearch)
                        {
                            defaultSearchProvider = 2;

                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("lastShownDateUnderBingSearch is equal to lastShownDateUnderBingPopUp", DebugLog.IndentType.None);
                            }
                        }
                        else if (lastShownDateUnderBingSearch > lastShownDateUnderBingPopUp)
                        {
                            defaultSearchProvider = 1;

                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("lastShownDateUnderBingSearch is greater than lastShownDateUnderBingPopUp", DebugLog.IndentType.None);
                            }
                        }
                    }

                    // Defaults to "1" when absent. The value "2" switches which extension IDs
                    // GetChromePluginEnabledStatus reads first.
                    string installType = RegistryKeyBing.GetValue("InstallType", "1").ToString();//default offline plugin

                    // Each browser field is one uppercase hex digit that packs four flags, or an
                    // empty string if the helper threw.
                    string chromePlugin = GetbrowserPlugin(true);

                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("GetchromePlugin:" + chromePlugin, DebugLog.IndentType.None);
                    }

                    string firefoxPlugin = GetbrowserPlugin(false);

                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("GetfirefoxPlugin:" + firefoxPlugin, DebugLog.IndentType.None);
                    }

                    // A single digit from 0 to 3 that encodes the enabled state of the two Firefox
                    // .xpi plugins.
                    int firefoxSearchEnabledStatus = GetFirefoxSearchEnabledStatus();
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("GetfirefoxSearchEnabledStatus:" + firefoxSearchEnabledStatus, DebugLog.IndentType.None);
                    }

                    // A single hex digit built from four Chrome extension states, or an empty
                    // string when any state is not 0 or 1.
                    string chromeSearchEnabledStatus = GetChromePluginEnabledStatus(installType);
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("GetChromePluginEnabledStatus:" + chromeSearchEnabledStatus, DebugLog.IndentType.None);
                    }

                    // The fixed append order is provider digit, Chrome plugin hex, Firefox plugin
                    // hex, Firefox status digit, then Chrome status hex. Changing this order
                    // changes every position that follows.
                    browserInfoResult.Append(defaultSearchProvider)
                        .Append(chromePlugin)
                        .Append(firefoxPlugin)
                        .Append(firefoxSearchEnabledStatus)
                        .Append(chromeSearchEnabledStatus);

                    // OfferEligibility defaults to "0" when absent. Only an empty stored string is
                    // skipped, and skipping it removes its position from the code.
                    string offerEligibility = RegistryKeyBing.GetValue("OfferEligibility", "0").ToString();
                    if (!string.IsNullOrEmpty(offerEligibility))
                    {
                        browserInfoResult.Append(offerEligibility);
                    }

                    if (!string.IsNullOrEmpty(installType))
                    {
                        browserInfoResult.Append(installType);
                    }

                    // An empty stored count is replaced by "0" so that this field is never
                    // dropped. A count of 10 or more takes up more than one character.
                    string reminderCountOnAccept = RegistryKeyBing.GetValue("ReminderCountOnAccept", "0").ToString();

                    if (string.IsNullOrEmpty(reminderCountOnAccept))
                    {
                        reminderCountOnAccept = "0";
                    }

                    browserInfoResult.Append(reminderCountOnAccept);

                    // When no MastiffResponseResult is stored, the field becomes "F" if LastResult
                    // is "FF" (which covers a missing LastResult) and "0" otherwise.
                    string mastiffResponseResult = RegistryKeyBing.GetValue("MastiffResponseResult", "").ToString();
                    if (string.IsNullOrEmpty(mastiffResponseResult))
                    {
                        if (lastResult.Equals("FF"))
                        {
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("LastResult not exist", DebugLog.IndentType.None);
                            }
                            mastiffResponseResult = "F";
                        }
                        else
                        {
                            mastiffResponseResult = "0";
                        }
                    }
                    browserInfoResult.Append(mastiffResponseResult);

                    // With no stored PartnerCode, the code is derived from the mastiff result: "1"
                    // gives "03"; "2", "3" or "4" give "01"; "0" or "F" give "FF". Any other value
                    // leaves the partner code empty, and nothing is appended.
                    string partnerCode = RegistryKeyBing.GetValue("PartnerCode", "").ToString();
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
                        // A stored partner code keeps only its last two characters, so "1203"
                        // becomes "03". A value shorter than two characters makes Substring throw,
                        // and the outer catch then returns an empty string.
                        partnerCode = partnerCode.Substring(partnerCode.Length - 2, 2);
                    }
                    browserInfoResult.Append(partnerCode);
                }
                else if (SubKeyExists(@"SOFTWARE\" + Common.Set64BitPath() + "HP\\BingSearch"))
                {
                    // This fixed code is used when only the BingSearch key exists. It keeps the
                    // "B5_" prefix and the "FF" LastResult of the full layout.
                    browserInfoResult.Append("B5_FF_00010000000FFF");
                }

                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("the browser info " + browserInfoResult.ToString(), DebugLog.IndentType.None);
                }

                return browserInfoResult.ToString();
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("the exception in GetBrowserErrorInfo " + ex.Message, DebugLog.IndentType.None);
                }
            }

            return "";
        }

        /// <summary>
        /// Opens and disposes the key only to test whether it is present under HKEY_LOCAL_MACHINE.
        /// A null from OpenSubKey means the path does not exist.
        /// </summary>
        private static bool SubKeyExists(string path)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(path))
            {
                return key != null;
            }
        }

        /// <summary>
        /// Calls the BingCheckCommon checks with true for the old plugin and false for the new one,
        /// for either the Chrome or the Firefox checks. It packs the four results into a bit string
        /// and returns it as uppercase hex without padding.
        /// </summary>
        private static string GetbrowserPlugin(bool isChrome)
        {
            try
            {
                StringBuilder pluginResult = new StringBuilder();

                bool oldPluginEnabled = false;
                bool oldPluginHomePageEnableStatus = false;

                bool newPluginEnabled = false;
                bool newPluginHomePageEnableStatus = false;

                if (isChrome)
                {
                    oldPluginHomePageEnableStatus = BingCheckCommon.IsSpecificHomePageExists_Chrome(true);
                    oldPluginEnabled = BingCheckCommon.IsSpecificExtensionExist_Chrome(true);

                    newPluginHomePageEnableStatus = BingCheckCommon.IsSpecificHomePageExists_Chrome(false); ;
                    newPluginEnabled = BingCheckCommon.IsSpecificExtensionExist_Chrome(false);
                }
                else
                {
                    oldPluginHomePageEnableStatus = BingCheckCommon.IsSpecificHomePageExists_FireFox(true);
                    oldPluginEnabled = BingCheckCommon.IsSpecificExtensionExists_FireFox(true);

                    newPluginHomePageEnableStatus = BingCheckCommon.IsSpecificHomePageExists_FireFox(false); ;
                    newPluginEnabled = BingCheckCommon.IsSpecificExtensionExists_FireFox(false);
                }

                // The bit order is new extension, new home page, old extension, old home page. For
                // example, the new extension plus the old home page gives "1001", which is 9 and
                // returns "9". All four set gives "1111", which returns "F". None set returns "0".
                pluginResult.Append(newPluginEnabled ? 1 : 0).Append(newPluginHomePageEnableStatus ? 1 : 0).Append(oldPluginEnabled ? 1 : 0).Append(oldPluginHomePageEnableStatus ? 1 : 0);

                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage(isChrome ? "ChromePlugin:" + pluginResult.ToString() : "Firefoxplugin:" + pluginResult.ToString(), DebugLog.IndentType.None);
                }

                return string.Format("{0:X}", Convert.ToInt32(pluginResult.ToString(), 2)).ToString();
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("the exception in GetbrowserPlugin " + ex.Message, DebugLog.IndentType.None);
                }

                // An empty string here drops this field from the GetBrowserErrorInfo code.
                return string.Empty;
            }
        }

        /// <summary>
        /// Get the default browser (chrome|firefox||)
        /// return 0->others;
        /// return 1->chrome;
        /// return 2->firefox
        /// </summary>
        /// <returns></returns>
        private static int GetDefaultBrowser()
        {
            // Maps the ProgId under the http UserChoice key to 0, 1 or 2 and returns 0 when the
            // key, the value or the lookup is missing. It does not check that the matched browser
            // is installed.
            int defaultBrowser = 0;
            try
            {
                // With a SID, the logged-on user's hive is read through HKEY_USERS. With an empty
                // SID, the HKEY_CURRENT_USER of the running process is used instead.
                string SIDValue = Common.GetCurrentUserSID();

                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("SIDValue:" + SIDValue, DebugLog.IndentType.None);
                }

                RegistryKey userChoice;

                if (string.IsNullOrEmpty(SIDValue))
                {
                    userChoice = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\http\UserChoice");
                }
                else
                {
                    userChoice = Registry.Users.OpenSubKey(SIDValue + @"\Software\Microsoft\Windows\Shell\Associations\UrlAssociations\http\UserChoice");
                }

                if (userChoice != null)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("userChoiceKey:" + userChoice.ToString(), DebugLog.IndentType.None);
                    }

                    // The ProgId is matched by lowercase substring. "chrome" is tested before
                    // "firefox", so a ProgId containing both counts as 1.
                    object userChoiceValue = userChoice.GetValue("ProgId");
                    if (userChoiceValue != null)
                    {
                        if (userChoiceValue.ToString().ToLower().Contains("chrome"))
                        {
                            defaultBrowser = 1;

                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("defaultBrowser:chrome", DebugLog.IndentType.None);
                            }
                        }
                        else if (userChoiceValue.ToString().ToLower().Contains("firefox"))
                        {
                            defaultBrowser = 2;
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("defaultBrowser:firefox", DebugLog.IndentType.None);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("the exception in GetDefaultBrowser:" + ex.Message, DebugLog.IndentType.None);
                }
            }

            return defaultBrowser;
        }

        /// <summary>
        /// Get the default browser (chrome|firefox|msedge|opera||) v2
        /// return 0->others;
        /// return 1->chrome;
        /// return 2->firefox;
        /// return 3->msedge;
        /// return 4->opera
        /// </summary>
        /// <returns></returns>
		public static int GetDefaultBrowserV2()
        {
            // Works like GetDefaultBrowser but adds codes 3 and 4 and confirms each match. The
            // branches form an else-if chain, so a ProgId that matches a name but fails its
            // confirmation stays 0, and later branches are not tried.
            int defaultBrowser = 0;
            try
            {
                // The SID decides which hive is read, in the same way as in GetDefaultBrowser.
                string SIDValue = Common.GetCurrentUserSID();

                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("SIDValue:" + SIDValue, DebugLog.IndentType.None);
                }

                RegistryKey userChoice;

                if (string.IsNullOrEmpty(SIDValue))
                {
                    userChoice = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\http\UserChoice");
                }
                else
                {
                    userChoice = Registry.Users.OpenSubKey(SIDValue + @"\Software\Microsoft\Windows\Shell\Associations\UrlAssociations\http\UserChoice");
                }

                if (userChoice != null)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("userChoiceKey:" + userChoice.ToString(), DebugLog.IndentType.None);
                    }

                    // The ProgId is read as an object, and every comparison below calls ToString
                    // on it again.
                    object userChoiceValue = userChoice.GetValue("ProgId");
                    if (userChoiceValue != null)
                    {
                        if (userChoiceValue.ToString().ToLower().Contains("chrome"))
                        {
                            // A ProgId containing "chrome" counts only when IsChromeInstalled also
                            // returns true.
                            if (BingCheckCommon.IsChromeInstalled())
                            {
                                defaultBrowser = 1;
                                if (DebugLog.IsDebug)
                                {
                                    DebugLog.LogDebugMessage("defaultBrowser:chrome", DebugLog.IndentType.None);
                                }
                            }
                        }
                        else if (userChoiceValue.ToString().ToLower().Contains("firefox") || userChoiceValue.ToString().Equals(@"AppXjypx16eftps6gcjyq8asztacrcqpgf48"))
                        {
                            // This branch matches "firefox" in the ProgId or one fixed AppX
                            // ProgId. It counts when IsFirefoxInstalled is true or when
                            // HKEY_CLASSES_ROOT has a shell\open\command key under that ProgId.
                            RegistryKey registryKey = Registry.ClassesRoot.OpenSubKey(userChoiceValue + "\\shell\\open\\command", false);
                            if (BingCheckCommon.IsFirefoxInstalled() || registryKey != null)
                            {
                                defaultBrowser = 2;
                                if (DebugLog.IsDebug)
                                {
                                    DebugLog.LogDebugMessage("defaultBrowser:firefox", DebugLog.IndentType.None);
                                }
                            }
                        }
                        else if (userChoiceValue.ToString().ToLower().Contains("msedge") || userChoiceValue.ToString().Equals(@"AppXq0fevzme2pys62n3e0fbqa7peapykr8v"))
                        {
                            // This branch matches "msedge" or a second fixed AppX ProgId. It
                            // counts only when HKEY_CLASSES_ROOT has a shell\open\command key for
                            // that ProgId, and the else branch just logs the miss.
                            RegistryKey registryKey = Registry.ClassesRoot.OpenSubKey(userChoiceValue + "\\shell\\open\\command", false);
                            if (registryKey != null)
                            {
                                defaultBrowser = 3;
                                if (DebugLog.IsDebug)
                                {
                                    DebugLog.LogDebugMessage("defaultBrowser:msedge", DebugLog.IndentType.None);
                                }
                            }
                            else
                            {
                                if (DebugLog.IsDebug)
                                {
                                    DebugLog.LogDebugMessage("defaultBrowser:msedge is not installed", DebugLog.IndentType.None);
                                }
                            }
                        }
                        else if (userChoiceValue.ToString().ToLower().Contains("opera") && IsOperaInstalled())
                        {
                            // Requires both "opera" in the ProgId and a registry App Paths entry
                            // found by IsOperaInstalled. Because the check sits in the condition,
                            // a failed check falls out of the chain with 0.
                            defaultBrowser = 4;
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("defaultBrowser:opera", DebugLog.IndentType.None);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("the exception in GetDefaultBrowserV2:" + ex.Message, DebugLog.IndentType.None);
                }
            }

            return defaultBrowser;
        }

        /// <summary>
        /// Get the enabled status of the Firefox search plugins
        /// (profiles.ini in %AppData%\Mozilla\Firefox).
        /// 0->none enabled;
        /// 1->old plugin enabled;
        /// 2->new plugin enabled;
        /// 3->both enabled
        /// </summary>
        /// <returns>search engine status</returns>
        private static int GetFirefoxSearchEnabledStatus()
        {
            // Returns 0 straight away when IsFirefoxInstalled is false, before any file is
            // touched.
            int searchEnabledStatus = 0;
            if (!BingCheckCommon.IsFirefoxInstalled())
            {
                return searchEnabledStatus;
            }

            try
            {
                // Only the Profile0 entry of profiles.ini is read. Its Path value is joined under
                // the Mozilla\Firefox folder as a folder name relative to it, so other profiles
                // are never inspected.
                string profilesIni = Common.GetLoggedOnUserAppDataPath() + @"\Mozilla\Firefox\profiles.ini";

                if (File.Exists(profilesIni))
                {
                    string profilesForlderName = Common.ReadINISetting(profilesIni, "Profile0", "Path");

                    // The presence of each .xpi file decides whether extensions.json is checked
                    // for it. The file from the second path feeds newPluginEnabled.
                    string oldPluginExtensionsPath = Common.GetLoggedOnUserAppDataPath() + @"\Mozilla\Firefox\" + profilesForlderName +
                        @"\extensions\bingsearchwebinline_HIBF@microsoft.com.xpi";
                    string oldPluginExtensionsPath_v2 = Common.GetLoggedOnUserAppDataPath() + @"\Mozilla\Firefox\" + profilesForlderName +
                        @"\extensions\bingsearch_HIBF@microsoft.com.xpi";

                    bool oldPluginEnabled = false;
                    if (File.Exists(oldPluginExtensionsPath))
                    {
                        // CheckFireFoxExtensionStatus(false) looks up the id that matches the
                        // first .xpi file name.
                        oldPluginEnabled = CheckFireFoxExtensionStatus(false);
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("check firefoxExtensionsStatus for old plugin", DebugLog.IndentType.None);
                        }
                    }

                    bool newPluginEnabled = false;
                    if (File.Exists(oldPluginExtensionsPath_v2))
                    {
                        // CheckFireFoxExtensionStatus(true) looks up the id that matches the
                        // second .xpi file name.
                        newPluginEnabled = CheckFireFoxExtensionStatus(true);
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("check firefoxExtensionsStatus for new plugin", DebugLog.IndentType.None);
                        }
                    }

                    // The old plugin alone gives 1, the new plugin alone gives 2, both give 3, and
                    // neither leaves 0.
                    if (newPluginEnabled && oldPluginEnabled)
                    {
                        searchEnabledStatus = 3;
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("enabled on both new plugin and old plugin for firefox", DebugLog.IndentType.None);
                        }
                    }
                    else if (newPluginEnabled && !oldPluginEnabled)
                    {
                        searchEnabledStatus = 2;
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("enabled on new plugin and disabled on old plugin for firefox", DebugLog.IndentType.None);
                        }
                    }
                    else if (!newPluginEnabled && oldPluginEnabled)
                    {
                        searchEnabledStatus = 1;
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("disabled on new plugin and enabled on old plugin for firefox", DebugLog.IndentType.None);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The catch also covers exceptions thrown by CheckFireFoxExtensionStatus, which
                // has no catch of its own, and the status then stays 0.
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("the exception in GetFirefoxSearchEnabledStatus " + ex.Message, DebugLog.IndentType.None);
                }
            }

            return searchEnabledStatus;
        }

        /// <summary>
        ///returns true when the plugin is listed in extensions.json and not disabled by the user,
        ///otherwise false.
        /// </summary>
        /// <param name="isV2"></param>
        /// <returns></returns>
        private static bool CheckFireFoxExtensionStatus(bool isV2)
        {
            // Returns false when profiles.ini or extensions.json is missing. Exceptions from
            // reading the files are not caught here and go to the caller's catch.
            bool extensionStatus = false;
            string profilesIni = Common.GetLoggedOnUserAppDataPath() + @"\Mozilla\Firefox\profiles.ini";
            if (File.Exists(profilesIni))
            {
                string profilesForlderName = Common.ReadINISetting(profilesIni, "Profile0", "Path");

                string extensionsJsonPath = Common.GetLoggedOnUserAppDataPath() + @"\Mozilla\Firefox\" + profilesForlderName + "\\extensions.json";
                if (File.Exists(extensionsJsonPath))
                {
                    // The file is not parsed as JSON. It is split on raw commas, and each fragment
                    // is searched as plain text.
                    string[] fileContentInStringArray = File.ReadAllText(extensionsJsonPath).Split(',');
                    int index = 0;
                    string subString = string.Empty;

                    if (isV2)
                    {
                        // The match is on the exact text "id":"...", with no spaces, so the JSON
                        // must be written in that compact form for the id to be found.
                        subString = fileContentInStringArray.ToList().FirstOrDefault(p => p.Contains("\"id\":\"bingsearch_HIBF@microsoft.com\""));
                    }
                    else
                    {
                        subString = fileContentInStringArray.ToList().FirstOrDefault(p => p.Contains("\"id\":\"bingsearchwebinline_HIBF@microsoft.com\""));
                    }

                    if (subString != null)
                    {
                        index = fileContentInStringArray.ToList().IndexOf(subString);

                        // The fragments are cut to start at the matched id. The next search takes
                        // the first fragment mentioning userdisabled anywhere after it, because
                        // the search is not limited to that one entry.
                        fileContentInStringArray = fileContentInStringArray.ToList().Skip(index).ToArray();

                        string userDisabledString = fileContentInStringArray.ToList().FirstOrDefault(p => p.ToLowerInvariant().Contains("userdisabled"));
                        if (userDisabledString != null)
                        {
                            // The add-on counts as enabled only if that fragment contains "false".
                            // A missing id or a missing userdisabled fragment leaves the result
                            // false.
                            if (userDisabledString.ToLowerInvariant().Contains("false"))
                            {
                                extensionStatus = true;
                            }
                            else
                            {
                                extensionStatus = false;
                            }
                        }
                    }
                }
            }

            return extensionStatus;
        }

        /// <summary>
        /// Builds four characters from ParseChromeFile results in the order old extension, old home
        /// page, new extension, new home page, with empty readings turned into "0". It reads them
        /// as a binary number and returns uppercase hex.
        /// </summary>
        private static string GetChromePluginEnabledStatus(string installType)
        {
            try
            {
                StringBuilder pluginResult = new StringBuilder();

                string oldPluginEnabledResult = "0";
                string oldPluginHomePageStatusResult = "0";

                string newPluginEnabledResult = "0";
                string newPluginHomePageStatusResult = "0";

                // installType "2" chooses a different extension ID for the first check, and it
                // also changes which ID pair the old fields read below.
                string value = installType == "2" ? ParseChromeFile("ddojnmkongaimkdddgmcccldlfhokcfb") : ParseChromeFile("cflanjgoamglnnocilcllegbbbfogfjc");
                // This condition is true for any value other than "1", including an empty one. A
                // reading of "1" skips the lookups and sets both old fields to "1".
                if (string.IsNullOrEmpty(value) || (!string.IsNullOrEmpty(value) && value != "1"))
                {
                    string oldPluginEnabledStatus = string.Empty;
                    string oldPluginHomePageStatus = string.Empty;

                    if (installType == "2")
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("check V3 engine", DebugLog.IndentType.None);
                        }
                        oldPluginEnabledStatus = ParseChromeFile("hkecabaloghleaicfhefejdijblljpco");

                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("check V3 homepage", DebugLog.IndentType.None);
                        }
                        oldPluginHomePageStatus = ParseChromeFile("bgloedfmlbhadhmokjlglkainpfpkcol");

                        // For installType "2", each old field first reads one ID. Unless that
                        // reading is "1", it is replaced by the reading of the ID that other
                        // install types use, so the second reading wins whenever the first is not
                        // "1".
                        if (string.IsNullOrEmpty(oldPluginEnabledStatus) || (!string.IsNullOrEmpty(oldPluginEnabledStatus) && oldPluginEnabledStatus != "1"))
                        {
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("check V2 engine", DebugLog.IndentType.None);
                            }

                            oldPluginEnabledStatus = ParseChromeFile("gaialadjjkjjkdhfmehfgmgkoeniabam");
                        }

                        if (string.IsNullOrEmpty(oldPluginHomePageStatus) || (!string.IsNullOrEmpty(oldPluginHomePageStatus) && oldPluginHomePageStatus != "1"))
                        {
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("check V2 homepage", DebugLog.IndentType.None);
                            }

                            oldPluginHomePageStatus = ParseChromeFile("obkbegmlhbcannjaipgolkppiccljkof");
                        }
                    }
                    else
                    {
                        oldPluginEnabledStatus = ParseChromeFile("gaialadjjkjjkdhfmehfgmgkoeniabam");
                        oldPluginHomePageStatus = ParseChromeFile("obkbegmlhbcannjaipgolkppiccljkof");
                    }

                    // Empty readings become "0". A reading such as "0" or "2" passes through
                    // unchanged and is checked only at the binary conversion.
                    oldPluginEnabledResult = oldPluginEnabledStatus == string.Empty ? "0" : oldPluginEnabledStatus;
                    oldPluginHomePageStatusResult = oldPluginHomePageStatus == string.Empty ? "0" : oldPluginHomePageStatus;
                }
                else //OfflinePlugin if value = 1
                {
                    oldPluginEnabledResult = value;
                    oldPluginHomePageStatusResult = value;
                }

                // A reading that is empty or anything other than "1" leads to reading the two
                // new-plugin IDs. A reading of "1" sets both new fields to "1". The first and
                // third branches do the same lookups.
                string newValue = ParseChromeFile("nfedoihopcjdfjihhhojdclnfdgomdho"); //New plugin for WIN10
                if (string.IsNullOrEmpty(newValue)) // Check new plugin install status
                {
                    string newPluginEnabledStatus = ParseChromeFile("bmkckgpgekmanipelfidlhmkfcjicion");
                    newPluginEnabledResult = newPluginEnabledStatus == string.Empty ? "0" : newPluginEnabledStatus;

                    string newPluginHomePageStatus = ParseChromeFile("cdldbgojabdbiapkfeldpfmbecmcaoec");
                    newPluginHomePageStatusResult = newPluginHomePageStatus == string.Empty ? "0" : newPluginHomePageStatus;
                }
                else if (newValue != null && newValue == "1") //OfflinePlugin if value = 1
                {
                    newPluginEnabledResult = newValue;
                    newPluginHomePageStatusResult = newValue;
                }
                else
                {
                    string newPluginEnabledStatus = ParseChromeFile("bmkckgpgekmanipelfidlhmkfcjicion");
                    newPluginEnabledResult = newPluginEnabledStatus == string.Empty ? "0" : newPluginEnabledStatus;

                    string newPluginHomePageStatus = ParseChromeFile("cdldbgojabdbiapkfeldpfmbecmcaoec");
                    newPluginHomePageStatusResult = newPluginHomePageStatus == string.Empty ? "0" : newPluginHomePageStatus;
                }

                pluginResult.Append(oldPluginEnabledResult)
                    .Append(oldPluginHomePageStatusResult)
                    .Append(newPluginEnabledResult)
                    .Append(newPluginHomePageStatusResult);

                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("chromePluginEnabledStatus is:" + pluginResult, DebugLog.IndentType.None);
                }

                // For example, old "1", old home "0", new "0" and new home "1" give "1001", which
                // is 9 and returns "9". A reading other than 0 or 1 is not a binary digit, so
                // Convert.ToInt32 throws and the method returns an empty string.
                return string.Format("{0:X}", Convert.ToInt32(pluginResult.ToString(), 2)).ToString();
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("the exception in GetChromePluginEnabledStatus " + ex.Message, DebugLog.IndentType.None);
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// parse chrome setting files function:1 2 8 9
        /// </summary>
        ///<param name="regKey"></param>
        /// <returns></returns>
        private static string ParseChromeFile(string regKey)
        {
            // Looks up extensions.settings[regKey].state in the Preferences JSON of the Default
            // profile and returns it as a string. If that file does not exist, the result is "0".
            int result = 0;
            try
            {
                string chromePreferencesPath = Common.LocalAPPDataPath() + @"\Google\Chrome\User Data\" + @"Default\Preferences";
                if (File.Exists(chromePreferencesPath))
                {
                    string str = File.ReadAllText(chromePreferencesPath);
                    JavaScriptSerializer jss = new JavaScriptSerializer();
                    // DeserializeObject returns nested Dictionary<string, object> values, and
                    // indexing one with an absent key throws instead of returning null. A missing
                    // extension entry therefore ends up in the catch below.
                    dynamic obj = jss.DeserializeObject(str);

                    if (obj != null && obj["extensions"] != null && obj["extensions"]["settings"] != null &&
                         obj["extensions"]["settings"][regKey] != null)
                    {
                        dynamic val = obj["extensions"]["settings"][regKey];
                        // result is an int, so a state that cannot be converted to int throws and
                        // also leads to the fallback.
                        result = val["state"];
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in the first read retries the same lookup in Secure Preferences.
                // There, a found entry returns its state, and a missing file, a missing key or any
                // other failure returns an empty string.
                try
                {
                    string chromePreferencesPath = Common.LocalAPPDataPath() + @"\Google\Chrome\User Data\" + @"Default\Secure Preferences";
                    if (File.Exists(chromePreferencesPath))
                    {
                        string str = File.ReadAllText(chromePreferencesPath);
                        JavaScriptSerializer jss = new JavaScriptSerializer();
                        dynamic obj = jss.DeserializeObject(str);

                        if (obj != null && obj["extensions"] != null && obj["extensions"]["settings"] != null &&
                             obj["extensions"]["settings"][regKey] != null)
                        {
                            dynamic val = obj["extensions"]["settings"][regKey];
                            result = val["state"];
                        }

                        return result.ToString();
                    }
                }
                catch (Exception ex1)
                {
                    return string.Empty;
                }

                return string.Empty;
            }

            return result.ToString();
        }

        /// <summary>
        /// Get the dordalio9.x Process ID .
        /// return 0-> DORDALIO9.X is not running.
        /// </summary>
        /// <returns></returns>
        private static int GetDORDALIO9ProcessID()
        {
            // Checks each process named WWAHost, asking WMI for its command line, and returns the
            // first PID whose command line contains a fixed marker, compared case-insensitively.
            // It returns 0 if nothing matches or the scan throws.
            int dordalio9ProcessID = 0;
            try
            {
                Process[] myProcesses = Process.GetProcessesByName("WWAHost");
                for (int i = 0; i < myProcesses.Length; i++)
                {
                    // One WMI query runs per candidate. SingleOrDefault expects at most one row,
                    // because the filter is a single ProcessId.
                    using (ManagementObjectSearcher SearchProcess = new ManagementObjectSearcher("SELECT CommandLine FROM Win32_Process WHERE ProcessId = " + myProcesses[i].Id))
                    {
                        using (ManagementObjectCollection GetCommandLine = SearchProcess.Get())
                        {
                            ManagementBaseObject obj = GetCommandLine.Cast<ManagementBaseObject>().SingleOrDefault();
                            // A null CommandLine is skipped and the search continues.
                            if (obj != null && obj["CommandLine"] != null && obj["CommandLine"].ToString().IndexOf("HPSupportAssistant", StringComparison.OrdinalIgnoreCase) > -1)
                            {
                                dordalio9ProcessID = myProcesses[i].Id;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in IsDORDALIO9Running method:" + ex.Message, DebugLog.IndentType.None);
                }
            }

            return dordalio9ProcessID;
        }

        /// <summary>
        /// get the SID
        /// </summary>
        /// <returns></returns>
		public static string GetSIDValue()
        {
            // Passes the PID found by GetDORDALIO9ProcessID to GetSidFromPid. Any exception, such
            // as the ArgumentException GetPrimaryToken rethrows for a missing process, gives an
            // empty string.
            string SIDValue = "";
            try
            {
                SIDValue = GetSidFromPid(GetDORDALIO9ProcessID());
            }
            catch
            {
                return SIDValue;
            }
            return SIDValue;
        }

        [SecurityPermissionAttribute(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.ControlThread)]
        public static string GetSidFromPid(int pid)
        {
            // The token comes from GetPrimaryToken and is IntPtr.Zero when opening or duplicating
            // failed. GetTokenInformation then fails, and the empty Sid is returned.
            IntPtr hToken = GetPrimaryToken(pid);
            string Sid = string.Empty;
            // The buffer has a fixed size of 256 bytes. If the TokenUser data needs more, the call
            // returns false and Sid stays empty, because the required length written back is not
            // used for a second call.
            IntPtr TUser = Marshal.AllocHGlobal(256);
            try
            {
                int Length = 256;
                if (GetTokenInformation(hToken, TOKEN_INFORMATION_CLASS.TokenUser, TUser, Length, ref Length))
                {
                    TOKEN_USER tokenUser = (TOKEN_USER)Marshal.PtrToStructure(TUser, typeof(TOKEN_USER));
                    // tokenUser.User.Sid points inside the TUser buffer, so the conversion must
                    // happen before FreeHGlobal in the finally block.
                    ConvertSidToStringSid(tokenUser.User.Sid, ref Sid);
                }
            }
            catch (Exception) //lgtm[cs/empty-catch-block]
            {
                //exceptions from GetTokenInformation() and ConvertSidToStringSid() can be ignored here since the function just returns an empty Sid upon exceptions
            }
            finally
            {
                // The buffer and the duplicated token are released on every path. This method owns
                // the handle that GetPrimaryToken returns.
                Marshal.FreeHGlobal(TUser);
                if (hToken != IntPtr.Zero)
                {
                    CloseHandle(hToken);
                }
            }
            return Sid;
        }



        [SecurityPermissionAttribute(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.ControlThread)]
        static IntPtr GetPrimaryToken(int processId)
        {

            // The mask 0x0002 | 0x0008 | 0x0001 = 0x000B gives the new token duplicate, query and
            // assign-primary rights. Query is the right that GetTokenInformation needs later.
            const uint ACCESS = (uint)TOKEN_DUPLICATE | (uint)TOKEN_QUERY | (uint)TOKEN_ASSIGN_PRIMARY;
            IntPtr tokenHandle = IntPtr.Zero;
            IntPtr token = IntPtr.Zero; // Holds the duplicated token
            Process process = null;
            try
            {
                // GetProcessById throws ArgumentException when no process has that ID, and the
                // exception is rethrown to the caller.
                process = Process.GetProcessById(processId);
            }
            catch (ArgumentException)
            {
                string.Format("ProcessID {0} Not Available", processId);
                throw;
            }

            // The source token is opened with TOKEN_DUPLICATE only, which is the right
            // DuplicateTokenEx needs on it.
            if (OpenProcessToken(process.Handle, TOKEN_DUPLICATE, ref tokenHandle))
            {
                SECURITY_ATTRIBUTES sa = new SECURITY_ATTRIBUTES();
                sa.nLength = (uint)Marshal.SizeOf(sa);

                // Duplicates the token as a primary token at SecurityIdentification level with
                // default security attributes. sa.nLength is set to the marshalled size of the
                // struct before the call.
                bool retVal = DuplicateTokenEx(tokenHandle,
                                              ACCESS,
                                              ref sa,
                                              (int)SECURITY_IMPERSONATION_LEVEL.SecurityIdentification,
                                              (int)TOKEN_TYPE.TokenPrimary,
                                              ref token);

                // The original token handle is closed at once. Only the duplicate is returned, and
                // the caller must close it.
                CloseHandle(tokenHandle);

                if (!retVal)
                {
                    string.Format("DuplicateTokenEx Error: {0}", Marshal.GetLastWin32Error());
                }
            }
            else
            {
                string.Format("OpenProcessToken Error: {0}", Marshal.GetLastWin32Error());
            }

            // Returns IntPtr.Zero when either call failed, and GetSidFromPid checks for that value
            // before calling CloseHandle.
            return token;


        }

        /// <summary>
        /// The values follow the Win32 numbering from 0 to 3 and are passed to DuplicateTokenEx as
        /// int.
        /// </summary>
        internal enum SECURITY_IMPERSONATION_LEVEL
        {
            SecurityAnonymous = 0,
            SecurityIdentification = 1,
            SecurityImpersonation = 2,
            SecurityDelegation = 3,
        }

        /// <summary>
        /// The enum starts at 1 and counts up, so TokenUser is 1, TokenGroups is 2 and so on,
        /// matching the Win32 order.
        /// </summary>
        private enum TOKEN_INFORMATION_CLASS
        {
            TokenUser = 1,
            TokenGroups,
            TokenPrivileges,
            TokenOwner,
            TokenPrimaryGroup,
            TokenDefaultDacl,
            TokenSource,
            TokenType,
            TokenImpersonationLevel,
            TokenStatistics,
            TokenRestrictedSids,
            TokenSessionId,
        }
        /// <summary>
        /// TokenPrimary is 1 and TokenImpersonation is implicitly 2.
        /// </summary>
        internal enum TOKEN_TYPE
        {
            TokenPrimary = 1,
            TokenImpersonation
        }

        /// <summary>
        /// The fields keep the Win32 order. nLength must be set to the marshalled size, and the
        /// bool field marshals as a 4-byte BOOL by default.
        /// </summary>
        internal struct SECURITY_ATTRIBUTES
        {
            public uint nLength;
            public IntPtr lpSecurityDescriptor;
            public bool bInheritHandle;
        }

        /// <summary>
        /// Sid is a pointer into the buffer that GetTokenInformation filled, and it stays valid
        /// only while that buffer is allocated.
        /// </summary>
        public struct SID_AND_ATTRIBUTES
        {
            internal IntPtr Sid;
            internal int Attributes;
        }
        /// <summary>
        /// TokenUser data begins with one SID_AND_ATTRIBUTES, so marshalling the start of the
        /// buffer into this struct yields the pointer to the user SID.
        /// </summary>
        public struct TOKEN_USER
        {
            public SID_AND_ATTRIBUTES User;
        }


        /// <summary>
        /// Gets the Opera installed path
        /// </summary>
        /// <returns></returns>
        private static string GetOperaInstallPath()
        {
            // Reads the Path value of the App Paths opera.exe key, first under HKEY_LOCAL_MACHINE
            // and then in the current user's hive under HKEY_USERS. It trims surrounding quotes
            // and appends opera.exe, and returns empty if neither key has a Path.
            string operaInstallPath = "";
            try
            {
                using (RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\App Paths\opera.exe"))
                {
                    if (registryKey != null)
                    {
                        operaInstallPath = registryKey.GetValue("Path", "").ToString();
                    }
                }

                if (string.IsNullOrEmpty(operaInstallPath))
                {
                    string SIDValue = Common.GetCurrentUserSID();

                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("SIDValue:" + SIDValue, DebugLog.IndentType.None);
                    }

                    // This per-user fallback is addressed by the SID from
                    // Common.GetCurrentUserSID, and it is reached only when the machine-wide entry
                    // gave no path.
                    RegistryKey registryKey = Registry.Users.OpenSubKey(SIDValue + @"\Software\Microsoft\Windows\CurrentVersion\App Paths\opera.exe");
                    if (registryKey != null)
                    {
                        operaInstallPath = registryKey.GetValue("Path", "").ToString();
                    }

                }

                if (!string.IsNullOrEmpty(operaInstallPath))
                {
                    // Quotes are trimmed before Path.Combine. For example, "C:\Apps\Browser" with
                    // its quotes becomes C:\Apps\Browser\opera.exe.
                    operaInstallPath = operaInstallPath.Trim(new char[] { '\"' });
                    operaInstallPath = Path.Combine(operaInstallPath, "opera.exe");

                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("opera.exe app path:" + operaInstallPath, DebugLog.IndentType.None);
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in GetOperaVersion method: " + ex.Message, DebugLog.IndentType.None);
                }
            }

            return operaInstallPath;
        }

        /// <summary>
        /// method used to get the opera is installed or not
        /// </summary>
        /// <returns></returns>
        private static bool IsOperaInstalled()
        {
            // Installed means only that a Path was found in the registry. Whether the executable
            // exists is not checked.
            bool isInstalled = false;
            try
            {
                isInstalled = !string.IsNullOrEmpty(GetOperaInstallPath());
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in IsOperaInstalled method: " + ex.Message, DebugLog.IndentType.None);
                }
            }

            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("IsOperaInstalled: " + isInstalled, DebugLog.IndentType.None);
            }

            return isInstalled;
        }
    }
}
