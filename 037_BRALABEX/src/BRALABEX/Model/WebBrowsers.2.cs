/*
 * Deletes the browsing history, cookies and cache of Internet Explorer 11, Chrome and Firefox for
 * the logged-in user, and also offers checks that find and kill running browser processes.
 * ExecuteWebBrowsersCleanUp starts a BackgroundWorker whose Worker_DoWork handles the three
 * browsers in turn, skipping any that the App Paths registry key shows as not installed. Each
 * browser step returns 1 or -1, and SetReturnedValue merges these codes so that a single -1 is
 * kept to the end. The worker stores the merged code in the static result field. Meanwhile the
 * caller polls the worker, moves the progress bar and posts state-data updates, then posts a pass
 * or error result based on that field. The Chrome and Firefox steps first try the native
 * file-system helper and fall back to the plain System.IO helpers near the end of the file.
 */
using System;
using System.IO;
using System.Linq;
using System.Management;
using System.ServiceProcess;
using System.Windows;
using Hp.Bridge.Client.BusinessLogic.PerfTuneupNativeBL;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Timers;
using System.Threading;
using BRALABEX.Utils;
using BRALABEX.ViewModel;
using Microsoft.Win32;
using HP.OCF.StateData;
using Hp.Bridge.Client.SDKs.FileSystemNativeSDK;
using Hp.Bridge.Client.SDKs.PerfTuneupNativeSDK;
using IXVEVO.SupportFramework.Common.Utilities;

namespace BRALABEX.Model
{
    /// <summary>
    /// Every member is static, so the state of a run lives in the static fields below and is shared
    /// by every caller of the class.
    /// </summary>
    public sealed class WebBrowsers
    {
        /// <summary>
        /// Text log that every method here writes to, one line per step or exception.
        /// </summary>
        private static LogWriter LogWrite = new LogWriter();
        /// <summary>
        /// Outcome of the latest run: -1 until the worker writes its merged code, and 1 only when
        /// no browser step failed.
        /// </summary>
        private static int result = -1;
        /// <summary>
        /// UTC start time of the current run as a string; it is passed to every XML error log entry
        /// so that all of a run's entries carry the same start time.
        /// </summary>
        private static String UniversalTestStartTime;

        /// <summary>
        /// Settings used by the private helpers to look up translated error messages; the public
        /// entry method uses the view model's own HCSettings instead.
        /// </summary>
        private static BRALABEXSettings HCSettings = new BRALABEXSettings();

        /// <summary>
        /// Runs the whole cleanup and blocks until it ends, returning 1 on success and -1
        /// otherwise. The worker deletes the files while this method, on its own thread, moves
        /// obj.ProgressBarValue through a band of percentageAssigned points that starts at the
        /// bar's current value, and posts state-data for action 4. percentageAssigned must not be
        /// zero: the division at the pbValueCap line would throw DivideByZeroException, and the
        /// catch block would return -1 while the worker already started keeps running.
        /// </summary>
        public static int ExecuteWebBrowsersCleanUp(MainWindowVM obj, int percentageAssigned, StateDataHandler sdHandler)
        {
            try
            {
                // Clears any code left by an earlier run, so a run that never reaches the worker's
                // assignment is reported as an error.
                result = -1;
                // Taken before the worker starts, so every error log the helpers write during this
                // run gets this time.
                UniversalTestStartTime = DateTime.UtcNow.ToString();
                BackgroundWorker bw = new BackgroundWorker();
                bw.WorkerReportsProgress = true;
                // The worker cannot be cancelled; the only way out of the wait loop below is for
                // the worker to finish.
                bw.WorkerSupportsCancellation = false;

                bw.DoWork += new DoWorkEventHandler(Worker_DoWork);
                bw.ProgressChanged += new ProgressChangedEventHandler(Bw_ProgressChanged);
                bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Worker_RunWorkerCompleted);

                // Starts Worker_DoWork on a thread-pool thread; WaitMethod returns 0 while the
                // worker is still busy.
                bw.RunWorkerAsync();
                int waitResult = 0;
                waitResult = WaitMethod(bw);
                // Start of this action's band on the progress bar; the target end of the band is
                // currentPbValue + percentageAssigned.
                int currentPbValue = obj.ProgressBarValue;
                // Converts one bar step into the action's own 0 to 100 percentage. Example:
                // percentageAssigned = 20 gives pbValueCap = 5, so each one-point step of the bar
                // adds 5 to currentPercentage.
                int pbValueCap = 100 / percentageAssigned;
                int currentPercentage = 0;
                
                while (waitResult == 0)//if is not finished keeps acting on pb
                {
                    // The bar creeps up one point per poll but stops 2 points short of the band's
                    // end until the worker finishes. Example: currentPbValue 40 with
                    // percentageAssigned 20 lets it rise to 58 (it stops once it is no longer
                    // below 58), while currentPercentage rises by 5 each step.
                    if (obj.ProgressBarValue < currentPbValue + percentageAssigned - 2)
                    {
                        obj.ProgressBarValue += 1;
                        currentPercentage = currentPercentage + pbValueCap;
                    }
                    // Posts the running status on every poll, even after the bar has stopped
                    // moving, so the state data keeps getting updates during a long cleanup.
                    sdHandler?.PostUpdateActionStatus(4, StateData_ActionStatus.ExecutionStarted, null, currentPercentage, currentPbValue);
                    // Poll interval; with one bar step per poll, a 20-point band needs about 36
                    // seconds before the bar stops at its cap.
                    Thread.Sleep(2000);
                    waitResult = WaitMethod(bw);
                  } //while

                // Animates the rest of the band in 20 ms steps once the worker is done. Example:
                // bar at 58, band end 60: i runs 58, 59, 60, so the bar goes up three times to 61,
                // and the next line sets it back to 60.
                for (int i = obj.ProgressBarValue; i <= currentPbValue + percentageAssigned; i++)
                {
                    obj.ProgressBarValue += 1;
                    currentPercentage = currentPercentage + pbValueCap;
                    Thread.Sleep(20);
                }

                // Forces the bar to the exact end of the band, whatever the loops above left it
                // at.
                obj.ProgressBarValue = currentPbValue + percentageAssigned;
                currentPercentage = 100;
                // Keeps the bar below 100 so that only a later step can show the whole run as
                // complete.
                if (obj.ProgressBarValue >= 100)
                {
                    obj.ProgressBarValue = 99;
                }

                // result is written by the worker before it finishes, and is reset to -1 at the
                // start of each run, so anything but 1 is posted as an error.
                if (result==1)
                {                   
                    // Success path: the end status, then the Passed condensed result, then a
                    // detailed Passed entry, then the verbose results, all for action 4.
                    sdHandler?.PostUpdateActionStatus(4, StateData_ActionStatus.ExecutionEnded, null, currentPercentage, obj.ProgressBarValue);
                    sdHandler?.PostCondensedActionResults(4, StateData_StatusResult.Passed, null, obj.ProgressBarValue);
                    sdHandler?.AddActionResult(4, HPPTUXMLLogging.LogXMLInternalCode.E3.ToString(), obj.HCSettings.getResourceTranslation("ChkClearWebBrowser"), StateData_ResultId.Passed, null);
                    sdHandler?.PostVerboseActionResults(4, obj.ProgressBarValue);
                }
                else
                {                    
                    // Error path: the same four posts, with Error and FatalDataError in place of
                    // the pass values.
                    sdHandler?.PostUpdateActionStatus(4, StateData_ActionStatus.ExecutionEnded, null, currentPercentage, obj.ProgressBarValue);
                    sdHandler?.PostCondensedActionResults(4, StateData_StatusResult.Error, null, obj.ProgressBarValue);
                    sdHandler?.AddActionResult(4, HPPTUXMLLogging.LogXMLInternalCode.E1.ToString(), obj.HCSettings.getResourceTranslation("ChkClearWebBrowser"), StateData_ResultId.FatalDataError, null);
                    sdHandler?.PostVerboseActionResults(4, obj.ProgressBarValue);
                }
                // Returns the worker's merged code, which is the same value that decided which
                // path was posted above.
                return result;
            }
            catch (Exception ex)
            {
                // Any exception in the polling or posting lands here; it is logged to the debug
                // log, the text log and the XML log, and then error results are posted.
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("exception in WebBrowsers ExecuteWebBrowsersCleanUp(): " + Environment.NewLine + ex.ToString());
                LogWrite.AddEntry("FATAL ERROR-" + ex.GetType().ToString() + "-Class: BRALABEX.Model.WebBrowsers: " + ex.Message.ToString());
                LogWrite.AddEntry(">>>>>>>>>>>>>>Web Browsers Clean-Up END<<<<<<<<<<<<<<<<<<<<<");
                HPPTUXMLLogging.AddErrorLog(HPPTUXMLLogging.LogXMLElementName.WebBrowserCleanUp, HPPTUXMLLogging.LogType.FatalError, ex.Message.ToString(), ex.Message.ToString(), HPPTUXMLLogging.LogXMLInternalCode.E1, UniversalTestStartTime);
                // Same cap at 99 as on the normal path.
                if (obj.ProgressBarValue >= 100)
                    obj.ProgressBarValue = 99;
                sdHandler?.PostCondensedActionResults(4, StateData_StatusResult.Error, null, obj.ProgressBarValue);
                sdHandler?.AddActionResult(4, HPPTUXMLLogging.LogXMLInternalCode.E1.ToString(), obj.HCSettings.getResourceTranslation("ChkClearWebBrowser"), StateData_ResultId.FatalDataError, null);
                sdHandler?.PostVerboseActionResults(4, obj.ProgressBarValue);
                // The caller gets -1 here whatever the worker later stores in result.
                return -1;
            }
        }


