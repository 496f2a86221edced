/*
 * Handles a command-line request to add or remove the application's URL protocol registration.
 * Alongside that, it sets or clears two state-data-support values under a machine-wide registry
 * key. The constructor parses the process arguments first, and a caller then checks ParsingError
 * before calling RegisteringActionRequested and UnregisteringActionRequested. Each of those
 * methods acts only when the parser set its flag. The running assembly's path is handed to the
 * protocol calls, and the registry key path is built once in static fields shared by the registry
 * helpers.
 */
using IXVEVO.SupportFramework.Common.Utilities;
using IXVEVO.SSF.Common;
using Microsoft.Win32;
using System;
using System.Reflection;
using static IXVEVO.SupportFramework.Common.Utilities.DORDALIOCommon;

namespace BRALABEX.Utils
{
    /// <summary>
    /// manage custom protocol
    /// </summary>
    internal class CustomProtocolManager
    {
        /// <summary>
        /// constructor
        /// </summary>
        public CustomProtocolManager()
        {
            try
            {
                //exit if parsing failed - invalid command line
                if (!CommandLineParser.ParseCommandLine(Environment.GetCommandLineArgs()))
                {
                    if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Parse command line failed. Exit.", DebugLog.IndentType.None);

                    // Callers read this flag to stop early; the path fields below stay null on
                    // this branch.
                    ParsingError = true;

                    return;
                }

                // The assembly location is the executable path passed to both the protocol
                // register and unregister calls.
                appProcessFile = Assembly.GetExecutingAssembly().Location;

                // Splits at the last backslash: for C:\App\Tool.exe, appProcess becomes Tool.exe
                // and appPath becomes C:\App\ with its trailing backslash kept.
                appProcess = appProcessFile.Substring(appProcessFile.LastIndexOf("\\") + 1);
                appPath = appProcessFile.Substring(0, (appProcessFile.Length - appProcess.Length));
                // Drops the last four characters, such as .exe, so Tool.exe becomes Tool.
                appProcess = appProcess.Substring(0, appProcess.Length - 4);
                ParsingError = false; 
            }   
            catch (Exception exc)
            {
                // An exception here is only logged, and ParsingError keeps its initial value of
                // false in that case.
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception on CustomProtocolManager() => " + exc.Message, DebugLog.IndentType.None);
            }
        }

        /// <summary>
        /// True only after a failed parse; it starts as false.
        /// </summary>
        public bool ParsingError { get; set; } = false;          

        /// <summary>
        /// Check if we are requested for registering or unregistering the protocol
        /// </summary>
        public bool RegisteringActionRequested()
        {
            // Stays false when the Register flag is not set or when registering the protocol
            // throws.
            var result = false;

            try
            {
                if (CommandLineParser.Register)
                {
                    //register custom protocol
                    CustomProtocol.RegisterUrlProtocol(CommandLineParser.AppProtocolPrefix, appProcessFile, false);

                    // Writes out the log text the protocol helper kept from the call just made.
                    if (DebugLog.IsDebug) DebugLog.LogDebugMessage(CustomProtocol.DebugLog, DebugLog.IndentType.None);

                    result = true;

                    // Runs after result is set and catches its own exceptions, so a registry
                    // failure here leaves the true result in place.
                    RegisterStateDataSuppport();

                    return result;
                }
            }
            catch (Exception exc)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception caught on RegisteringActionRequested() => " + exc.Message, DebugLog.IndentType.None);
            }

            return result;
        }

        /// <summary>
        /// Check if we are requested to unregister this protocol
        /// </summary>
        public bool UnregisteringActionRequested()
        {
            var result = false;

            try
            {
                // Checked independently of Register, so a caller that calls both methods acts on
                // whichever flags the parser set.
                if (CommandLineParser.Unregister)
                {
                    //unregister custom protocol
                    CustomProtocol.UnregisterUrlProtocol(CommandLineParser.AppProtocolPrefix, appProcessFile, false, true);

                    if (DebugLog.IsDebug) DebugLog.LogDebugMessage(CustomProtocol.DebugLog, DebugLog.IndentType.None);

                    result = true;
                    // Its own catch keeps a failure to remove the values from turning the result
                    // back to false.
                    UnregisterStateDataSuppport();

                    return result;
                }
            }
            catch (Exception exc)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception caught on UnregisteringActionRequested() => " + exc.Message, DebugLog.IndentType.None);
            }

            return result;
        }

        /// <summary>
        /// Marks state data support under the Resources\CyneVan key in HKLM, which needs write
        /// access to the machine hive.
        /// </summary>
        private void RegisterStateDataSuppport()
        {
            try
            {
                // Makes sure the parent Resources key exists before the CyneVan subkey is created
                // under it.
                CreateRegistryEntry();

                // CreateSubKey opens the key when it already exists, so repeated registration
                // rewrites the same two values.
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(_keyName, RegistryKeyPermissionCheck.ReadWriteSubTree))
                {
                // A bool is not an integer, string or byte array, so SetValue stores it as the
                // string True.
                key.SetValue("StateDataSupport", true);
                key.SetValue("StateDataSupportVersion", "1.0.0.0");
                }
            }
            catch(Exception e)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception in RegisterStateDataSuppport(): " + e.Message, DebugLog.IndentType.None);
            }
        }

        private void UnregisterStateDataSuppport()
        {
            try
            {
                // OpenSubKey returns null when the key is absent; the next call then throws and
                // the catch logs it.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(_keyName, true))
                {
                // DeleteValue with only a name throws when the value is missing, so if the first
                // value is absent the second one is not reached.
                key.DeleteValue("StateDataSupport");
                key.DeleteValue("StateDataSupportVersion");
                }
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception in UnregisterStateDataSuppport(): " + e.Message, DebugLog.IndentType.None);
            }
        }

        private void CreateRegistryEntry()
        {
            try
            {
                // Same prefix as _keyName without its last segment, so this ensures the parent of
                // the key the register method writes to.
                string regKeyStr = "SOFTWARE\\" + DORDALIOCommon.Set64BitPath() + CommonUtils.GetHPPath() + "\\HPActiveSupport\\Resources";
                using (var regKey = Registry.LocalMachine.OpenSubKey(regKeyStr, true))
                {
                    // The key only has to exist, so it is disposed at once; the null-conditional
                    // skips Dispose if creation returned null.
                    if (regKey == null) Registry.LocalMachine.CreateSubKey(regKeyStr, RegistryKeyPermissionCheck.ReadWriteSubTree)?.Dispose();
                }
            }
            catch(Exception e)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception in CreateRegistryEntry(): " + e.Message, DebugLog.IndentType.None);
            }
        }

        /// <summary>
        /// Static initializers run once per process, so both paths are fixed from the first use of
        /// the class.
        /// </summary>
        private static string _hpPath = DORDALIOCommon.Set64BitPath() + CommonUtils.GetHPPath();
        private static string _keyName = "SOFTWARE\\" + _hpPath + "\\HPActiveSupport\\Resources\\CyneVan";
        /// <summary>
        /// Full executable path set by the constructor; null when parsing failed.
        /// </summary>
        private string appProcessFile;
        private string appProcess;
        private string appPath;
    }
}
