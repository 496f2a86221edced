/*
 * Decides whether a virtual support agent may be offered, and launches it. Support is granted when
 * one registry flag enables it outright, or when a second registry flag allows it and the UI
 * language given to the constructor is supported. On DORDALIO 9 or higher, language support is a
 * prefix match against a fixed list; on earlier versions, it requires a non-empty title entry in a
 * per-language localization XML file. Launching either starts a local executable from the parent
 * path or opens a protocol URI through the shell, passing a context and, when known, the printer
 * serial number.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using IXVEVO.SupportFramework.Common.Utilities;
using IXVEVO.SSF.Common;
using Microsoft.Win32;

namespace ObvoFen.Models
{
    /// <summary>
    /// Class for checking if the profile is VA eligible
    /// </summary>
    internal class VirtualAgentProfile
    {
        /// <summary>
        /// Both key paths are relative to HKEY_LOCAL_MACHINE and share the prefix built by the two
        /// helper calls; they differ only in the final subkey.
        /// </summary>
        private static readonly string _ShowCountryVAPath = @"SOFTWARE\" + DORDALIOCommon.Set64BitPath() + CommonUtils.GetHPPath() + "\\HPActiveSupport\\HPSF\\Targeting";
        private static readonly string _VAEnabledPath = @"SOFTWARE\" + DORDALIOCommon.Set64BitPath() + CommonUtils.GetHPPath() + "\\HPActiveSupport\\Devices";
        /// <summary>
        /// Matched as prefixes of the UI language, so for example "en-US" or "pt-BR" match "en"
        /// or "pt".
        /// </summary>
        private static readonly string[] _dordalio9SupportedLanguages = new string[] { "en", "es", "fr", "de", "zh", "ja", "nl", "pt" };

        /// <summary>
        /// Stored exactly as passed to the constructor; a null or blank value makes
        /// IsLanguageSupported return false.
        /// </summary>
        private string _uiLanguage;

        internal VirtualAgentProfile(string UILanguage)
        {
            _uiLanguage = UILanguage;
        }

        internal bool IsVirtualAgentSupported
        {
            get
            {
                // The OR short-circuits, so when VAEnabled is true neither the country flag nor
                // the language is checked. Each check catches its own exceptions and returns
                // false.
                return CheckVAEnabled() || (CheckShowCountryVA() && IsLanguageSupported());
            }
        }

        /// <summary>
        /// Reads the VAEnabled value as text and parses it as a boolean, ignoring case. A missing
        /// key, a missing value (which defaults to "false") or text that does not parse, such as
        /// "1", all give false.
        /// </summary>
        private bool CheckVAEnabled()
        {
            bool bValue = false;

            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(_VAEnabledPath))
                {
                    if (key != null)
                    {
                        bool bResult;
                        bool.TryParse(key.GetValue("VAEnabled", "false").ToString(), out bResult);
                        bValue = bResult;
                    }
                }
            }
            catch(Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage(string.Format("Exception in CheckVAEnabled(); => {0}", ex.Message));
                }
            }

            return bValue;
        }

        /// <summary>
        /// Uses the same read-and-parse rule as CheckVAEnabled, applied to the ShowCountryVA value
        /// under the targeting key.
        /// </summary>
        private bool CheckShowCountryVA()
        {
            bool bValue = false;

            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(_ShowCountryVAPath))
                {
                    if (key != null)
                    {
                        bool bResult;
                        bool.TryParse(key.GetValue("ShowCountryVA", "false").ToString(), out bResult);
                        bValue = bResult;
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage(string.Format("Exception in CheckShowCountryVA(); => {0}", ex.Message));
                }
            }

            return bValue;
        }

        private bool IsLanguageSupported()
        {
            bool bValue = false;

            try
            {
                // A null, empty or whitespace-only language is rejected before either check runs.
                if (!string.IsNullOrEmpty(_uiLanguage?.Trim()))
                {
                    // On DORDALIO 9 or higher no file is read. The lowercased language is tested
                    // with StartsWith against each listed code, so any code that begins with a
                    // listed code, such as "zh-hant", is accepted.
                    if (DORDALIOCommon.IsDORDALIO9OrHigher)
                    {
                        // Only codes that begin with a listed code are accepted.
                        bValue = Array.FindAll(_dordalio9SupportedLanguages, language=> _uiLanguage.ToLower().StartsWith(language)).Length > 0;
                    }
                    else
                    {
                        // A null or empty path skips loading and leaves the result false.
                        string strLocalizationFilePath = GetLocalizationFile(_uiLanguage);
                        XElement elementVATitle = null;

                        if (!string.IsNullOrEmpty(strLocalizationFilePath))
                        {
                            // A missing file, or a root element not named LOCALIZATION, makes this
                            // line throw; the catch below turns that into false.
                            elementVATitle = XDocument.Load(strLocalizationFilePath).Element("LOCALIZATION").Element("VA_Troubleshoot_title");
                        }
                        
                        bValue = elementVATitle != null && !string.IsNullOrEmpty(elementVATitle.Value.Trim());
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage(string.Format("Exception in IsLanguageSupported(). Language => {0} : {1}", _uiLanguage, ex.Message));
                }
            }

            return bValue;
        }

        /// <summary>
        /// Method for launching Virtual agent
        /// </summary>
        /// <param name="onAfterVirtualAgentLoadedCallback">Callback event to be called after Virtual agent is successfully loaded</param>
        internal void LaunchVirtualAgent(EventHandler onAfterVirtualAgentLoadedCallback)
        {
            // Throws when the agent is not supported. When it is supported, the callback runs with
            // null sender and arguments after the launch call returns, even if that call logged an
            // exception, because the private overload catches its own errors.
            if (IsVirtualAgentSupported)
            {
                LaunchVirtualAgent();

                if (onAfterVirtualAgentLoadedCallback != null)
                {
                    onAfterVirtualAgentLoadedCallback.Invoke(null, null);
                }
            }
            else
            {
                throw new Exception("Virtual Agent not supported on this system or current language.");
            }
        }

        /// <summary>
        /// Method for launching Virtual agent
        /// </summary>
        private void LaunchVirtualAgent()
        {
            try
            {
                string strContext = CommandLineParser.LaunchPoint == "55" ? "PrinterOfflineCheckToVA2" : "PrinterOfflineCheckToVA";
                // The serial number comes from the current printer device first, then from the
                // command line, and otherwise is an empty string.
                string strPrinterSerialNumber = !string.IsNullOrEmpty(CommonUtils.CurrentPrinterDevice?.SerialNumber) ? CommonUtils.CurrentPrinterDevice?.SerialNumber : (!string.IsNullOrEmpty(CommandLineParser.PrinterSerialNumber) ? CommandLineParser.PrinterSerialNumber : "");
                System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo();
                
                if (DORDALIOCommon.IsDORDALIO8)
                {
                    // For example, context PrinterOfflineCheckToVA and serial ABC123 give the
                    // arguments "PrinterOfflineCheckToVA ABC123 /StateData"; an empty serial
                    // leaves two spaces between the context and the switch.
                    strContext = strContext + " " + strPrinterSerialNumber + " /StateData";
                    string strFile = "LordaRix.exe";

                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage(string.Format("Running {0} {1});", strFile, strContext));
                    }

                    startInfo.FileName = strFile;
                    startInfo.Arguments = strContext;
                    string directory = System.IO.Directory.GetCurrentDirectory();
                    // The launcher is started by bare file name, so the working directory is
                    // switched temporarily to the parent path and then restored, even if Start
                    // throws.
                    System.IO.Directory.SetCurrentDirectory(DORDALIOCommon.ParentPath);
                    try
                    {
                        System.Diagnostics.Process.Start(startInfo);
                    }
                    finally
                    {
                        System.IO.Directory.SetCurrentDirectory(directory);
                    }
                }
                else
                {
                    // The Device and StateData parameters are added only when a serial is known,
                    // so serial ABC123 gives the context
                    // "PrinterOfflineCheckToVA&Device=ABC123&StateData=true".
                    if (!string.IsNullOrEmpty(strPrinterSerialNumber))
                    {
                        strContext = strContext + "&Device=" + strPrinterSerialNumber + "&StateData=true";
                    }

                    startInfo.FileName = "HPSupportAssistant://VirtualAgent?Context=" + strContext;
                    // Shell execution lets Process.Start pass a protocol URI to its registered
                    // handler instead of treating it as an executable path.
                    startInfo.UseShellExecute = true;

                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage(string.Format("Launch Virtual Agent => {0}", startInfo.FileName));
                    }

                    System.Diagnostics.Process.Start(startInfo);
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage(string.Format("Exception in LaunchVirtualAgent(); => {0}", ex.Message));
                }
            }
        }

        /// <summary>
        /// Method for going various possible paths to get the localization file
        /// </summary>
        /// <param name="UILanguage">UI language</param>
        /// <returns>Path of localization file if exists else returns null</returns>
        private string GetLocalizationFile(string UILanguage)
        {
            string strFilePath = null;

            try
            {
                // Registry.GetValue returns null when the key is absent, and the empty default
                // when the Path value is absent; in either case that value is returned unchanged.
                strFilePath = (string)Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\" + DORDALIOCommon.Set64BitPath() + CommonUtils.GetHPPath() + "\\HPActiveSupport", "Path", "");

                if (!string.IsNullOrEmpty(strFilePath))
                {
                    // The stored install path is joined with no separator added, so it must end
                    // with one; for "fr" the appended part is
                    // Resources\Translations\fr\localize_fr.xml.
                    strFilePath = strFilePath + "Resources\\Translations\\" + UILanguage + "\\localize_" + UILanguage + ".xml";
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage(string.Format("Exception in GetLocalizationFile({0}); => {1}", UILanguage, ex.Message));
                }
            }

            return strFilePath;
        }
    }
}
