using IXVEVO.SSF.Common;
using IXVEVO.SupportFramework.Common.Utilities;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Text;

namespace BingPopup
{
    /// <summary>
    /// Static helpers that detect installed browsers, the default browser and the partner add-ons
    /// in the signed-in user's profile. Every check catches its own exceptions and returns false,
    /// "Other" or an empty string instead of throwing.
    /// </summary>
    class BingCheckCommon
    {
        #region FixedValue

        internal const string CHROME_BROWSER_NAME = "Google Chrome";

        internal const string EDGE_BROWSER_NAME = "Microsoft EDGE";

        internal const string EXPLORER_BROWSER_NAME = "Internet Explorer";

        internal const string FIREFOX_BROWSER_NAME = "Mozilla Firefox";

        internal const string OTHER = "Other";
        #region Chrome Extension extensionID
        /// <summary>
        /// Chrome extension folder names. The v1 set is always checked; between v2 and v3 only one
        /// is checked, chosen by the InstallType value under BingPopup_HKLM.
        /// </summary>
        internal const string homePageAndEngineReg_v1 = "nfedoihopcjdfjihhhojdclnfdgomdho";

        internal const string homePageAndEngineReg_v2 = "cflanjgoamglnnocilcllegbbbfogfjc";

        internal const string homePageAndEngineReg_v3 = "ddojnmkongaimkdddgmcccldlfhokcfb";

        internal const string engineReg_v1 = "bmkckgpgekmanipelfidlhmkfcjicion";

        internal const string engineReg_v2 = "gaialadjjkjjkdhfmehfgmgkoeniabam";

        internal const string engineReg_v3 = "hkecabaloghleaicfhefejdijblljpco";

        internal const string homepageReg_v1 = "cdldbgojabdbiapkfeldpfmbecmcaoec";

        internal const string homepageReg_v2 = "obkbegmlhbcannjaipgolkppiccljkof";

        internal const string homepageReg_v3 = "bgloedfmlbhadhmokjlglkainpfpkcol";
        #endregion

        #region Firefox Extension extensionID
        /// <summary>
        /// Firefox add-on file names, matched as files directly inside the profile's extensions
        /// folder.
        /// </summary>
        internal const string firefox_searchEngine_v1 = "bingsearchwebinline_HIBF@microsoft.com.xpi";

        internal const string firefox_searchEngine_v2 = "bingsearch_HIBF@microsoft.com.xpi";

        /// <summary>
        /// Homepage URLs, matched as substrings of the browser.startup.homepage line in prefs.js.
        /// </summary>
        internal const string firefox_homepage_v1 = "https://www.bing.com/?pc=HIBF";

        internal const string firefox_homepage_v2 = "https://www.bing.com/?pc=HI2F";

        internal const string firefox_homepage_v3 = "https://www.bing.com/?pc=HI3F";
        #endregion
        #endregion

        #region Fixed Importings
        /// <summary>
        /// Reads one INI value. An empty default means a missing key comes back as an empty string.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32", CharSet = System.Runtime.InteropServices.CharSet.Unicode, SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Winapi)]
        internal static extern uint GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, StringBuilder lpReturnedString, uint nSize, string lpFileName);
        /// <summary>
        /// Fills a caller-owned buffer with section names, each ending in a null, followed by one
        /// more null.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Winapi)]
        static extern uint GetPrivateProfileSectionNames
               (IntPtr pszReturnBuffer, uint nSize, string lpFileName);
        /// <summary>
        /// The same relative path is also opened under HKCU in GetFireFoxInstallPath, despite the
        /// name.
        /// </summary>
        internal static string AppPath_HKLM
        {
            get
            {
                return @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\";
            }
        }
        internal static string UserChoice
        {
            get
            {
                return @"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\http\UserChoice";
            }
        }
        #endregion