        /// <summary>
        /// Runs the package's Internet Explorer cleanup and turns its boolean into 1 or -1. An
        /// exception is logged with internal code EA0 and also gives -1.
        /// </summary>
        private static int DeleteIEAll()
        {
            try
            {
                bool isCleanedUp = false;
                isCleanedUp = PerformanceDiagnosticPackage.IEBrowserCleanupAsync().GetResults();
                if (isCleanedUp)
                {
                    return 1;
                }
                return -1;
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("exception in WebBrowsers DeleteIEAll(): " + Environment.NewLine + ex.ToString());
                LogWrite.AddEntry("ERROR-" + ex.GetType().ToString() + "-Class: BRALABEX.Model.WebBrowsers DeleteIEAll() Method: " + ex.Message.ToString());
                HPPTUXMLLogging.AddErrorLog(HPPTUXMLLogging.LogXMLElementName.WebBrowserCleanUp, HPPTUXMLLogging.LogType.Error, ex.Message.ToString(), ex.Message.ToString(), HPPTUXMLLogging.LogXMLInternalCode.EA0, UniversalTestStartTime);
                return -1;
            }
        }

        /// <summary>
        /// Blocks on the async Chrome cleanup through Task.Result and turns its boolean into 1 or
        /// -1. A fault inside the task reaches the catch as an AggregateException, which is logged
        /// with internal code EB0.
        /// </summary>
        private static int DeleteChromeAll()
        {
            try
            {
                bool isCleanedUp = false;
                isCleanedUp = ChromeBrowserCleanUpLocal().Result;
                if (isCleanedUp)
                {
                    return 1;
                }
                return -1;
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("exception in WebBrowsers DeleteChromeHistory(): " + Environment.NewLine + ex.ToString());
                LogWrite.AddEntry("ERROR-" + ex.GetType().ToString() + "-Class: BRALABEX.Model.WebBrowsers DeleteChromeHistory() Method: " + ex.Message.ToString());
                HPPTUXMLLogging.AddErrorLog(HPPTUXMLLogging.LogXMLElementName.WebBrowserCleanUp, HPPTUXMLLogging.LogType.Error, ex.Message.ToString(), HCSettings.getResourceTranslation("EB01_ErrorMessage"), HPPTUXMLLogging.LogXMLInternalCode.EB0, UniversalTestStartTime);
                return -1;
            }
        }