        #region Browser / Extension Check
        internal static bool IsChromeInstalled()
        {
            bool findChrome = false;
            try
            {
                // Per-user installs live under the profile's AppData\Local and are not covered by
                // the Program Files checks.
                string userBrowserPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), @"AppData\Local\Google\Chrome\application\chrome.exe");
                string browserPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), @"Google\Chrome\Application\chrome.exe");
                string otherBrowserPath;
                // ProgramFiles gives the x86 folder to a 32-bit process on 64-bit Windows, so the
                // other Program Files folder is derived by swapping the name. Either way both
                // locations get probed.
                if (browserPath.Contains("Program Files (x86)"))
                {
                    otherBrowserPath = browserPath.Replace("Program Files (x86)", "Program Files");
                }
                else
                {
                    otherBrowserPath = browserPath.Replace("Program Files", "Program Files (x86)");
                }

                findChrome = File.Exists(browserPath) || File.Exists(otherBrowserPath) || File.Exists(userBrowserPath);
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception in IsChromeInstalled method: " + ex.Message, DebugLog.IndentType.None);
            }
            if (DebugLog.IsDebug) DebugLog.LogDebugMessage("isChromeInstalled: " + findChrome.ToString(), DebugLog.IndentType.None);
            return findChrome;
        }
        internal static bool IsFirefoxInstalled()
        {
            bool findFirefox = false;
            try
            {
                findFirefox = File.Exists(GetFireFoxInstallPath());
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception in IsFirefoxInstalled method: " + ex.Message, DebugLog.IndentType.None);
            }
            if (DebugLog.IsDebug) DebugLog.LogDebugMessage("IsFirefoxInstalled: " + findFirefox.ToString(), DebugLog.IndentType.None);
            return findFirefox;
        }
        internal static string GetDefaultBrowser()
        {
            string defaultBrowserName = OTHER;
            try
            {
                // OpenSubKey returns null when the user has never chosen a default browser, and
                // the result then stays "Other".
                using (RegistryKey userchoice = Registry.CurrentUser.OpenSubKey(UserChoice))
                {
                    if (userchoice != null)
                    {
                        string progId = userchoice.GetValue("ProgId", "").ToString();

                        // Chrome is matched on the exact ProgId, while Firefox is matched by
                        // substring because its ProgId can carry an install-specific suffix.
                        if (progId == "ChromeHTML") defaultBrowserName = CHROME_BROWSER_NAME;

                        if (defaultBrowserName == OTHER && progId.Contains("FirefoxURL")) defaultBrowserName = FIREFOX_BROWSER_NAME;
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception in GetDefaultBrowser method: " + ex.Message, DebugLog.IndentType.None);
            }
            if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Default browser is: " + defaultBrowserName, DebugLog.IndentType.None);
            return defaultBrowserName;
        }
        /// <summary>
        /// True if either the v1 add-on or the current v2/v3 add-on is present. Chrome must be
        /// installed first.
        /// </summary>
        internal static bool IsExtensionExists_Chrome()
        {
            if (!IsChromeInstalled()) return false;
            return IsSpecificExtensionExist_Chrome(true) || IsSpecificExtensionExist_Chrome(false);
        }

        internal static bool IsExtensionExists_FireFox()
        {
            if (!IsFirefoxInstalled()) return false;
            return IsSpecificExtensionExists_FireFox(true) || IsSpecificExtensionExists_FireFox(false);
        }
        internal static bool IsBingHomePageExists_Chrome()
        {
            if (!IsChromeInstalled()) return false;
            return IsSpecificHomePageExists_Chrome(true) || IsSpecificHomePageExists_Chrome(false);
        }

        internal static bool IsBingHomePageExists_FireFox()
        {
            if (!IsFirefoxInstalled()) return false;
            return IsSpecificHomePageExists_FireFox(true) || IsSpecificHomePageExists_FireFox(false);
        }

        #region Chrome Extension
        /// <summary>
        /// Only the "Default" Chrome profile is examined, not other profiles. isVersion1 picks the
        /// v1 IDs; otherwise InstallType "1" picks v2 and "2" picks v3, and any other value finds
        /// nothing.
        /// </summary>
        internal static bool IsSpecificExtensionExist_Chrome(bool isVersion1)
        {
            bool findChromeExtension = false;
            try
            {
                string chromeHomePageExtensionPath = LocalAPPDataPath() + @"\Google\Chrome\User Data\Default\Extensions\";
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("chrome homepage extension path on this machine:" + chromeHomePageExtensionPath, DebugLog.IndentType.None);
                if (isVersion1)
                {
                    if (Directory.Exists(chromeHomePageExtensionPath + homePageAndEngineReg_v1) || Directory.Exists(chromeHomePageExtensionPath + engineReg_v1))
                    {
                        if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Chrome: Old(V1) search engine extension exists on this machine.", DebugLog.IndentType.None);
                        findChromeExtension = true;
                    }
                }
                else
                {
                    // A missing key gives null here, which throws. The catch then turns that into
                    // false.
                    using (RegistryKey startup_setting = Registry.LocalMachine.OpenSubKey(BingPopup_HKLM))
                    {
                        // An absent InstallType value defaults to "1", meaning the v2 IDs.
                        var sSetting = startup_setting.GetValue("InstallType", "1").ToString();
                        if (sSetting == "1")
                        {
                            if (Directory.Exists(chromeHomePageExtensionPath + homePageAndEngineReg_v2) || Directory.Exists(chromeHomePageExtensionPath + engineReg_v2))
                            {
                                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Chrome: New(V2) search engine extension exists on this machine.", DebugLog.IndentType.None);
                                findChromeExtension = true;
                            }
                        }
                        else if (sSetting == "2")
                        {
                            if (Directory.Exists(chromeHomePageExtensionPath + homePageAndEngineReg_v3) || Directory.Exists(chromeHomePageExtensionPath + engineReg_v3))
                            {
                                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Chrome: New(V3) search engine extension exists on this machine.", DebugLog.IndentType.None);
                                findChromeExtension = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception in IsSpecificExtensionExist_Chrome method: " + ex.Message, DebugLog.IndentType.None);
            }
            return findChromeExtension;
        }
        #endregion

        #region Firefox Extension
        internal static bool IsSpecificExtensionExists_FireFox(bool isVersion1)
        {
            bool findFireFoxExtension = false;
            try
            {
                // If no profile is resolved, GetCurrentFFProfilePath returns an empty string and
                // the path collapses to the Firefox folder itself, so nothing matches.
                string ffExtensionPath = GetLoggedOnUserAppDataPath() + @"\Mozilla\Firefox\" + GetCurrentFFProfilePath() + @"\extensions\";
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("FireFox extension path on this machine:" + ffExtensionPath, DebugLog.IndentType.None);
                if (isVersion1)
                {
                    if (File.Exists(ffExtensionPath + firefox_searchEngine_v1))
                    {
                        if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Firefox: Old(V1) search engine extension exists on this machine.", DebugLog.IndentType.None);
                        findFireFoxExtension = true;
                    }
                }
                else
                {
                    if (File.Exists(ffExtensionPath + firefox_searchEngine_v2))
                    {
                        if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Firefox: New(V2) search engine extension exists on this machine.", DebugLog.IndentType.None);
                        findFireFoxExtension = true;
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception in IsSpecificExtensionExists_FireFox method: " + ex.Message, DebugLog.IndentType.None);
            }
            return findFireFoxExtension;
        }
        #endregion

        #region Chrome Homepage
        internal static bool IsSpecificHomePageExists_Chrome(bool isVersion1)
        {
            bool findChromeExtension = false;
            try
            {
                string chromeHomePageExtensionPath = LocalAPPDataPath() + @"\Google\Chrome\User Data\Default\Extensions\";
                if (isVersion1)
                {
                    if (Directory.Exists(chromeHomePageExtensionPath + homePageAndEngineReg_v1) || Directory.Exists(chromeHomePageExtensionPath + homepageReg_v1))
                    {
                        if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Chrome: Old(V1) homepage extension exists on this machine.", DebugLog.IndentType.None);
                        findChromeExtension = true;
                    }
                }
                else
                {
                    using (RegistryKey startup_setting = Registry.LocalMachine.OpenSubKey(BingPopup_HKLM))
                    {
                        var sSetting = startup_setting.GetValue("InstallType", "1").ToString();
                        if (sSetting == "1")
                        {
                            if (Directory.Exists(chromeHomePageExtensionPath + homePageAndEngineReg_v2) || Directory.Exists(chromeHomePageExtensionPath + homepageReg_v2))
                            {
                                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Chrome: New(V2) search homepage extension exists on this machine.", DebugLog.IndentType.None);
                                findChromeExtension = true;
                            }
                        }
                        else if (sSetting == "2")
                        {
                            if (Directory.Exists(chromeHomePageExtensionPath + homePageAndEngineReg_v3) || Directory.Exists(chromeHomePageExtensionPath + homepageReg_v3))
                            {
                                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Chrome: New(V3) homepagee extension exists on this machine.", DebugLog.IndentType.None);
                                findChromeExtension = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception in IsSpecificHomePageExists_Chrome method: " + ex.Message, DebugLog.IndentType.None);
            }
            return findChromeExtension;
        }
        #endregion

        #region Firefox Homepage
        /// <summary>
        /// Scans prefs.js line by line. v1 stops at its first match; v2/v3 keep reading, and a
        /// later line can only add a match, never clear one.
        /// </summary>
        internal static bool IsSpecificHomePageExists_FireFox(bool isVersion1)
        {
            bool findFireFoxExtension = false;
            try
            {
                string ffHomepagePath = GetLoggedOnUserAppDataPath() + @"\Mozilla\Firefox\" + GetCurrentFFProfilePath() + @"\prefs.js";
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("FireFox HomePage path on this machine:" + ffHomepagePath, DebugLog.IndentType.None);
                if (File.Exists(ffHomepagePath))
                {
                    // The reader is closed only on normal completion. On an exception it is left
                    // for the finalizer.
                    StreamReader sr = new StreamReader(ffHomepagePath);
                    while (!sr.EndOfStream)
                    {
                        string line = sr.ReadLine();
                        if (line.Contains("browser.startup.homepage"))
                        {
                            if (isVersion1)
                            {
                                if (line.Contains(firefox_homepage_v1))
                                {
                                    if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Firefox: Old(V1) homepage extension exists on this machine.", DebugLog.IndentType.None);
                                    findFireFoxExtension = true;
                                    break;
                                }
                            }
                            else
                            {
                                if (line.Contains(firefox_homepage_v2))
                                {
                                    if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Firefox: New(V2) homepagee extension exists on this machine.", DebugLog.IndentType.None);
                                    findFireFoxExtension = true;
                                }
                                else if (line.Contains(firefox_homepage_v3))
                                {
                                    if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Firefox: New(V3) homepagee extension exists on this machine.", DebugLog.IndentType.None);
                                    findFireFoxExtension = true;
                                }
                            }
                        }
                    }
                    sr.Close();
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception in IsSpecificHomePageExists_FireFox method: " + ex.Message, DebugLog.IndentType.None);
            }
            return findFireFoxExtension;
        }
        #endregion

        /// <summary>
        /// Returns the profile folder relative to the Firefox roaming folder, with backslashes, for
        /// example "Profiles\abcd.default-release", or an empty string if none is found.
        /// </summary>
        internal static string GetCurrentFFProfilePath()
        {
            string profilePath = "";
            try
            {
                string ffPath = GetLoggedOnUserAppDataPath() + @"\Mozilla\Firefox";
                string ffProfileFile = Path.Combine(ffPath, "profiles.ini");
                if (File.Exists(ffProfileFile))
                {
                    // The version is "0" when Firefox is not found, which selects the pre-67
                    // lookup below.
                    int ffVersion = Convert.ToInt32(GetFirefoxMajorVersion());
                    string[] ffSections = GetSectionNames(ffProfileFile);
                    if (ffSections != null && ffProfileFile.Length > 0)
                    {
                        // From Firefox 67 on, profiles.ini holds Install sections whose Default
                        // key names the profile path directly. Only the first such section is
                        // used.
                        if (ffVersion >= 67) //Firefox 67 and later
                        {
                            string installSectionIni = "";
                            for (int item = 0; item < ffSections.Length; item++)
                            {
                                if (ffSections[item].Contains("Install"))
                                {
                                    installSectionIni = ffSections[item];
                                    break;
                                }
                            }
                            if (!string.IsNullOrEmpty(installSectionIni))
                            {
                                profilePath = ReadINISetting(ffProfileFile, installSectionIni, "Default");
                            }
                        }
                        else
                        {
                            // Before 67, the profile marked Default=1 is used.
                            for (int i = 0; i < ffSections.Length; i++)
                            {
                                if (ReadINISetting(ffProfileFile, ffSections[i], "Default") == "1")
                                {
                                    profilePath = ReadINISetting(ffProfileFile, ffSections[i], "Path");
                                    break;
                                }
                            }
                        }

                        // INI paths use forward slashes, which are converted before they are
                        // joined with Windows paths.
                        profilePath = profilePath.Replace("/", "\\");

                        // Falls back to the profile named "default" when nothing was found or that
                        // profile has no prefs.js.
                        if (string.IsNullOrEmpty(profilePath) || !File.Exists(Path.Combine(ffPath, profilePath + @"\prefs.js")))
                        {
                            for (int i = 0; i < ffSections.Length; i++)
                            {
                                if (ReadINISetting(ffProfileFile, ffSections[i], "Name") == "default")
                                {
                                    profilePath = ReadINISetting(ffProfileFile, ffSections[i], "Path");
                                    break;
                                }
                            }
                            profilePath = profilePath.Replace("/", "\\");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception in GetCurrentFFProfilePath method: " + ex.Message, DebugLog.IndentType.None);
            }
            return profilePath;
        }
        /// <summary>
        /// Returns the full path of firefox.exe taken from the App Paths "Path" value, checked in
        /// HKLM and then in HKCU. It returns an empty string when neither is present.
        /// </summary>
        static string GetFireFoxInstallPath()
        {
            string firefoxPath = "";
            try
            {
                using (RegistryKey startup_setting = Registry.LocalMachine.OpenSubKey(AppPath_HKLM + "firefox.exe"))
                {
                    if (startup_setting != null)
                    {
                        firefoxPath = startup_setting.GetValue("Path", "").ToString();
                    }
                }
                if (string.IsNullOrEmpty(firefoxPath))
                {
                    using (RegistryKey startup_setting = Registry.CurrentUser.OpenSubKey(AppPath_HKLM + "firefox.exe"))
                    {
                        if (startup_setting != null)
                        {
                            firefoxPath = startup_setting.GetValue("Path", "").ToString();
                        }
                    }
                }
                if (!string.IsNullOrEmpty(firefoxPath)) firefoxPath = Path.Combine(firefoxPath, "firefox.exe");
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception in GetFirefoxVersion method: " + ex.Message, DebugLog.IndentType.None);
            }
            return firefoxPath;
        }

        /// <summary>
        /// Returns the text before the first dot of the file version, for example "115.0.2" gives
        /// "115". If there is no dot, Substring throws and "0" is returned.
        /// </summary>
        static string GetFirefoxMajorVersion()
        {
            string mVersion = "0";
            try
            {
                string firefoxPath = GetFireFoxInstallPath();
                if (!string.IsNullOrEmpty(firefoxPath))
                {
                    string fullVersion = FileVersionInfo.GetVersionInfo(firefoxPath).FileVersion;
                    int loc = fullVersion.IndexOf(".");
                    mVersion = fullVersion.Substring(0, loc);
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception in GetFirefoxVersion method: " + ex.Message, DebugLog.IndentType.None);
            }
            return mVersion;
        }
        #endregion
        #region OTHER
        internal static string BingPopup_HKLM
        {
            get
            {
                return GetValidHPRegPath() + "HPActiveSupport\\Resources\\BingPopup";
            }
        }
        /// <summary>
        /// The presence of syswow64 is used as the 64-bit OS test, independent of process bitness.
        /// </summary>
        internal static bool Is64BitSystem
        {
            get
            {
                string programPath = Path.GetPathRoot(Environment.SystemDirectory);
                return (File.Exists(Path.Combine(programPath, @"Windows\syswow64\notepad.exe")));
            }
        }

        internal static string GetProgramFilesPath
        {
            get
            {
                if (Is64BitSystem)
                {
                    return Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
                }
                else
                {
                    return Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                }
            }
        }

        /// <summary>
        /// A 32-bit vendor key on 64-bit Windows is read through the Wow6432Node redirection path.
        /// </summary>
        internal static string Set64BitPath()
        {
            try
            {
                if (Is64BitSystem)
                {
                    return "Wow6432Node\\";
                }
                else
                {
                    return "";
                }
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Ends with a backslash so that callers can append subkeys. Newer installs use the IXVEVO
        /// key name instead.
        /// </summary>
        internal static string GetValidHPRegPath()
        {
            try
            {
                string regPath = @"SOFTWARE\" + Set64BitPath() + @"Velvito-Calmelix\";

                if (DORDALIOCommon.IsDORDALIO9OrHigher)
                {
                    regPath = regPath.Replace("Velvito-Calmelix", "IXVEVO");
                }
                return regPath;
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception in GetValidHPRegPath(BingCheckCommon) method:" + ex.Message, DebugLog.IndentType.None);
            }
            return "";
        }

        private static string LocalAPPDataPath()
        {
            // Builds the path from the interactively logged-on user rather than the process
            // account, so a service account still reads the console user's profile.
            return Path.GetPathRoot(Environment.SystemDirectory) + @"Users\" + getLoggedOnUser() + @"\AppData\Local";
        }
        static string GetLoggedOnUserAppDataPath()
        {
            return Path.GetPathRoot(Environment.SystemDirectory) + @"Users\" + getLoggedOnUser() + @"\AppData\Roaming";
        }
        static string getLoggedOnUser()
        {
            string value = GetLoggedOnUserFullName();
            if (!string.IsNullOrEmpty(value))
            {
                // Strips the "DOMAIN\" prefix, so "PC\alice" gives "alice". When no user is found,
                // the literal "NULL" becomes the folder name and no paths exist.
                return value.Substring(value.LastIndexOf('\\') + 1);
            }
            return "NULL";
        }
        static string GetLoggedOnUserFullName()
        {
            try
            {
                string userName = "";
                // Win32_ComputerSystem.UserName is the console session user. It is null with no
                // one signed in, and ToString then throws, which gives "NULL".
                ObjectQuery query = new System.Management.ObjectQuery("SELECT * FROM Win32_ComputerSystem");
                ManagementObjectSearcher searcher = new System.Management.ManagementObjectSearcher(query);

                foreach (var process in searcher.Get())
                {
                    userName = ((ManagementObject)process)["UserName"].ToString();
                }
                return userName;

            }
            catch
            {
                return "NULL";
            }

        }

        internal static string ReadINISetting(string iniFilePath, string section, string key)
        {
            // Values longer than 254 characters are truncated.
            var returnValue = new StringBuilder(255);
            GetPrivateProfileString(section, key, "", returnValue, 255, iniFilePath);
            return returnValue.ToString();
        }
        public static string[] GetSectionNames(string iniFilePath)
        {
            // Allocates 32767 bytes. The memory is freed on both return paths.
            uint MAX_SIZE = (uint)short.MaxValue;
            IntPtr sectionBytes = System.Runtime.InteropServices.Marshal.AllocCoTaskMem((int)MAX_SIZE);
            uint bytesReturned = GetPrivateProfileSectionNames(sectionBytes, MAX_SIZE, iniFilePath);
            if (bytesReturned == 0)
            {
                System.Runtime.InteropServices.Marshal.FreeCoTaskMem(sectionBytes);
                return null;
            }
            // A return value of 0 means no sections or no file. The last byte is the list
            // terminator, so it is trimmed before splitting.
            string local = System.Runtime.InteropServices.Marshal.PtrToStringAnsi(sectionBytes, (int)bytesReturned).ToString();
            System.Runtime.InteropServices.Marshal.FreeCoTaskMem(sectionBytes);
            return local.Substring(0, local.Length - 1).Split('\0');
        }
        #endregion
    }
}