        /// <summary>
        /// Deletes Chrome's Cache folder, history files and cookie files in the Default profile of
        /// the logged-in user. Each item is first deleted through FileSystemHelperNative, and on
        /// failure through the System.IO fallbacks below. Exceptions for a single item are logged
        /// and skipped. The method returns true only when the cache, history and cookies flags are
        /// all true, and it writes an XML error for history or cookies when that flag is false.
        /// </summary>
        private static async Task<bool> ChromeBrowserCleanUpLocal()
        {
            ChromeBrowserCleanupResult CleanupResult = new ChromeBrowserCleanupResult(true, true);
            // Path.Combine joins the pieces into the App Paths subkey for chrome.exe under
            // HKEY_LOCAL_MACHINE.
            string chromeRegistryPath = Path.Combine(@"SOFTWARE\Microsoft\", @"Windows\CurrentVersion\App Paths\", "chrome.exe");
            try
            {
                LogWrite.AddEntry("///////Getting RegKey chromeRegistryPath " + chromeRegistryPath);
                // ReadRegistryValueHKLM returns null when the key or the Path value is missing, so
                // the check below skips all deletion in that case.
                string resultValue = ReadRegistryValueHKLM(chromeRegistryPath, "Path");
                LogWrite.AddEntry("///////chromeRegistryPath value: " + resultValue);
                
                if (!String.IsNullOrEmpty(resultValue))
                {
                    // The profile folder is built from the system drive root, the Users folder and
                    // the logged-in user name, not read from the environment.
                    string ChromeProfilePath = Path.GetPathRoot(Environment.SystemDirectory) + "Users\\" + CommonUtils.GetLoggedUserName() + "\\AppData\\Local\\Google\\Chrome\\User Data\\Default\\";

                    try
                    {
                        LogWrite.AddEntry("///////Deleting Chrome cahe folder with FUSION: " + System.IO.Path.Combine(ChromeProfilePath, "Cache"));
                        // The cache is handled first so that its result is set even when
                        // enumerating the profile folder below throws.
                        CleanupResult.ChromeCacheCleanup = await FileSystemHelperNative.DeleteFileSystemObjectAsync(System.IO.Path.Combine(ChromeProfilePath, "Cache"), false);
                        LogWrite.AddEntry("///////Deleting Chrome cache folder FUSION_SDK execution RESULT: " + CleanupResult.ChromeCacheCleanup);

                        // On failure, DeleteChromeCache empties the folder in place; a result
                        // above 0 counts as success.
                        if (!CleanupResult.ChromeCacheCleanup)
                        {
                            LogWrite.AddEntry("///////Deleting Chrome cahe folder NO-FUSION");
                            if (DeleteChromeCache() > 0)
                                CleanupResult.ChromeCacheCleanup = true;
                            LogWrite.AddEntry("///////Deleting Chrome cache NO-FUSION RESULT: " + CleanupResult.ChromeCacheCleanup);
                        }
                    }
                    catch (Exception ecptCache)
                    {
                        LogWrite.AddEntry("//////Exception found when trying to delete Chrome cache folder " + ecptCache.Message);
                    }

                    // Throws if the profile folder does not exist; the outer catch then logs it,
                    // and the history and cookie flags keep their initial values.
                    foreach (string histCokfilePath in Directory.EnumerateFiles(@ChromeProfilePath))
                    {
                        try
                        {
                            // The test is made on the whole lowercased path returned by the
                            // enumeration. Each matching file overwrites the history flag, so the
                            // last matching file decides the final value.
                            if (histCokfilePath.ToLower().Contains("history"))
                            {
                                LogWrite.AddEntry("///////Deleting Chrome history file with FUSION : " + Path.Combine(ChromeProfilePath, histCokfilePath));
                                // Path.Combine returns its second argument when that argument is
                                // already a full path, as the enumerated entries are, so the path
                                // deleted is the enumerated file itself.
                                CleanupResult.ChromeHistoryCleanup = await FileSystemHelperNative.DeleteFileSystemObjectAsync(System.IO.Path.Combine(ChromeProfilePath, histCokfilePath), false);
                                LogWrite.AddEntry("///////Deleting Chrome history file FUSION_SDK execution RESULT: " + CleanupResult.ChromeHistoryCleanup);

                                if (!CleanupResult.ChromeHistoryCleanup)
                                {
                                    LogWrite.AddEntry("///////Deleting Chrome history file NO-FUSION");
                                    // The fallback does not work on the current file: it deletes
                                    // any file named exactly history in the profile folder, and it
                                    // returns 1 even when there is none.
                                    if (DeleteChromeHistory() > 0)
                                        CleanupResult.ChromeHistoryCleanup = true;
                                    LogWrite.AddEntry("///////Deleting Chrome history file NO-FUSION RESULT: " + CleanupResult.ChromeHistoryCleanup);
                                }
                            }
                            // This is a separate if, not an else-if, so a path that contains both
                            // words goes through both branches.
                            if (histCokfilePath.ToLower().Contains("cookies"))
                            {
                                LogWrite.AddEntry("///////Deleting Chrome cookies file: " + Path.Combine(ChromeProfilePath, histCokfilePath));
                                CleanupResult.ChromeCokiesCleanup = await FileSystemHelperNative.DeleteFileSystemObjectAsync(System.IO.Path.Combine(ChromeProfilePath, histCokfilePath), false);
                                LogWrite.AddEntry("///////Deleting Chrome cookies file FUSION_SDK execution RESULT: " + CleanupResult.ChromeCokiesCleanup);
                                if (!CleanupResult.ChromeCokiesCleanup)
                                {
                                    LogWrite.AddEntry("///////Deleting Chrome cookies file NO-FUSION");
                                    if (DeleteChromeCookies() > 0)
                                        CleanupResult.ChromeCokiesCleanup = true;
                                    LogWrite.AddEntry("///////Deleting Chrome cookies file NO-FUSION RESULT: " + CleanupResult.ChromeCokiesCleanup);
                                }
                            }
                        }
                        catch (Exception ecptHisCok)
                        {
                            LogWrite.AddEntry("//////Exception found when trying to delete chrome history or cookies files: " + ecptHisCok.Message);
                        }
                    }
               }
            }
            catch (Exception ex)
            {
                // Catches failures outside the per-item try blocks, such as a failing registry
                // read or enumeration; the flags keep their last values and the checks below still
                // run.
                LogWrite.AddEntry("//////General exception executing ChromeBrowserCleanUpLocal() " + ex.Message + " - " + ex.InnerException + " - ");
            }

            // Only history and cookies get an XML error here; a cache failure only makes the
            // method return false.
            if (!CleanupResult.ChromeHistoryCleanup)
                HPPTUXMLLogging.AddErrorLog(HPPTUXMLLogging.LogXMLElementName.WebBrowserCleanUp, HPPTUXMLLogging.LogType.Error, HCSettings.getResourceTranslation("EB01_ErrorMessage"), HCSettings.getResourceTranslation("EB01_ErrorMessage"), HPPTUXMLLogging.LogXMLInternalCode.EB01, UniversalTestStartTime);

            if (!CleanupResult.ChromeCokiesCleanup)
                HPPTUXMLLogging.AddErrorLog(HPPTUXMLLogging.LogXMLElementName.WebBrowserCleanUp, HPPTUXMLLogging.LogType.Error, HCSettings.getResourceTranslation("EB02_ErrorMessage"), HCSettings.getResourceTranslation("EB02_ErrorMessage"), HPPTUXMLLogging.LogXMLInternalCode.EB02, UniversalTestStartTime);


            // All three parts must succeed. Example: cache true, history true, cookies false gives
            // false, and DeleteChromeAll then returns -1.
            if (CleanupResult.ChromeCacheCleanup == true && CleanupResult.ChromeHistoryCleanup == true && CleanupResult.ChromeCokiesCleanup == true)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Blocks on the async Firefox cleanup and turns its boolean into 1 or -1. A fault in the
        /// task, such as a missing Profiles folder, is caught here, logged with internal code EC0,
        /// and gives -1.
        /// </summary>
        private static int DeleteFirefoxAll()
        {
            try
            {
                bool isCleanedUp = false;
                isCleanedUp = MozillaFirefoxBrowserCleanupAsyncLocal().Result;
                if (isCleanedUp)
                {
                    return 1;
                }
                return -1;
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("exception in WebBrowsers DeleteFirefoxHistory(): " + Environment.NewLine + ex.ToString());
                LogWrite.AddEntry("ERROR-" + ex.GetType().ToString() + "-Class: BRALABEX.Model.WebBrowsers DeleteFirefoxHistory() Method: " + ex.Message.ToString());
                HPPTUXMLLogging.AddErrorLog(HPPTUXMLLogging.LogXMLElementName.WebBrowserCleanUp, HPPTUXMLLogging.LogType.Error, ex.Message.ToString(), HCSettings.getResourceTranslation("EC01_ErrorMessage"), HPPTUXMLLogging.LogXMLInternalCode.EC0, UniversalTestStartTime);
                return -1;
            }
        }

        /// <summary>
        /// Deletes Firefox history, cookies and cache in the newest profile folder of the logged-in
        /// user, using DeleteIfExist for every item. History is taken from places.sqlite and its
        /// shm and wal companions in the Roaming profile, and the cache from cache2 in the Local
        /// profile. It returns true when history succeeded and at least one of cache or cookies
        /// succeeded.
        /// </summary>
        private static async Task<bool> MozillaFirefoxBrowserCleanupAsyncLocal()
        {
            MozillaFirefoxBrowserCleanupResult CleanupResult = default(MozillaFirefoxBrowserCleanupResult);
            // App Paths subkey for firefox.exe; a missing key or an empty Path value skips all
            // deletion.
            string mozillaRegistryPath = Path.Combine(@"SOFTWARE\Microsoft\", @"Windows\CurrentVersion\App Paths\", "firefox.exe");
            LogWrite.AddEntry("///////Getting firefoxRegKeyPath " + mozillaRegistryPath);
            string resultValue = ReadRegistryValueHKLM(mozillaRegistryPath, "Path");
            LogWrite.AddEntry("///////firefoxRegKeyPath value: " + resultValue);
            // Base AppData folder of the logged-in user; the Roaming and Local profile roots are
            // both built from it.
            string UserProfileAppPath = Path.GetPathRoot(Environment.SystemDirectory) + "Users\\" + CommonUtils.GetLoggedUserName() + "\\AppData\\";

             if (!String.IsNullOrEmpty(resultValue))
             {           
                // Picks the most recently created folder under the Roaming Profiles root; it
                // throws if that root does not exist.
                string MozillaProfilePath = GetMozillaProfilePath(UserProfileAppPath + @"Roaming" + @"\Mozilla\Firefox\Profiles\");
                LogWrite.AddEntry("///////Deleting Firefox history file with FUSION: " + System.IO.Path.Combine(MozillaProfilePath, "places.sqlite"));
                // The history flag takes the first success in the order places.sqlite,
                // places.sqlite-shm, places.sqlite-wal. Once one succeeds, the rest are still
                // deleted but their results are ignored. Example: places.sqlite fails and shm
                // succeeds, so the flag is true and wal is deleted without affecting it.
                bool retVal = await DeleteIfExist(CleanupResult, MozillaProfilePath, "places.sqlite");
                CleanupResult.MozillaHistoryCleanup = retVal;
                if (CleanupResult.MozillaHistoryCleanup == true)
                {
                    LogWrite.AddEntry("///////Deleting Firefox history file with FUSION: " + System.IO.Path.Combine(MozillaProfilePath, "places.sqlite-shm"));
                    await DeleteIfExist(CleanupResult, MozillaProfilePath, "places.sqlite-shm");
                    LogWrite.AddEntry("///////Deleting Firefox history file with FUSION: " + System.IO.Path.Combine(MozillaProfilePath, "places.sqlite-wal"));
                    await DeleteIfExist(CleanupResult, MozillaProfilePath, "places.sqlite-wal");
                }
                else
                {
                    LogWrite.AddEntry("///////Deleting Firefox history file with FUSION: " + System.IO.Path.Combine(MozillaProfilePath, "places.sqlite-shm"));
                    bool retVal2 = await DeleteIfExist(CleanupResult, MozillaProfilePath, "places.sqlite-shm");
                    CleanupResult.MozillaHistoryCleanup = retVal2;
                    if (CleanupResult.MozillaHistoryCleanup == true)
                    {
                        LogWrite.AddEntry("///////Deleting Firefox history file with FUSION: " + System.IO.Path.Combine(MozillaProfilePath, "places.sqlite-wal"));
                        await DeleteIfExist(CleanupResult, MozillaProfilePath, "places.sqlite-wal");
                    }
                    else
                    {
                        // Both earlier attempts failed, so the wal file alone decides the history
                        // flag.
                        LogWrite.AddEntry("///////Deleting Firefox history file with FUSION: " + System.IO.Path.Combine(MozillaProfilePath, "places.sqlite-wal"));
                        bool retVal3 = await DeleteIfExist(CleanupResult, MozillaProfilePath, "places.sqlite-wal");
                        CleanupResult.MozillaHistoryCleanup = retVal3;
                    }

                }
                // History is the only Firefox part that gets an XML error at this point.
                if (!CleanupResult.MozillaHistoryCleanup)
                    HPPTUXMLLogging.AddErrorLog(HPPTUXMLLogging.LogXMLElementName.WebBrowserCleanUp, HPPTUXMLLogging.LogType.Error, HCSettings.getResourceTranslation("EC01_ErrorMessage"), HCSettings.getResourceTranslation("EC01_ErrorMessage"), HPPTUXMLLogging.LogXMLInternalCode.EC01, UniversalTestStartTime);

                LogWrite.AddEntry("///////Deleting Firefox cookies folder with FUSION: " + System.IO.Path.Combine(MozillaProfilePath, "cookies"));
                // The cookies item is an entry named cookies in the Roaming profile; the System.IO
                // fallback instead looks for cookies.sqlite.
                bool retVal4 = await DeleteIfExist(CleanupResult, MozillaProfilePath, "cookies");
                    CleanupResult.MozillaCookiesCleanup = retVal4;
                    
                    LogWrite.AddEntry("///////Deleting Firefox cache folder with FUSION: " + System.IO.Path.Combine(MozillaProfilePath, "cache2"));
                    // From here on, the profile path points to the matching folder under Local,
                    // where cache2 is looked for.
                    MozillaProfilePath = GetMozillaProfilePath(UserProfileAppPath + @"Local" + @"\Mozilla\Firefox\Profiles\");
                    bool retVal5 = await DeleteIfExist(CleanupResult, MozillaProfilePath, "cache2");
                    CleanupResult.MozillaCacheCleanup = retVal5;
            }
            LogWrite.AddEntry(string.Format("///////MozillaFirefoxBrowserCleanupAsyncLocal(), CleanUp fields values MozillaCacheCleanup: {0}, MozillaHistoryCleanup: {1} , MozillaCookiesCleanup: {2} ", CleanupResult.MozillaCacheCleanup, CleanupResult.MozillaHistoryCleanup, CleanupResult.MozillaCookiesCleanup));
            // Example: history true, cache false, cookies true gives true; history false gives
            // false whatever the other two are.
            if (CleanupResult.MozillaHistoryCleanup && (CleanupResult.MozillaCacheCleanup || CleanupResult.MozillaCookiesCleanup)) return true;
            return false;
        }

        /// <summary>
        /// Returns the full path of the subfolder of path with the latest creation time, or an
        /// empty string when path has no subfolders. Directory.EnumerateDirectories throws if path
        /// is missing, and the exception passes to the caller.
        /// </summary>
        private static string GetMozillaProfilePath(string path)
        {
            string profilePath = "";
            // Starting date for the comparison; any real folder created after 1901 beats it, so
            // the first folder always replaces the empty result.
            DateTime currentDate = new DateTime(1901, 1, 1, 0, 0, 0);
            
            foreach (string currentDir in Directory.EnumerateDirectories(path))
            {
                DirectoryInfo dirInfo = new DirectoryInfo(currentDir);
                // Strictly greater, so when two folders have the same creation time the first one
                // enumerated is kept.
                if (DateTime.Compare(dirInfo.CreationTime, currentDate) > 0)
                {
                    currentDate = dirInfo.CreationTime;
                    profilePath = currentDir;
                }    
            }
            LogWrite.AddEntry("///////Call to GetMozillaProfilePath() profilePath found : " + profilePath);
            return profilePath;            
        }

        /// <summary>
        /// Deletes one entry under the profile folder and returns opRes, the result of the direct
        /// native deletion. A missing entry counts as success, and an exception thrown by the
        /// delete gives false. On failure it runs the System.IO fallback chosen from fileName and
        /// writes the outcome into the matching CleanupResult field; only those fields record the
        /// fallback's outcome.
        /// </summary>
        private static async Task<bool> DeleteIfExist(MozillaFirefoxBrowserCleanupResult CleanupResult, string MozillaProfilePath, string fileName)
        {
            // Existence is checked first, so a missing entry is not reported as a failed deletion.
            bool existResult = await FileSystemHelperNative.CheckPathExistsAsync(System.IO.Path.Combine(MozillaProfilePath, fileName));
            bool opRes = false;
            if (existResult)
            {
                try
                {
                    bool FusionSdkRetValue = await FileSystemHelperNative.DeleteFileSystemObjectAsync(System.IO.Path.Combine(MozillaProfilePath, fileName), false);
                    opRes = FusionSdkRetValue;
                    LogWrite.AddEntry("///////Deleting Firefox folder FUSION_SDK: " + System.IO.Path.Combine(MozillaProfilePath, fileName) + "RESULT : " + opRes);
                }
                catch (Exception)
                {
                }
            }
            else
            {
                opRes = true;//because fileSystemHelper only returns true when it deletes
            }

            // The fallback is chosen by substring in this order: cache, then places, then cookies.
            // A name that contains none of them gets no fallback and no field update.
            if (fileName.ToLower().Contains("cache"))
            {
                CleanupResult.MozillaCacheCleanup = opRes;
                if (!opRes)
                {
                    LogWrite.AddEntry("///////Deleting Firefox cache file NO-FUSION");
                    if (DeleteFirefoxCache() > 0)
                        CleanupResult.MozillaCacheCleanup = true;
                    LogWrite.AddEntry("///////Deleting Firefox cache file NO-FUSION RESULT : " + CleanupResult.MozillaCacheCleanup);
                }
            }
            else if (fileName.ToLower().Contains("places"))
            {
                CleanupResult.MozillaHistoryCleanup = opRes;
                if (!opRes)
                {
                    LogWrite.AddEntry("///////Deleting Firefox history file NO-FUSION");
                    if (DeleteFirefoxHistory() > 0)
                        CleanupResult.MozillaHistoryCleanup = true;
                    LogWrite.AddEntry("///////Deleting Firefox history file NO-FUSION RESULT : " + CleanupResult.MozillaHistoryCleanup);
                }
            }
            else if (fileName.ToLower().Contains("cookies"))
            {
                CleanupResult.MozillaCookiesCleanup = opRes;
                if (!opRes)
                {
                    LogWrite.AddEntry("///////Deleting Firefox cookies file NO-FUSION: ");
                    if (DeleteFirefoxCookies() > 0)
                        CleanupResult.MozillaCookiesCleanup = true;
                    LogWrite.AddEntry("///////Deleting Firefox cookies file NO-FUSION RESULT : " + CleanupResult.MozillaCookiesCleanup);
                }
            }
            // Returns the direct result even when the fallback above succeeded.
            return opRes;
        }

        /// <summary>
        /// Treats an app as installed when its App Paths Path value names an existing folder that
        /// contains a file whose name equals the lower-cased exeName. A missing key or value gives
        /// false, and so does any exception.
        /// </summary>
        private static bool CheckIfAppIsInstalled(string exeName)
        {
            try
            {
                string chromeRegistryPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\" + exeName;
                string resultValue = ReadRegistryValueHKLM(chromeRegistryPath, "Path");
                bool result = false;

                // Null comes from ReadRegistryValueHKLM when the key or value is missing.
                if (resultValue == null)
                    result = false;
                else
                {
                    // Drops a trailing semicolon, though Replace removes every semicolon in the
                    // string. Example: an empty value gives LastIndexOf -1 and Length - 1 -1, so
                    // the branch runs, and the DirectoryInfo below then throws ArgumentException,
                    // which the catch turns into false.
                    if (resultValue.LastIndexOf(";") == resultValue.Length - 1)
                        resultValue = resultValue.Replace(";", "");

                    DirectoryInfo di = new DirectoryInfo(resultValue);
                    if (di.Exists)
                    {
                        foreach (FileInfo fi in di.GetFiles())
                        {
                            // String == is an exact, case-sensitive comparison, so the file name
                            // on disk must match the lower-cased exeName, such as iexplore.exe,
                            // character for character.
                            if (fi.Name == exeName.ToLower())
                            {
                                result = true;
                                break;
                            }
                            else
                                result = false;
                        }
                    }
                    else
                        result = false;
                }
                return result;
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("exception in WebBrowsers CheckIfAppIsInstalled(): " + Environment.NewLine + ex.ToString());
                LogWrite.AddEntry("ERROR-" + ex.GetType().ToString() + "-Class: BRALABEX.Model.WebBrowsers CheckIfAppIsInstalled Method: " + ex.Message.ToString());
                return false;
            }
        }

        //Returns the installed Internet Explorer version, or an empty string. 
        public static string GetIEVersion()
        {
            // Returns null when the Internet Explorer key or its svcVersion value is missing; the
            // caller gets an empty string in that case.
            string result = ReadRegistryValueHKLM(@"SOFTWARE\Microsoft\Internet Explorer", "svcVersion");
            if (result != null)
                return result;
            else
                return "";
        }

        /// <summary>
        /// Reads a value under HKEY_LOCAL_MACHINE as a string. It returns null, after logging the
        /// key and value names, when the subkey or value is missing (OpenSubKey and GetValue then
        /// return null, and the dereference throws) and on any other exception.
        /// </summary>
        private static string ReadRegistryValueHKLM(string key, string value)
        {
            try
            {
                // The using block closes the registry key even when GetValue or ToString throws.
                using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(key))
                {
                    return regKey.GetValue(value).ToString();
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("exception in WebBrowsers ReadRegistryValueHKLM(): " + Environment.NewLine + ex.ToString());
                LogWrite.AddEntry("ERROR-" + ex.GetType().ToString() + "-Class: BRALABEX.Model.WebBrowsers ReadRegistryValueHKLM() Method: " + ex.Message.ToString()
                   + "Key: " + key + ", Value: " + value);
                return null;
            }
        }

        /// <summary>
        /// Merges a step's code into the running code. Once the running code is -1 it stays -1;
        /// otherwise it takes the new value. Example: start 1, IE returns 1, Chrome returns -1,
        /// Firefox returns 1, giving 1, then -1, then -1.
        /// </summary>
        private static void SetReturnedValue(ref int crv, int value)
        {
            if (crv == -1)
                return;

            crv = value;
        }

        /// <summary>
        /// Worker body: cleans IE, Chrome and Firefox in that order, merging each browser's code
        /// into returnedValue. It stores the final code in result and reports it as progress. A
        /// browser that is not installed, or IE older than 11, leaves the code unchanged.
        /// </summary>
        private static void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            try
            {
                // Starts at 1 so that a machine with none of the browsers installed is reported as
                // a success.
                int returnedValue = 1;
                LogWrite.AddEntry(">>>>>>>>>>>>>>Web Browsers Clean-Up START<<<<<<<<<<<<<<<<<<<");
                LogWrite.AddEntry("");

                //Internet Explorer
                LogWrite.AddEntry("/////////1 INTERNET EXPLORER START//////");
                if (CheckIfAppIsInstalled("IEXPLORE.EXE"))
                {
                    // Only versions whose svcVersion starts with "11." are cleaned; an empty
                    // version string fails this test.
                    if (GetIEVersion().StartsWith("11."))
                    {
                        LogWrite.AddEntry("1.1 Delete IE History, Cookies and Cache START");
                        // DeleteIEAll returns 1 or -1, and a -1 here decides the final code
                        // whatever the later browsers return.
                        SetReturnedValue(ref returnedValue, DeleteIEAll());
                        LogWrite.AddEntry("1.1 Delete IE History, Cookies and Cache END///");
                    }
                    else
                    {
                        LogWrite.AddEntry("IE11 NOT INSTALLED");
                    }
                }
                else
                    LogWrite.AddEntry("IE NOT INSTALLED");

                LogWrite.AddEntry("/////////1 INTERNET EXPLORER END//////");
                LogWrite.AddEntry("");

                //Chrome
                LogWrite.AddEntry("///////////2 GOOGLE CHROME START////////");
                // Chrome counts as installed only if chrome.exe is found in the folder named in
                // its App Paths key.
                if (CheckIfAppIsInstalled("chrome.exe"))
                {
                    LogWrite.AddEntry("///////2.1 Delete Chrome History, Cookies and Cache START//");
                    int res = DeleteChromeAll();
                    LogWrite.AddEntry("///////CHROME final RESULT : " + res.ToString());
                    SetReturnedValue(ref returnedValue, res);
                    LogWrite.AddEntry("///////2.1 Delete Chrome History, Cookies and Cache  END////");
                }
                else
                    LogWrite.AddEntry("Chrome NOT INSTALLED");

                LogWrite.AddEntry("////////////2 GOOGLE CHROME END//////////");
                LogWrite.AddEntry("");

                //Mozilla Firefox
                LogWrite.AddEntry("///////////3 MOZILA FIREFOX START////////");
                // The same installation check for firefox.exe; DeleteFirefoxAll is skipped
                // otherwise.
                if (CheckIfAppIsInstalled("firefox.exe"))
                {
                    LogWrite.AddEntry("////3.1 Delete Firefox History, Cookies and Cache  START////");
                    int res = DeleteFirefoxAll();
                    LogWrite.AddEntry("///////FIREFOX final RESULT : " + res.ToString());
                    SetReturnedValue(ref returnedValue, res);
                    LogWrite.AddEntry("////3.1 Delete Firefox History, Cookies and Cache  START////");
                }
                else
                    LogWrite.AddEntry("Firefox NOT INSTALLED");

                LogWrite.AddEntry("///////////3 MOZILA FIREFOX END//////////");
                // The combined code is stored in result for the caller and also sent as the
                // progress percentage.
                result = returnedValue;
                worker.ReportProgress(returnedValue);
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("exception in WebBrowsers Worker_DoWork(): " + Environment.NewLine + ex.ToString());
                LogWrite.AddEntry("FATAL ERROR-" + ex.GetType().ToString() + "-Class: BRALABEX.Model.WebBrowsers: " + ex.Message.ToString());
                LogWrite.AddEntry(">>>>>>>>>>>>>>Web Browsers Clean-Up END<<<<<<<<<<<<<<<<<<<<<");
                HPPTUXMLLogging.AddErrorLog(HPPTUXMLLogging.LogXMLElementName.WebBrowserCleanUp, HPPTUXMLLogging.LogType.FatalError, ex.Message, ex.Message.ToString(), HPPTUXMLLogging.LogXMLInternalCode.E1, UniversalTestStartTime);
                // An unexpected exception marks the run as failed, both in result and in the
                // progress value.
                result = -1;
                worker.ReportProgress(-1);
            }
        }

        /// <summary>
        /// Runs after the worker ends; it logs the end marker and sends result as a tracking value.
        /// </summary>
        private static void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            LogWrite.AddEntry("");
            LogWrite.AddEntry(">>>>>>>>>>>>>>Web Browsers Clean-Up END<<<<<<<<<<<<<<<<<<<<<");
            // Whatever result holds when the worker ends, 1 or -1, is what gets sent to the
            // reporting agent.
            CommonUtils.ReportingAgent.AddTracking(result, DataReporting.InternalReportAttribute.p5, "");
        }

        /// <summary>
        /// Copies the worker's reported value into result, so result gets the same code whether the
        /// direct assignment in the worker or this event sets it last.
        /// </summary>
        private static void Bw_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            result = e.ProgressPercentage;
        }

        /// <summary>
        /// Returns 0 while the worker is busy and 1 once it is not, which is what the polling loop
        /// in ExecuteWebBrowsersCleanUp tests.
        /// </summary>
        private static int WaitMethod(BackgroundWorker bw)
        {
            if (bw.IsBusy)
            {
                return 0;
            }
            else
                return 1;
        }

        /// <summary>
        /// Returns true when at least one IE, Chrome or Firefox process is running, checked in that
        /// order and stopping at the first hit.
        /// </summary>
        public static bool AnyWebBrowserRunning()
        {
            bool isAnyWB = false;
            isAnyWB = IsProcessRunning("IEXPLORE");
            if (!isAnyWB)
            {
                isAnyWB = IsProcessRunning("chrome");
                if (!isAnyWB)
                    isAnyWB = IsProcessRunning("firefox");
            }
            return isAnyWB;
        }

        /// <summary>
        /// Kills every IE, Chrome and Firefox process found; a failure to kill one process is
        /// logged and the rest are still tried.
        /// </summary>
        public static void CloseAnyWebBrowserRunning()
        {
            CloseProcess("IEXPLORE");
            CloseProcess("chrome");
            CloseProcess("firefox");
        }

        /// <summary>
        /// Returns true as soon as one process with this name exists; the loop exits on its first
        /// iteration.
        /// </summary>
        private static bool IsProcessRunning(String appName)
        {
            bool ret = false;
            // GetProcessesByName takes the process name without the .exe extension and returns an
            // empty array when none are running.
            System.Diagnostics.Process[] processes = System.Diagnostics.Process.GetProcessesByName(appName);
            for (int i = 0; i < processes.Length; i++)
            {
                System.Diagnostics.Process p = processes[i];

                ret = true;
                break;
            }
            return ret;
        }

        /// <summary>
        /// Kills each process with the given name. Exceptions such as access denied or a process
        /// that has already exited are logged per process, so the loop goes on.
        /// </summary>
        private static void CloseProcess(String appName)
        {
            foreach (System.Diagnostics.Process proc in System.Diagnostics.Process.GetProcessesByName(appName))
            {
                try
                {
                    // Kill ends the process at once, without the browser saving its state.
                    proc.Kill();
                }
                catch (System.Exception e)
                {
                    if (DebugLog.IsDebug) DebugLog.LogDebugMessage("exception in SFCExtendedTimeMessageVM HandleCancel(): " + Environment.NewLine + e.ToString());
                    LogWrite.AddEntry("ERROR-" + e.GetType().ToString() + "-Class: BRALABEX.Model.WebBrowsers CloseProcess() Method: " + e.Message.ToString());
                }
            }
        }


        /// <summary>
        /// System.IO fallback for Chrome history. It deletes files named exactly history in the
        /// Default profile folder and returns 1, including when no such file exists. It returns -1
        /// when a deletion or the folder lookup throws, for example when the file is in use or the
        /// folder is missing.
        /// </summary>
        private static int DeleteChromeHistory()
        {
            int rv = 0;

            try
            {
                string ChromeCacheFolderPath = Path.GetPathRoot(Environment.SystemDirectory) + "Users\\" + CommonUtils.GetLoggedUserName() + "\\AppData\\Local\\Google\\Chrome\\User Data\\Default\\";
                string NewChromeCacheFolderPath = ChromeCacheFolderPath;
                if (ChromeCacheFolderPath == null)
                {
                    HPPTUXMLLogging.AddErrorLog(HPPTUXMLLogging.LogXMLElementName.WebBrowserCleanUp, HPPTUXMLLogging.LogType.FatalError, HCSettings.getResourceTranslation("EB1_ErrorMessage_01"), HCSettings.getResourceTranslation("EB1_ErrorMessage_01"), HPPTUXMLLogging.LogXMLInternalCode.EB1, UniversalTestStartTime);
                    return -1;
                }
                var directoryInfoChrome = new DirectoryInfo(NewChromeCacheFolderPath);
                // A search pattern without wildcards matches only an entry of that exact name, so
                // files such as History-journal are not included.
                if (directoryInfoChrome.GetFiles("history").Length != 0)//history file
                {
                    foreach (FileInfo file in directoryInfoChrome.GetFiles("history"))
                        file.Delete(); //If file is being used an exception is throw.
                    rv = 1;
                }
                else
                {
                    // A missing history file still counts as success; only the text log records
                    // it.
                    rv = 1;
                    LogWrite.AddEntry("ERROR-Class: BRALABEX.Model.WebBrowsers DeleteChromeHistory() Method: There is no history file for Chrome");
                }
                return rv;
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("exception in WebBrowsers DeleteChromeHistory(): " + Environment.NewLine + ex.ToString());
                LogWrite.AddEntry("ERROR-" + ex.GetType().ToString() + "-Class: BRALABEX.Model.WebBrowsers DeleteChromeHistory() Method: " + ex.Message.ToString());
                return -1;
            }
        }

        /// <summary>
        /// System.IO fallback for Chrome cookies, working like DeleteChromeHistory but on files
        /// named exactly cookies. It returns 1 when files were deleted or none exist, and -1 when a
        /// deletion or the folder lookup throws.
        /// </summary>
        private static int DeleteChromeCookies()
        {
            int rv = 0;
            try
            {
                string ChromeCacheFolderPath = Path.GetPathRoot(Environment.SystemDirectory) + "Users\\" + CommonUtils.GetLoggedUserName() + "\\AppData\\Local\\Google\\Chrome\\User Data\\Default\\";
                string NewChromeCacheFolderPath = ChromeCacheFolderPath;
                if (ChromeCacheFolderPath == null)
                {
                    HPPTUXMLLogging.AddErrorLog(HPPTUXMLLogging.LogXMLElementName.WebBrowserCleanUp, HPPTUXMLLogging.LogType.FatalError, HCSettings.getResourceTranslation("EB1_ErrorMessage_02"), HCSettings.getResourceTranslation("EB1_ErrorMessage_02"), HPPTUXMLLogging.LogXMLInternalCode.EB1, UniversalTestStartTime);
                    return -1;
                }
                var directoryInfoChrome = new DirectoryInfo(NewChromeCacheFolderPath);
                if (directoryInfoChrome.GetFiles("cookies").Length != 0)//cookies file
                {
                    foreach (FileInfo file in directoryInfoChrome.GetFiles("cookies"))
                        file.Delete(); //If file is being used an exception is throw.
                    rv = 1;
                }
                else
                {
                    // As for history, no cookies file means success, with only a log line.
                    rv = 1;
                    LogWrite.AddEntry("ERROR-Class: BRALABEX.Model.WebBrowsers DeleteChromeHistory() Method: There is no cookies file for Chrome");
                }
                return rv;
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("exception in WebBrowsers DeleteChromeCookies(): " + Environment.NewLine + ex.ToString());
                LogWrite.AddEntry("ERROR-" + ex.GetType().ToString() + "-Class: BRALABEX.Model.WebBrowsers DeleteChromeCookies() Method: " + ex.Message.ToString());
                return -1;
            }
        }

        /// <summary>
        /// System.IO fallback for the Chrome Cache folder. It empties the folder with EmptyFolder
        /// instead of removing it, and returns that method's code. It returns -1, with internal
        /// code EB03, when the folder cannot be read at all.
        /// </summary>
        private static int DeleteChromeCache()
        {
            int rv = 0;

            try
            {
                string ChromeCacheFolderPath = Path.GetPathRoot(Environment.SystemDirectory) + "Users\\" + CommonUtils.GetLoggedUserName() + "\\AppData\\Local\\Google\\Chrome\\User Data\\Default\\Cache";
                string NewChromeCacheFolderPath = ChromeCacheFolderPath;
                if (ChromeCacheFolderPath == null)
                {
                    HPPTUXMLLogging.AddErrorLog(HPPTUXMLLogging.LogXMLElementName.WebBrowserCleanUp, HPPTUXMLLogging.LogType.FatalError, HCSettings.getResourceTranslation("EB1_ErrorMessage_03"), HCSettings.getResourceTranslation("EB1_ErrorMessage_03"), HPPTUXMLLogging.LogXMLInternalCode.EB1, UniversalTestStartTime);
                    return -1;
                }
                var directoryInfoChrome = new DirectoryInfo(NewChromeCacheFolderPath);
                // rv starts at 0, so the first SetReturnedValue call in EmptyFolder sets it to 1;
                // the shared ref and the return value end up holding the same code.
                rv = EmptyFolder(directoryInfoChrome, ref rv);
                return rv;
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("exception in WebBrowsers DeleteChromeCache(): " + Environment.NewLine + ex.ToString());
                LogWrite.AddEntry("ERROR-" + ex.GetType().ToString() + "-Class: BRALABEX.Model.WebBrowsers DeleteChromeCache() Method: " + ex.Message.ToString());
                HPPTUXMLLogging.AddErrorLog(HPPTUXMLLogging.LogXMLElementName.WebBrowserCleanUp, HPPTUXMLLogging.LogType.Error, ex.Message.ToString(), HCSettings.getResourceTranslation("EB03_ErrorMessage"), HPPTUXMLLogging.LogXMLInternalCode.EB03, UniversalTestStartTime);
                return -1;
            }
        }

        /// <summary>
        /// Finds a Firefox profile folder under folderType\Mozilla\Firefox\Profiles and returns it,
        /// or null when the root is missing, has no subfolders, or cannot be read.
        /// </summary>
        private static DirectoryInfo GetMozilaProfileDirectory(string folderType)
        {
            string dir1 = "Mozilla\\Firefox\\Profiles";
            string tempProfileName = "";
            DirectoryInfo tempProfile = null;

            string profileFolder = Path.Combine(folderType, dir1);


            if (Directory.Exists(profileFolder))
            {
                try
                {
                    DirectoryInfo profileDirInfo = new DirectoryInfo(profileFolder);
                    DirectoryInfo[] foldersList = new DirectoryInfo[0];
                    foldersList = profileDirInfo.GetDirectories();
                    // With a single subfolder, it is returned without looking at creation times.
                    if (foldersList.Length == 1)
                    {
                        tempProfileName = foldersList[0].Name;
                        tempProfile = foldersList[0]; ;
                    }
                    else if (foldersList.Length > 1)//compare creation time
                    {
                        tempProfileName = foldersList[0].Name;
                        tempProfile = foldersList[0];

                        // Each folder is compared only with the one just before it, so the result
                        // is the last folder, in GetDirectories order, created later than its
                        // predecessor, or the first folder when no such folder exists.
                        for (int i = 0; i < foldersList.Length; i++)
                        {
                            if (i > 0)
                            {
                                if (foldersList[i].CreationTime > foldersList[i - 1].CreationTime)
                                {
                                    tempProfileName = foldersList[i].Name;
                                    tempProfile = foldersList[i];
                                }
                            }
                        }
                    }
                    else
                    {
                        LogWrite.AddEntry("WARNING-Class: BRALABEX.Model.WebBrowsers GetMozilaProfileName(), there are not profile folders ");
                    }
                }
                catch (Exception ex)
                {
                    if (DebugLog.IsDebug) DebugLog.LogDebugMessage("exception in WebBrowsers GetMozilaProfileName(): " + Environment.NewLine + ex.ToString());
                    LogWrite.AddEntry("FATAL ERROR-" + ex.GetType().ToString() + "-Class: BRALABEX.Model.WebBrowsers GetMozilaProfileName() Method " + ex.Message.ToString());
                }
            }
            else
            {
                LogWrite.AddEntry("FATAL ERROR-Class: BRALABEX.Model.WebBrowsers GetMozilaProfileName(), Could not find the profile folder : " + profileFolder);
            }
            // Null on every failure path; the Delete Firefox helpers check for null and return -1.
            return tempProfile;
        }

        /// <summary>
        /// System.IO fallback for Firefox history. It deletes places.sqlite in the Roaming profile
        /// chosen by GetMozilaProfileDirectory and returns 1, including when the file does not
        /// exist. It returns -1 when no profile is found (logged with internal code EC1) or when
        /// the delete throws.
        /// </summary>
        private static int DeleteFirefoxHistory()
        {
            int rv = 0;
            try
            {
                // The history fallback looks under the Roaming profile root, as the main history
                // step does.
                DirectoryInfo profileDir = GetMozilaProfileDirectory(Path.GetPathRoot(Environment.SystemDirectory) + "Users\\" + CommonUtils.GetLoggedUserName() + "\\AppData\\Roaming\\");
                if (profileDir == null)
                {
                    LogWrite.AddEntry("///DeleteFirefoxHistory() -profileDir is null");
                    HPPTUXMLLogging.AddErrorLog(HPPTUXMLLogging.LogXMLElementName.WebBrowserCleanUp, HPPTUXMLLogging.LogType.FatalError, HCSettings.getResourceTranslation("EC1_ErrorMessage_01"), HCSettings.getResourceTranslation("EC1_ErrorMessage_01"), HPPTUXMLLogging.LogXMLInternalCode.EC1, UniversalTestStartTime);
                    return -1;
                }

                // Only places.sqlite is removed here; the shm and wal companions are left alone.
                if (profileDir.GetFiles("places.sqlite").Length != 0)//history file
                {
                    foreach (FileInfo file in profileDir.GetFiles("places.sqlite"))
                    {
                        LogWrite.AddEntry("///DeleteFirefoxHistory() File to delete: " + file.FullName);
                        file.Delete();
                    }
                    rv = 1;
                }
                else
                {
                    rv = 1;
                    LogWrite.AddEntry("ERROR-Class: BRALABEX.Model.WebBrowsers DeleteFirefoxHistory() Method: There is no history file for Firefox");
                }

                return rv;
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("exception in WebBrowsers DeleteFirefoxHistory(): " + Environment.NewLine + ex.ToString());
                LogWrite.AddEntry("ERROR-" + ex.GetType().ToString() + "-Class: BRALABEX.Model.WebBrowsers DeleteFirefoxHistory() Method: " + ex.Message.ToString());
                return -1;
            }
        }

        /// <summary>
        /// System.IO fallback for Firefox cookies. It deletes cookies.sqlite in the Roaming profile
        /// and returns 1, including when there is none. It returns -1 when no profile is found or
        /// when the delete throws, and the second case is logged with internal code EC02.
        /// </summary>
        private static int DeleteFirefoxCookies()
        {
            int rv = 0;

            try
            {
                DirectoryInfo profileDir = GetMozilaProfileDirectory(Path.GetPathRoot(Environment.SystemDirectory) + "Users\\" + CommonUtils.GetLoggedUserName() + "\\AppData\\Roaming\\");
                if (profileDir == null)
                {
                    LogWrite.AddEntry("///DeleteFirefoxCookies() -profileDir is null");
                    HPPTUXMLLogging.AddErrorLog(HPPTUXMLLogging.LogXMLElementName.WebBrowserCleanUp, HPPTUXMLLogging.LogType.FatalError, HCSettings.getResourceTranslation("EC1_ErrorMessage_02"), HCSettings.getResourceTranslation("EC1_ErrorMessage_02"), HPPTUXMLLogging.LogXMLInternalCode.EC1, UniversalTestStartTime);
                    return -1;
                }

                // The file name here is cookies.sqlite, while DeleteIfExist's direct step deletes
                // an entry named cookies.
                if (profileDir.GetFiles("cookies.sqlite").Length != 0)//cookies file
                {
                    foreach (FileInfo file in profileDir.GetFiles("cookies.sqlite"))
                    {
                        LogWrite.AddEntry("///DeleteFirefoxCookies() File to delete: " + file.FullName);
                        file.Delete();
                    }
                    rv = 1;
                }
                else
                {
                    rv = 1;
                    LogWrite.AddEntry("ERROR-Class: BRALABEX.Model.WebBrowsers DeleteFirefoxCookies() Method: There is no cookies file for Firefox");
                }
                return rv;
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("exception in WebBrowsers DeleteFirefoxCookies(): " + Environment.NewLine + ex.ToString());
                LogWrite.AddEntry("ERROR-" + ex.GetType().ToString() + "-Class: BRALABEX.Model.WebBrowsers DeleteFirefoxCookies() Method: " + ex.Message.ToString());
                HPPTUXMLLogging.AddErrorLog(HPPTUXMLLogging.LogXMLElementName.WebBrowserCleanUp, HPPTUXMLLogging.LogType.Error, ex.Message.ToString(), HCSettings.getResourceTranslation("EC02_ErrorMessage"), HPPTUXMLLogging.LogXMLInternalCode.EC02, UniversalTestStartTime);
                return -1;
            }
        }

        /// <summary>
        /// System.IO fallback for the Firefox cache. It empties cache2 in the Local profile folder
        /// with EmptyFolder and returns that method's code. It returns -1 when no profile is found
        /// or when something throws outside EmptyFolder's own handling.
        /// </summary>
        private static int DeleteFirefoxCache()
        {
            int rv = 0;

            try
            {
                // The cache profile is looked up under Local, not Roaming, matching where the main
                // cache step looks.
                DirectoryInfo profileDir = GetMozilaProfileDirectory(Path.GetPathRoot(Environment.SystemDirectory) + "Users\\" + CommonUtils.GetLoggedUserName() + "\\AppData\\Local\\");
                if (profileDir == null)
                {
                    LogWrite.AddEntry("///DeleteFirefoxCache() -profileDir is null");
                    HPPTUXMLLogging.AddErrorLog(HPPTUXMLLogging.LogXMLElementName.WebBrowserCleanUp, HPPTUXMLLogging.LogType.FatalError, HCSettings.getResourceTranslation("EC1_ErrorMessage_03"), HCSettings.getResourceTranslation("EC1_ErrorMessage_03"), HPPTUXMLLogging.LogXMLInternalCode.EC1, UniversalTestStartTime);
                    return -1;
                }
                // EmptyFolder does not check that cache2 exists; a missing folder makes GetFiles
                // throw, its outer catch logs it, and it returns -1.
                string FirefoxCacheFolderPath = profileDir.FullName + "\\cache2";
                LogWrite.AddEntry("Firefox cache2 folder path : " + FirefoxCacheFolderPath);
                rv = EmptyFolder(new DirectoryInfo(FirefoxCacheFolderPath), ref rv);
                return rv;
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("exception in WebBrowsers DeleteFirefoxCache(): " + Environment.NewLine + ex.ToString());
                LogWrite.AddEntry("ERROR-" + ex.GetType().ToString() + "-Class: BRALABEX.Model.WebBrowsers DeleteChromeCache() Method: " + ex.Message.ToString());
                HPPTUXMLLogging.AddErrorLog(HPPTUXMLLogging.LogXMLElementName.WebBrowserCleanUp, HPPTUXMLLogging.LogType.Error, ex.Message.ToString(), HCSettings.getResourceTranslation("EC03_ErrorMessage"), HPPTUXMLLogging.LogXMLInternalCode.EC03, UniversalTestStartTime);
                return -1;
            }
        }

        /// <summary>
        /// Deletes every file in directoryInfo and, depth first, every subfolder, leaving the
        /// folder itself and any symbolic links in place. rvp is shared with the recursive calls,
        /// and the merged code is returned. Access-denied and IO errors count as success, and any
        /// other exception sets a -1 that then sticks.
        /// </summary>
        private static int EmptyFolder(DirectoryInfo directoryInfo, ref int rvp)
        {
            // Sets the shared code to 1 unless a failure has already made it -1, so an empty
            // folder returns 1.
            SetReturnedValue(ref rvp, 1);
            try
            {
                foreach (FileInfo file in directoryInfo.GetFiles())
                {
                    try
                    {
                        // Symbolic links are skipped instead of deleted, so nothing outside the
                        // folder is followed or removed.
                        if (CommonUtils.IsSymbolic(file.FullName))
                        {
                            LogWrite.AddEntry("WARNING--Class: BRALABEX.Model.WebBrowsers EmptyFolder() file:  " + file.Name + " Not deleted cause it is symbolic link");
                        }
                        else
                        {
                            LogWrite.AddEntry("///EmptyFolder() -file to delete: " + file.FullName);
                            file.Delete();
                        }
                        SetReturnedValue(ref rvp, 1);
                    }
                    catch (System.UnauthorizedAccessException urae)
                    {
                        LogWrite.AddEntry("WARNING--Class: BRALABEX.Model.WebBrowsers EmptyFolder() Method Invoking file.Delete: " + urae.Message.ToString());
                        // A locked or protected file is logged as a warning and does not fail the
                        // cleanup.
                        SetReturnedValue(ref rvp, 1);
                    }
                    catch (System.IO.IOException urae)
                    {
                        LogWrite.AddEntry("WARNING--Class: BRALABEX.Model.WebBrowsers EmptyFolder() Method Invoking file.Delete: " + urae.Message.ToString());
                        SetReturnedValue(ref rvp, 1);
                    }
                    catch (Exception ex)
                    {
                        if (DebugLog.IsDebug) DebugLog.LogDebugMessage("exception in WebBrowsers EmptyFolder(): " + Environment.NewLine + ex.ToString());
                        LogWrite.AddEntry("ERROR-" + ex.GetType().ToString() + "-Class: BRALABEX.Model.WebBrowsers EmptyFolder() Method Invoking file.Delete: " + ex.Message.ToString());
                        HPPTUXMLLogging.AddErrorLog(HPPTUXMLLogging.LogXMLElementName.WebBrowserCleanUp, HPPTUXMLLogging.LogType.Error, ex.Message.ToString(), ex.Message.ToString(), HPPTUXMLLogging.LogXMLInternalCode.E0, UniversalTestStartTime);
                        // Any other error on a file sets -1, which SetReturnedValue keeps even
                        // though later files reset the code to 1.
                        SetReturnedValue(ref rvp, -1);
                    }
                }
                foreach (DirectoryInfo dir in directoryInfo.GetDirectories())
                {
                    try
                    {
                        if (CommonUtils.IsSymbolic(dir.FullName))
                        {
                            LogWrite.AddEntry("WARNING--Class: BRALABEX.Model.WebBrowsers EmptyFolder() subfolder:  " + dir.Name + " Not deleted cause it is symbolic link");
                        }
                        else
                        {
                            LogWrite.AddEntry("///EmptyFolder() -folder to delete: " + dir.FullName);
                            // The subfolder is emptied first with the same rvp, so a failure deep
                            // inside sets the shared code that the caller returns.
                            EmptyFolder(dir, ref rvp);
                            // Directory.Delete without the recursive flag throws IOException when
                            // the folder is still not empty, for example because a locked file
                            // stayed behind; the IOException catch below treats that as a warning.
                            System.IO.Directory.Delete(dir.FullName);
                        }
                        SetReturnedValue(ref rvp, 1);
                    }
                    catch (System.UnauthorizedAccessException urae)
                    {
                        LogWrite.AddEntry("WARNING--Class: BRALABEX.Model.WebBrowsers EmptyFolder() Method Invoking file.Delete: " + urae.Message.ToString());
                        SetReturnedValue(ref rvp, 1);
                    }
                    catch (System.IO.IOException ex)
                    {
                        // A folder that cannot be removed, or is not empty, is logged and still
                        // counts as success.
                        LogWrite.AddEntry("WARNING-" + ex.GetType().ToString() + "-Class: BRALABEX.Model.WebBrowsers EmptyFolder() Method, Recursive call: " + ex.Message.ToString());
                        SetReturnedValue(ref rvp, 1);
                    }
                    catch (Exception ex)
                    {
                        if (DebugLog.IsDebug) DebugLog.LogDebugMessage("exception in WebBrowsers EmptyFolder(): " + Environment.NewLine + ex.ToString());
                        LogWrite.AddEntry("ERROR-" + ex.GetType().ToString() + "-Class: BRALABEX.Model.WebBrowsers EmptyFolder() Method, Recursive call: " + ex.Message.ToString());
                        HPPTUXMLLogging.AddErrorLog(HPPTUXMLLogging.LogXMLElementName.WebBrowserCleanUp, HPPTUXMLLogging.LogType.Error, ex.Message.ToString(), ex.Message.ToString(), HPPTUXMLLogging.LogXMLInternalCode.E0, UniversalTestStartTime);
                        // Other errors during a subfolder's removal set the sticky -1.
                        SetReturnedValue(ref rvp, -1);
                    }
                }
            }
            catch (System.UnauthorizedAccessException urae)
            {
                // Access denied while listing this folder's contents still counts as success.
                LogWrite.AddEntry("WARNING--Class: BRALABEX.Model.WebBrowsers EmptyFolder() Method Invoking directoryInfo.GetFiles():  " + urae.Message.ToString());
                SetReturnedValue(ref rvp, 1);
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("exception in WebBrowsers EmptyFolder(): " + Environment.NewLine + ex.ToString());
                LogWrite.AddEntry("FATAL ERROR-" + ex.GetType().ToString() + "-Class: BRALABEX.Model.WebBrowsers EmptyFolder() Method: " + ex.Message.ToString());
                HPPTUXMLLogging.AddErrorLog(HPPTUXMLLogging.LogXMLElementName.WebBrowserCleanUp, HPPTUXMLLogging.LogType.FatalError, ex.Message.ToString(), ex.Message.ToString(), HPPTUXMLLogging.LogXMLInternalCode.E1, UniversalTestStartTime);
                // Any other error while listing, including a folder that does not exist, is logged
                // as fatal and makes the code -1.
                SetReturnedValue(ref rvp, -1);
            }

            // Returns the shared code, 1 or -1, which DeleteChromeCache and DeleteFirefoxCache
            // also get through the ref argument.
            return rvp;
        }
    }
}
