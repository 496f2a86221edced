/*
 * Removes browsing data for Internet Explorer 11, Chrome and Firefox on a BackgroundWorker, while
 * the async entry point moves a progress bar and posts state-data results.
 * ExecuteWebBrowsersCleanUp starts the worker, and its DoWork handler handles the three browsers
 * in that order. Each browser is handled only when its App Paths registry entry points to a folder
 * that holds its executable, and IE also needs a version starting with "11.". Each step yields 1
 * or -1, and SetReturnedValue folds these so that a single -1 sticks; the final value reaches the
 * static result field through ProgressChanged. The entry point polls IsBusy every two seconds,
 * then reads result to choose success or failure posts. Separate public methods detect or kill
 * running browser processes.
 */
using IXVEVO.SupportFramework.Common.Utilities;
using IXVEVO.SSF.Common;
using BRALABEX.Utils;
using BRALABEX.ViewModel;
using HP.OCF.StateData;
using Hp.Bridge.Client.SDKs.PerfTuneupNativeSDK;
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using static BRALABEX.Utils.HPPTUXMLLogging;

namespace BRALABEX.Model
{
    /// <summary>
    /// All members are static, so the fields below are process-wide and each run of the cleanup
    /// overwrites them rather than getting its own copy.
    /// </summary>
    public sealed class WebBrowsers 
    {
        #region Class variables

        /// <summary>
        /// One writer shared by every method here, including the background worker's handlers, so
        /// entries from the worker and from the calling thread land in the same log.
        /// </summary>
        private static LogWriter LogWrite = new LogWriter();
        /// <summary>
        /// Starts at -1 and is written only by Bw_ProgressChanged. It is read by
        /// ExecuteWebBrowsersCleanUp after polling ends and by Worker_RunWorkerCompleted for
        /// tracking. It keeps its last value between runs.
        /// </summary>
        private static int result = -1;
        /// <summary>
        /// Set once at the start of each run and passed to every AddErrorLog call, so all error
        /// entries from one run carry the same start time.
        /// </summary>
        private static string UniversalTestStartTime;
        /// <summary>
        /// Supplies the translated error texts used by the helper methods' AddErrorLog calls; the
        /// entry point uses obj.HCSettings instead for its result text.
        /// </summary>
        private static BRALABEXSettings HCSettings = new BRALABEXSettings();


        #endregion

        #region accesible methods

        #region Web Browsers cleanup entire process

        /// <summary>
        /// Runs the whole browser cleanup and reports it. obj supplies the shared ProgressBarValue,
        /// and percentageAssigned is this step's share of that bar, in bar units. sdHandler may be
        /// null, in which case every state-data post is skipped. Returns the value the worker
        /// reported (1 or -1), or -1 if anything in this method throws.
        /// </summary>
        public static async Task<int> ExecuteWebBrowsersCleanUp(MainWindowVM obj, int percentageAssigned, Utils.StateDataHandler sdHandler)
        {
            try
            {
                // Stamped before the worker starts, so errors logged by the worker use this run's
                // time.
                UniversalTestStartTime = DateTime.UtcNow.ToString();

                BackgroundWorker bw = new BackgroundWorker();
                bw.WorkerReportsProgress = true;
                // Cancellation is off, so the polling loop below ends only when the worker
                // finishes its DoWork handler.
                bw.WorkerSupportsCancellation = false;
                bw.DoWork += new DoWorkEventHandler(Worker_DoWork);
                bw.ProgressChanged += new ProgressChangedEventHandler(Bw_ProgressChanged);
                bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Worker_RunWorkerCompleted);

                // RunWorkerAsync returns as soon as the worker is started, so awaiting this
                // Task.Run waits only for the start and not for the cleanup. Because it is called
                // on a pool thread, the progress and completion events are not marshalled to the
                // caller's context.
                await Task.Run(() => bw.RunWorkerAsync());

                int workerState = 0;

                // WaitMethod gives 0 while the worker is busy and 1 once it is done; the loop
                // below keeps running while the value is 0.
                workerState = WaitMethod(bw);

                // The bar value when this step began; all targets below are measured from it.
                int originalValue = obj.ProgressBarValue;

                // Integer division gives the action-progress step per bar unit. For example, 20
                // gives 5 and 30 gives 3, while a value above 100 gives 0. A percentageAssigned of
                // 0 throws DivideByZeroException, which the catch below turns into -1.
                int increaseFactor = 100 / percentageAssigned;

                int actionProgress = 0;

                while (workerState == 0)
                {
                    // The bar creeps up by one unit per tick but stops two short of this step's
                    // end. With originalValue 40 and percentageAssigned 20 it climbs to at most 58
                    // while the worker is still busy.
                    if (obj.ProgressBarValue < (originalValue + percentageAssigned - 2))
                    {
                        obj.ProgressBarValue = obj.ProgressBarValue + 1;

                        actionProgress = actionProgress + increaseFactor;
                    }

                    // Posted on every tick, even when the bar did not move, so the state-data
                    // consumer sees regular InProgress updates with the latest actionProgress.
                    sdHandler?.PostUpdateActionStatus(StateData_SupportedActionId.cleanup, StateData_ActionStatus.InProgress, null, actionProgress, originalValue);


                    // The two-second pause paces both the bar steps and the IsBusy polling.
                    await Task.Delay(2000);
                    workerState = WaitMethod(bw);
                }

                // Once the worker is done, the remaining units are filled quickly at 20 ms each.
                // The bound is original plus assigned, inclusive. For example, from 58 with a
                // target of 60 this loop runs three times and leaves the bar at 61.
                for (int i = obj.ProgressBarValue; i <= (originalValue + percentageAssigned); i++)
                {
                    obj.ProgressBarValue = obj.ProgressBarValue + 1;
                    actionProgress = actionProgress + increaseFactor;
                    await Task.Delay(20);
                }
                // Pins the bar to exactly this step's end and forces actionProgress to 100,
                // whatever the loops accumulated.
                obj.ProgressBarValue = originalValue + percentageAssigned;
                actionProgress = 100;

                // Keeps the bar below 100 even when this step ends the bar's range.
                if (obj.ProgressBarValue >= 100)
                {
                    obj.ProgressBarValue = 99;
                }

                // Only 1 counts as success. A -1 from the worker, or the initial -1 if no progress
                // was ever reported, takes the failure branch.
                if (result == 1)
                {
                    // Both branches post in the same order: final status, condensed result,
                    // detailed result entry, then verbose results.
                    sdHandler?.PostUpdateActionStatus(StateData_SupportedActionId.cleanup, StateData_ActionStatus.Completed, null, actionProgress, obj.ProgressBarValue);
                    sdHandler?.PostCondensedActionResults(StateData_SupportedActionId.cleanup, StateData_StatusResult.Success, null, obj.ProgressBarValue);
                    sdHandler?.AddActionResult(StateData_SupportedActionId.cleanup, LogXMLInternalCode.E3.ToString(), obj.HCSettings.getResourceTranslation("ChkClearWebBrowser"), StateData_ResultId.MECH_CLEAN_Browser_Success, null);
                    sdHandler?.PostVerboseActionResults(StateData_SupportedActionId.cleanup, obj.ProgressBarValue);

                }
                else
                {
                    // Failure still posts a Completed status; only the condensed result and the
                    // result id differ from the success branch.
                    sdHandler?.PostUpdateActionStatus(StateData_SupportedActionId.cleanup, StateData_ActionStatus.Completed, null, actionProgress, obj.ProgressBarValue);
                    sdHandler?.PostCondensedActionResults(StateData_SupportedActionId.cleanup, StateData_StatusResult.Failure, null, obj.ProgressBarValue);
                    sdHandler?.AddActionResult(StateData_SupportedActionId.cleanup, LogXMLInternalCode.E1.ToString(), obj.HCSettings.getResourceTranslation("ChkClearWebBrowser"), StateData_ResultId.MECH_CLEAN_Browser_Failure_SWError, null);
                    sdHandler?.PostVerboseActionResults(StateData_SupportedActionId.cleanup, obj.ProgressBarValue);

                }

                // Returns the same static value that chose the branch above.
                return result;
            }
            catch (Exception e)
            {
                // Catches failures in starting the worker, in the progress loops or in the
                // state-data posts. The worker's own exceptions are handled in Worker_DoWork and
                // never arrive here.
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("exception in WebBrowsers ExecuteWebBrowsersCleanUp(): " + Environment.NewLine + e.ToString(), DebugLog.IndentType.None); //log the exception 
                }

                LogWrite.AddEntry("FATAL ERROR-" + e.GetType().ToString() + "-Class: BRALABEX.Model.WebBrowsers: " + e.Message.ToString()); //log the threat exception 

                LogWrite.AddEntry(">>>>>>>>>>>>>>Web Browsers Clean-Up END<<<<<<<<<<<<<<<<<<<<<");

                AddErrorLog(LogXMLElementName.WebBrowserCleanUp, LogType.FatalError, e.Message.ToString(), e.Message.ToString(), LogXMLInternalCode.E1, UniversalTestStartTime);
                // Same cap as on the normal path, so a failed run also leaves the bar below 100.
                if (obj.ProgressBarValue >= 100)
                {
                    obj.ProgressBarValue = 99;
                }
                // The failure path posts the condensed, detailed and verbose results but no
                // Completed status update.
                sdHandler?.PostCondensedActionResults(StateData_SupportedActionId.cleanup, StateData_StatusResult.Failure, null, obj.ProgressBarValue);
                sdHandler?.AddActionResult(StateData_SupportedActionId.cleanup, LogXMLInternalCode.E1.ToString(), obj.HCSettings.getResourceTranslation("ChkClearWebBrowser"), StateData_ResultId.MECH_CLEAN_Browser_Failure_SWError, null);
                sdHandler?.PostVerboseActionResults(StateData_SupportedActionId.cleanup, obj.ProgressBarValue);
                return -1;
            }

        }

        #endregion

        #region Delete Complete Internet Explorer History, Cookies and Cache utility method

        /// <summary>
        /// Clears Internet Explorer data by running the browser's control-panel routine through
        /// rundll32. Returns 1 once the process has exited, whatever its exit code, and -1 only
        /// when starting it throws.
        /// </summary>
        private static int DeleteIEAll()
        {
            try
            {
                Process CleanIE = new Process();

                CleanIE.StartInfo.FileName = "rundll32.exe";

                CleanIE.StartInfo.Arguments = "InetCpl.cpl,ClearMyTracksByProcess 16843";

                // CreateNoWindow only takes effect when UseShellExecute is false, so this line is
                // needed for the hidden run.
                CleanIE.StartInfo.UseShellExecute = false;

                CleanIE.StartInfo.CreateNoWindow = true;

                CleanIE.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                CleanIE.Start();

                // Blocks the worker thread until rundll32 exits; there is no timeout.
                CleanIE.WaitForExit();

                CleanIE.Dispose();

                return 1;
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("exception in WebBrowsers DeleteIEAll(): " + Environment.NewLine + e.ToString(), DebugLog.IndentType.None); //log the exception 
                }

                LogWrite.AddEntry("ERROR-" + e.GetType().ToString() + "-Class: BRALABEX.Model.WebBrowsers DeleteIEAll() Method: " + e.Message.ToString()); //log the exception 

                AddErrorLog(LogXMLElementName.WebBrowserCleanUp, LogType.Error, e.Message.ToString(), e.Message.ToString(), LogXMLInternalCode.EA0, UniversalTestStartTime);

                return -1;
            }

        }

        #endregion

        #region Delete Complete Google Chrome History, Cookies and Cache utility method

        /// <summary>
        /// Converts the async Chrome cleanup's bool into the 1 or -1 that SetReturnedValue expects.
        /// </summary>
        private static int DeleteChromeAll()
        {
            try
            {
                // Result blocks this worker thread until the async method finishes. Exceptions it
                // lets escape arrive wrapped in an AggregateException and are handled by the catch
                // below.
                if (ChromeBrowserCleanUpLocal().Result)
                {
                    return 1;
                }
                return -1;

            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("exception in WebBrowsers DeleteChromeHistory(): " + Environment.NewLine + e.ToString(), DebugLog.IndentType.None); //log the exception 
                }

                LogWrite.AddEntry("ERROR-" + e.GetType().ToString() + "-Class: BRALABEX.Model.WebBrowsers DeleteChromeHistory() Method: " + e.Message.ToString()); //log the exception 

                AddErrorLog(LogXMLElementName.WebBrowserCleanUp, LogType.Error, e.Message.ToString(), HCSettings.getResourceTranslation("EB01_ErrorMessage"), LogXMLInternalCode.EB0, UniversalTestStartTime);

                return -1;
            }

        }

        /// <summary>
        /// Clears the Chrome cache, history and cookies. It returns true only when all three flags
        /// in CleanupResult end true. Exceptions are logged here rather than thrown.
        /// </summary>
        private static async Task<bool> ChromeBrowserCleanUpLocal()
        {

            // The flags start from the constructor's arguments. A flag keeps that starting value
            // when no matching file is found to act on.
            ChromeBrowserCleanupResult CleanupResult = new ChromeBrowserCleanupResult(true, true);

            // Yields "SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\chrome.exe", the same
            // key that CheckIfAppIsInstalled reads for Chrome.
            string chromeRegistryPath = Path.Combine("SOFTWARE\\Microsoft\\", "Windows\\CurrentVersion\\App Paths\\", "chrome.exe");

            try
            {
                LogWrite.AddEntry("///////Getting RegKey chromeRegistryPath " + chromeRegistryPath);

                // ReadRegistryValueHKLM returns null when the key or value is missing, which skips
                // all the work below.
                string chromeExeConfigPath = ReadRegistryValueHKLM(chromeRegistryPath, "Path");

                LogWrite.AddEntry("///////chromeRegistryPath value: " + chromeExeConfigPath);

                if (!string.IsNullOrEmpty(chromeExeConfigPath))
                {
                    
                    // Builds the Default profile folder from the system drive root and the
                    // logged-on user's name. This is not the profile of the account the process
                    // runs under.
                    string localAppDataFolder = Path.GetPathRoot(Environment.SystemDirectory) + "Users\\" + CommonUtils.GetLoggedUserName() + "\\AppData\\Local\\Google\\Chrome\\User Data\\Default\\";
                    try
                    {
                        LogWrite.AddEntry("///////Deleting Chrome cahe folder with FUSION: " + Path.Combine(localAppDataFolder, "Cache"));

                        // With the flag set to false, the check below always passes, so
                        // DeleteChromeCache alone decides the cache flag.
                        CleanupResult.ChromeCacheCleanup = false;

                        LogWrite.AddEntry("///////Deleting Chrome cache folder FUSION_SDK execution RESULT: " + CleanupResult.ChromeCacheCleanup.ToString());

                        if (!CleanupResult.ChromeCacheCleanup)
                        {
                            LogWrite.AddEntry("///////Deleting Chrome cahe folder NO-FUSION");

                            // DeleteChromeCache returns 1 unless EmptyFolder met an unexpected
                            // exception, so the flag usually ends true even when some cache files
                            // stayed locked.
                            if (DeleteChromeCache() > 0)
                            {

                                CleanupResult.ChromeCacheCleanup = true;

                            }

                            LogWrite.AddEntry("///////Deleting Chrome cache NO-FUSION RESULT: " + CleanupResult.ChromeCacheCleanup.ToString());
                        }
                    }
                    catch (Exception e)
                    {
                        LogWrite.AddEntry("//////Exception found when trying to delete Chrome cache folder " + e.Message);
                    }

                    // Lists only the top level of the Default folder and yields full paths. A
                    // missing folder throws here, goes to the outer catch, and leaves the flags as
                    // they stood.
                    foreach (string chromeFile in Directory.EnumerateFiles(localAppDataFolder))
                    {
                        try
                        {

                            // The lowercased test runs on the file name only, not the whole path.
                            // Every file whose name contains "history" is deleted, so several
                            // files can match.
                            if (Path.GetFileName(chromeFile).ToLower().Contains("history"))
                            {
                                LogWrite.AddEntry("///////Deleting Chrome history file with FUSION : " + Path.Combine(localAppDataFolder, chromeFile));

                                // chromeFile is already rooted, and Path.Combine returns a rooted
                                // second argument unchanged, so this deletes chromeFile itself. A
                                // locked file throws into the per-file catch and leaves the flag
                                // unchanged.
                                await Task.Run(() => File.Delete(Path.Combine(localAppDataFolder, chromeFile)));

                                CleanupResult.ChromeHistoryCleanup = true;

                                LogWrite.AddEntry("///////Deleting Chrome history file FUSION_SDK execution RESULT: " + CleanupResult.ChromeHistoryCleanup.ToString());

                                if (!CleanupResult.ChromeHistoryCleanup)
                                {
                                    LogWrite.AddEntry("///////Deleting Chrome history file NO-FUSION");

                                    if (DeleteChromeHistory() > 0)
                                    {

                                        CleanupResult.ChromeHistoryCleanup = true;


                                    }
                                    LogWrite.AddEntry("///////Deleting Chrome history file NO-FUSION RESULT: " + CleanupResult.ChromeHistoryCleanup.ToString());
                                }


                            }

                            // Tested after the history check on the same file. File.Delete does
                            // not throw for a file that is already gone, so a path matching both
                            // words is handled without error.
                            if (Path.GetFileName(chromeFile).ToLower().Contains("cookies"))
                            {
                                LogWrite.AddEntry("///////Deleting Chrome cookies file: " + Path.Combine(localAppDataFolder, chromeFile));
                                // Unlike the history delete, this one runs synchronously on the
                                // calling thread.
                                File.Delete(Path.Combine(localAppDataFolder, chromeFile));

                                CleanupResult.ChromeCookiesCleanup = true;
         
                                LogWrite.AddEntry("///////Deleting Chrome cookies file FUSION_SDK execution RESULT: " + CleanupResult.ChromeCookiesCleanup.ToString());

                                if (!CleanupResult.ChromeCookiesCleanup)
                                {
                                    LogWrite.AddEntry("///////Deleting Chrome cookies file NO-FUSION");

                                    if (DeleteChromeCookies() > 0)
                                    {
                                        CleanupResult.ChromeCookiesCleanup = true;

                                    }
                                    LogWrite.AddEntry("///////Deleting Chrome cookies file NO-FUSION RESULT: " + CleanupResult.ChromeCookiesCleanup.ToString());
                                }


                            }
                        }
                        catch (Exception e)
                        {
                            // One failed file is logged and the loop goes on to the next file.
                            LogWrite.AddEntry("//////Exception found when trying to delete chrome history or cookies files: " + e.Message);
                        }


                    }

                }
            }
            catch (Exception e)
            {

                // Catches failures such as a missing profile folder. The method then falls through
                // to the flag check with whatever flags were set before the failure.
                LogWrite.AddEntry("//////General exception executing ChromeBrowserCleanUpLocal() " + e.Message + " - " + e.InnerException + " - "); //log the exception

            }

            // Chrome needs all three parts to succeed, while the Firefox method below is satisfied
            // by any one of them.
            if (CleanupResult.ChromeCacheCleanup && CleanupResult.ChromeHistoryCleanup && CleanupResult.ChromeCookiesCleanup)
            {
                return true;
            }
            return false;
        }

        #endregion

        #region Delete Complete Mozilla Firefox History, Cookies and Cache utility method

        /// <summary>
        /// Converts the async Firefox cleanup's bool into the 1 or -1 that SetReturnedValue
        /// expects.
        /// </summary>
        private static int DeleteFirefoxAll()
        {

            try
            {
                // Blocks until the async method ends. A missing profiles folder throws in
                // GetMozillaProfilePath, is not caught there, and reaches the catch below as an
                // AggregateException, giving -1.
                if (MozillaFirefoxBrowserCleanupAsyncLocal().Result)
                {
                    return 1;
                }
                return -1;
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("exception in WebBrowsers DeleteFirefoxHistory(): " + Environment.NewLine + e.ToString(), DebugLog.IndentType.None); //log the exception 
                }

                LogWrite.AddEntry("ERROR-" + e.GetType().ToString() + "-Class: BRALABEX.Model.WebBrowsers DeleteFirefoxHistory() Method: " + e.Message.ToString()); //log the exception 

                AddErrorLog(LogXMLElementName.WebBrowserCleanUp, LogType.Error, e.Message.ToString(), HCSettings.getResourceTranslation("EC01_ErrorMessage"), LogXMLInternalCode.EC0, UniversalTestStartTime);

                return -1;
            }
        }

        /// <summary>
        /// Clears Firefox history, cookies and cache through DeleteIfExist. Each DeleteIfExist call
        /// also runs a fallback delete method and writes a flag, as well as returning its
        /// direct-delete result. Returns true when at least one of the three flags ends true.
        /// </summary>
        private static async Task<bool> MozillaFirefoxBrowserCleanupAsyncLocal()
        {
            MozillaFirefoxBrowserCleanupResult CleanupResult = new MozillaFirefoxBrowserCleanupResult();

            string firefoxRegristryKeyPath = Path.Combine("SOFTWARE\\Microsoft\\", "Windows\\CurrentVersion\\App Paths\\", "firefox.exe");
            LogWrite.AddEntry("///////Getting firefoxRegKeyPath " + firefoxRegristryKeyPath);

            // Null when Firefox has no App Paths entry; in that case no file is touched and the
            // result comes from the flags' initial values.
            string firefoxExeConfigPath = ReadRegistryValueHKLM(firefoxRegristryKeyPath, "Path");
            LogWrite.AddEntry("///////firefoxRegKeyPath value: " + firefoxExeConfigPath);

            // The AppData root of the logged-on user, built the same way as the Chrome path;
            // Roaming and Local folders are derived from it below.
            string UserProfileAppPath = Path.GetPathRoot(Environment.SystemDirectory) + "Users\\" + CommonUtils.GetLoggedUserName() + "\\AppData\\";


            if (!string.IsNullOrEmpty(firefoxExeConfigPath))
            {

                // Picks the most recently created folder under the Roaming profiles folder.
                string MozillaProfilePath = GetMozillaProfilePath(Path.Combine(UserProfileAppPath, "Roaming" + "\\Mozilla\\Firefox\\Profiles\\"));

                LogWrite.AddEntry("///////Deleting Firefox history file with FUSION: " + Path.Combine(MozillaProfilePath, "places.sqlite"));

                // DeleteIfExist already writes MozillaHistoryCleanup itself, and this assignment
                // then overwrites the flag with the direct-delete result. A missing places.sqlite
                // counts as true.
                CleanupResult.MozillaHistoryCleanup = await DeleteIfExist(CleanupResult, MozillaProfilePath, "places.sqlite");

                // When places.sqlite was removed or absent, the two companion files are also
                // removed. Their return values are dropped, but each call still rewrites
                // MozillaHistoryCleanup internally, so the flag ends as the last call left it.
                if (CleanupResult.MozillaHistoryCleanup)
                {
                    LogWrite.AddEntry("///////Deleting Firefox history file with FUSION: " + Path.Combine(MozillaProfilePath, "places.sqlite-shm"));

                    await DeleteIfExist(CleanupResult, MozillaProfilePath, "places.sqlite-shm");

                    LogWrite.AddEntry("///////Deleting Firefox history file with FUSION: " + Path.Combine(MozillaProfilePath, "places.sqlite-wal"));

                    await DeleteIfExist(CleanupResult, MozillaProfilePath, "places.sqlite-wal");

                }
                else
                {
                    // Reached only when deleting places.sqlite threw. The companion files are then
                    // tried in turn, and the first one that succeeds stops the cascade.
                    LogWrite.AddEntry("///////Deleting Firefox history file with FUSION: " + Path.Combine(MozillaProfilePath, "places.sqlite-shm"));

                    CleanupResult.MozillaHistoryCleanup = await DeleteIfExist(CleanupResult, MozillaProfilePath, "places.sqlite-shm");

                    if (CleanupResult.MozillaHistoryCleanup)
                    {
                        LogWrite.AddEntry("///////Deleting Firefox history file with FUSION: " + Path.Combine(MozillaProfilePath, "places.sqlite-wal"));

                        await DeleteIfExist(CleanupResult, MozillaProfilePath, "places.sqlite-wal");
                    }
                    else
                    {
                        LogWrite.AddEntry("///////Deleting Firefox history file with FUSION: " + Path.Combine(MozillaProfilePath, "places.sqlite-wal"));

                        CleanupResult.MozillaHistoryCleanup = await DeleteIfExist(CleanupResult, MozillaProfilePath, "places.sqlite-wal");
                    }
                }


                LogWrite.AddEntry("///////Deleting Firefox cookies folder with FUSION: " + Path.Combine(MozillaProfilePath, "cookies"));

                // This checks for a file named exactly "cookies" in the profile. The cookies
                // branch of DeleteIfExist then runs DeleteFirefoxCookies, which targets
                // cookies.sqlite.
                CleanupResult.MozillaCookiesCleanup = await DeleteIfExist(CleanupResult, MozillaProfilePath, "cookies");

                LogWrite.AddEntry("///////Deleting Firefox cache folder with FUSION: " + Path.Combine(MozillaProfilePath, "cache2"));

                // The cache lives in the Local profile tree, so the profile path is re-resolved
                // there before the cache step. A missing Local profiles folder throws here.
                MozillaProfilePath = GetMozillaProfilePath(Path.Combine(UserProfileAppPath, "Local" + "\\Mozilla\\Firefox\\Profiles\\")); 

                // cache2 is a folder and File.Exists returns false for folders. The direct delete
                // is therefore skipped, and DeleteFirefoxCache empties the folder instead.
                CleanupResult.MozillaCacheCleanup = await DeleteIfExist(CleanupResult, MozillaProfilePath, "cache2");

            }

            LogWrite.AddEntry(string.Format("///////MozillaFirefoxBrowserCleanupAsyncLocal(), CleanUp fields values MozillaCacheCleanup: {0}, MozillaHistoryCleanup: {1} , MozillaCookiesCleanup: {2} ", CleanupResult.MozillaCacheCleanup, CleanupResult.MozillaHistoryCleanup, CleanupResult.MozillaCookiesCleanup));
            // Any single part is enough for success here, unlike the Chrome check.
            if (CleanupResult.MozillaCacheCleanup || CleanupResult.MozillaHistoryCleanup || CleanupResult.MozillaCookiesCleanup)
            {

                return true;

            }
            return false;

        }

        /// <summary>
        /// Returns the subfolder of path with the latest creation time, or an empty string when
        /// there are none. It throws if path does not exist.
        /// </summary>
        private static string GetMozillaProfilePath(string path)
        {
            string profilePath = "";
            // A baseline earlier than any real creation time, so the first subfolder is always
            // taken and is replaced only by one strictly newer; ties keep the earlier one.
            DateTime dateTime = new DateTime(1901, 1, 1,00,00,00);
            foreach ( string p1 in Directory.EnumerateDirectories(path) )
            {
                DirectoryInfo di = new DirectoryInfo(p1);

                if( DateTime.Compare(di.CreationTime,dateTime) > 0 )
                {
                    dateTime = di.CreationTime;
                    profilePath = p1;
                }
            }

            LogWrite.AddEntry("///////Call to GetMozillaProfilePath() profilePath found : " + profilePath);
            return profilePath;
        }

        /// <summary>
        /// Deletes one file from the profile when it exists, then updates the CleanupResult flag
        /// chosen by the file name and runs that kind's fallback delete method. The return value
        /// reflects only the direct delete: true when the file was absent or deleted, false when
        /// deleting threw.
        /// </summary>
        private async static Task<bool> DeleteIfExist(MozillaFirefoxBrowserCleanupResult CleanupResult, string MozillaProfilePath, string fileName)
        {

            LogWrite.AddEntry("///////-----------Start Method DeleteIfExist() ");

            // File.Exists is false for both missing paths and folders, and either case counts as
            // success below.
            bool fileExists = File.Exists(Path.Combine(MozillaProfilePath, fileName));

            LogWrite.AddEntry("///////-----------Boolean FileExist for  path:" + Path.Combine(MozillaProfilePath, fileName) + " - FileExist:" + fileExists.ToString());
            bool result = true;
            if (fileExists)
            {
                try
                {
                    LogWrite.AddEntry("///////-----------will try to delete with FUSION direct call to FileSystemHelperNative.DeleteFileSystemObjectAsync");
                    await Task.Run(() => File.Delete(Path.Combine(MozillaProfilePath, fileName)));

                    LogWrite.AddEntry("///////-----------Deleting Firefox folder FUSION_SDK: " + Path.Combine(MozillaProfilePath, fileName) + "RESULT : " + result.ToString());
                }
                catch (Exception e)
                {
                    LogWrite.AddEntry("///////-----------Exception when trying to call FileSystemHelperNative.DeleteFileSystemObjectAsync " + e.Message);
                    result = false;

                }


            }
            else
            {
                LogWrite.AddEntry("///////-----------fileExists is false Forcing result = true ");
                result = true;
            }
            // The name tests run in the order "cache", "places", "cookies", and only the first
            // match is used. The matching flag is first set to the direct result, then forced to
            // true when the fallback returns more than 0.
            if (fileName.ToLower().Contains("cache"))
            {
                LogWrite.AddEntry("///////-----------fileName contains cache, result =  " + result.ToString());
                CleanupResult.MozillaCacheCleanup = result;

                LogWrite.AddEntry("///////-----------Deleting Firefox cache file NO-FUSION");


                // DeleteFirefoxCache returns 1 unless EmptyFolder reports -1, so the cache flag
                // usually ends true.
                if (DeleteFirefoxCache() > 0)
                {

                    CleanupResult.MozillaCacheCleanup = true;


                }
                LogWrite.AddEntry("///////-----------Deleting Firefox cache file NO-FUSION RESULT : " + CleanupResult.MozillaCacheCleanup.ToString());
            }
            else if (fileName.ToLower().Contains("places"))
            {
                LogWrite.AddEntry("///////-----------fileName contains places, result =  " + result.ToString());
                CleanupResult.MozillaHistoryCleanup = result;

                LogWrite.AddEntry("///////-----------Deleting Firefox history file NO-FUSION");


                // Runs again for every places-related file, so one cleanup can call
                // DeleteFirefoxHistory up to three times; it returns -1 only when no profile is
                // found or it throws.
                if (DeleteFirefoxHistory() > 0)
                {

                    CleanupResult.MozillaHistoryCleanup = true;

                }
                LogWrite.AddEntry("///////-----------Deleting Firefox history file NO-FUSION RESULT : " + CleanupResult.MozillaHistoryCleanup.ToString());
            }

            else if (fileName.ToLower().Contains("cookies"))
            {
                LogWrite.AddEntry("///////-----------fileName contains cookies, result =  " + result.ToString());
                CleanupResult.MozillaCookiesCleanup = result;

                LogWrite.AddEntry("///////-----------Deleting Firefox cookies file NO-FUSION: ");


                // DeleteFirefoxCookies returns 1 both when it deletes cookies.sqlite and when the
                // file is absent.
                if (DeleteFirefoxCookies() > 0)
                {

                    CleanupResult.MozillaCookiesCleanup = true;

                }
                LogWrite.AddEntry("///////-----------Deleting Firefox cookies file NO-FUSION RESULT : " + CleanupResult.MozillaCookiesCleanup.ToString());
            }

            return result;
        }

        #endregion

        #region Browsers installation-related methods

        /// <summary>
        /// Treats a browser as installed when its App Paths "Path" value names an existing folder
        /// that directly contains the executable. Any exception gives false.
        /// </summary>
        private static bool CheckIfAppIsInstalled(string exeName)
        {
            try
            {
                string exeConfigPath = ReadRegistryValueHKLM("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\App Paths\\" + exeName, "Path");

                bool isInstalled = false;

                // Null means the key or the value was missing, so the browser counts as not
                // installed.
                if (exeConfigPath == null)
                {
                    isInstalled = false;
                }
                else
                {
                    // When the value is empty, LastIndexOf returns -1, which equals Length - 1.
                    // Replace is then a no-op, and the empty DirectoryInfo below throws, so the
                    // result is false. Note that Replace removes every semicolon, not just the
                    // last.
                    if (exeConfigPath.LastIndexOf(";") == (exeConfigPath.Length - 1))
                    {
                        exeConfigPath = exeConfigPath.Replace(";", "");
                    }

                    // The @ prefix on a variable name has no effect on the value.
                    DirectoryInfo binariesPath = new DirectoryInfo(@exeConfigPath);

                    if (binariesPath.Exists)
                    {
                        // Only the top level of the folder is searched. The comparison is ordinal
                        // and case-sensitive against the lowercased name: "IEXPLORE.EXE" is
                        // compared as "iexplore.exe", so the file must be listed in lowercase.
                        foreach (FileInfo file in binariesPath.GetFiles())
                        {
                            if (file.Name == exeName.ToLower())
                            {
                                isInstalled = true;
                                break;
                            }
                            // Reset on each non-matching file; the break above means the final
                            // value is true only when a match was found.
                            isInstalled = false;
                        }
                    }
                    else
                    {
                        isInstalled = false;
                    }
                }
                return isInstalled;
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("exception in WebBrowsers CheckIfAppIsInstalled(): " + Environment.NewLine + e.ToString(), DebugLog.IndentType.None); //log the exception 
                }

                LogWrite.AddEntry("ERROR-" + e.GetType().ToString() + "-Class: BRALABEX.Model.WebBrowsers CheckIfAppIsInstalled Method: " + e.Message.ToString()); //log the exception
                return false;
            }

          
        }

        /// <summary>
        /// Reads Internet Explorer's service version from HKLM. It returns an empty string when the
        /// value is missing, so StartsWith in Worker_DoWork simply fails.
        /// </summary>
        public static string GetIEVersion()
        {
            string ieVersion = ReadRegistryValueHKLM(@"SOFTWARE\Microsoft\Internet Explorer", "svcVersion");

            if (ieVersion != null)
                return ieVersion;

            return "";
        }

        #endregion

        #region Other methods

        /// <summary>
        /// Reads a value under HKLM and returns it as a string. A missing key makes OpenSubKey
        /// return null, and a missing value makes GetValue return null; either way the chained call
        /// throws, the error is logged, and null is returned.
        /// </summary>
        private  static string ReadRegistryValueHKLM(string key, string value)
        {
            try
            {
                using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(key))
                {
                    return regKey.GetValue(value).ToString();
                }
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("exception in WebBrowsers ReadRegistryValueHKLM(): " + Environment.NewLine + e.ToString(), DebugLog.IndentType.None); //log the exception 
                }

                LogWrite.AddEntry("ERROR-" + e.GetType().ToString() + "-Class: BRALABEX.Model.WebBrowsers ReadRegistryValueHKLM() Method: " + e.Message.ToString() + "Key: " + key + ", Value: " + value); //log the exception 

                return null;
            }
          

        }

        /// <summary>
        /// Folds step results so that a failure sticks: once crv is -1, later values are ignored.
        /// For example, IE 1 gives 1, then Chrome -1 gives -1, then Firefox 1 leaves -1.
        /// </summary>
        private static  void SetReturnedValue(ref int crv, int value)
        {
            if (crv != -1)
            {
                crv = value;
            }
        }


        #endregion

        #region BackgroundWorker methods

        /// <summary>
        /// Runs on the worker thread. It handles IE, Chrome and Firefox in turn, skipping any
        /// browser that is not installed, and reports the combined value through ReportProgress.
        /// </summary>
        private static void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;

            try
            {
                // Starts at 1, so a machine with none of the browsers installed reports success.
                int returnedValue = 1;



                LogWrite.AddEntry(">>>>>>>>>>>>>>Web Browsers Clean-Up START<<<<<<<<<<<<<<<<<<<");

                LogWrite.AddEntry(""); // EMPTY ROW

                LogWrite.AddEntry("/////////1 INTERNET EXPLORER START//////");

                if (CheckIfAppIsInstalled("IEXPLORE.EXE"))
                {
                    // Only version 11 is cleared; other IE versions are logged and skipped without
                    // affecting the result.
                    if (GetIEVersion().StartsWith("11."))
                    {
                        LogWrite.AddEntry("1.1 Delete IE History, Cookies and Cache START");
                        SetReturnedValue(ref returnedValue, DeleteIEAll());
                        LogWrite.AddEntry("1.1 Delete IE History, Cookies and Cache END///");
                    }
                    else
                    {
                        LogWrite.AddEntry("IE11 NOT INSTALLED");
                    }
                }
                else
                {
                    LogWrite.AddEntry("IE NOT INSTALLED");
                }

                LogWrite.AddEntry("/////////1 INTERNET EXPLORER END//////");

                LogWrite.AddEntry(""); // EMPTY ROW

                LogWrite.AddEntry("///////////2 GOOGLE CHROME START////////");

                if (CheckIfAppIsInstalled("chrome.exe"))
                {
                    LogWrite.AddEntry("///////2.1 Delete Chrome History, Cookies and Cache START//");
                    // Kept in a local so the same value is both logged and folded into the result.
                    int chromeResult = DeleteChromeAll();
                    LogWrite.AddEntry("///////CHROME final RESULT : " + chromeResult.ToString()); 

                    SetReturnedValue(ref returnedValue, chromeResult); 
                    LogWrite.AddEntry("///////2.1 Delete Chrome History, Cookies and Cache  END////");
                }
                else
                {
                    LogWrite.AddEntry("Chrome NOT INSTALLED");
                }

                LogWrite.AddEntry("////////////2 GOOGLE CHROME END//////////");

                LogWrite.AddEntry(""); // EMPTY ROW

                LogWrite.AddEntry("///////////3 MOZILA FIREFOX START////////");

                if (CheckIfAppIsInstalled("firefox.exe"))
                {
                    LogWrite.AddEntry("////3.1 Delete Firefox History, Cookies and Cache  START////");
                    int firefoxResult = DeleteFirefoxAll();
                    LogWrite.AddEntry("///////FIREFOX final RESULT : "  + firefoxResult.ToString());
                    SetReturnedValue(ref returnedValue, firefoxResult);
                    LogWrite.AddEntry("////3.1 Delete Firefox History, Cookies and Cache  START////");
                }
                else
                {
                    LogWrite.AddEntry("Firefox NOT INSTALLED");
                }

                LogWrite.AddEntry("///////////3 MOZILA FIREFOX END//////////");

                // The combined value travels as ProgressPercentage to Bw_ProgressChanged, which
                // stores it in the static result read after polling ends.
                worker.ReportProgress(returnedValue);
                
                


            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("exception in WebBrowsers Worker_DoWork(): " + Environment.NewLine + ex.ToString(), DebugLog.IndentType.None); //log the exception 
                }

                LogWrite.AddEntry("FATAL ERROR-" + ex.GetType().ToString() + "-Class: BRALABEX.Model.WebBrowsers: " + ex.Message.ToString()); //log the threat exception 

                LogWrite.AddEntry(">>>>>>>>>>>>>>Web Browsers Clean-Up END<<<<<<<<<<<<<<<<<<<<<");

                AddErrorLog(LogXMLElementName.WebBrowserCleanUp, LogType.FatalError, ex.Message.ToString(), ex.Message.ToString(), LogXMLInternalCode.E1, UniversalTestStartTime);

                // Any exception in the sequence above reports -1, so the run counts as failed even
                // if earlier browsers succeeded.
                worker.ReportProgress(-1);
            }

        }

        private static void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            LogWrite.AddEntry("");
            LogWrite.AddEntry(">>>>>>>>>>>>>>Web Browsers Clean-Up END<<<<<<<<<<<<<<<<<<<<<");

            // Sends the static result to the reporting agent when the worker finishes.
            CommonUtils.ReportingAgent.AddTracking(result, DataReporting.InternalReportAttribute.p5, "");
        }

        private static void Bw_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // The only writer of result; it carries the value the worker reported.
            result = e.ProgressPercentage;
        }

        /// <summary>
        /// Translates IsBusy into the 0 (running) or 1 (finished) used by the polling loop; IsBusy
        /// stays true until the worker has finished.
        /// </summary>
        private static int WaitMethod(BackgroundWorker bw)
        {
            if (bw.IsBusy)
            {
                return 0;
            }
            else
            {
                return 1;
            }
        }

        #endregion

        #region Close Open Web Browsers

        /// <summary>
        /// Checks IE, then Chrome, then Firefox, and stops at the first one found running.
        /// </summary>
        public static bool AnyWebBrowserRunning()
        {
            bool nullRegistries = false;

            nullRegistries = IsProcessRunning("IEXPLORE");

            if (!nullRegistries)
            {
                nullRegistries = IsProcessRunning("chrome");

                if (!nullRegistries)
                {
                    nullRegistries = IsProcessRunning("firefox");
                }
            }
            return nullRegistries;
        }


        /// <summary>
        /// Kills every process of all three browsers. Process.Kill only starts termination, so a
        /// process may still be exiting when this returns.
        /// </summary>
        public static void CloseAnyWebBrowserRunning()
        {
            CloseProcess("IEXPLORE");

            CloseProcess("chrome");

            CloseProcess("firefox");
        }

        /// <summary>
        /// appName is the process name without ".exe". Returns true as soon as one non-null entry
        /// is found, and false for an empty array.
        /// </summary>
        private static bool IsProcessRunning(string appName)
        {
            bool nullRegistries = false;

            Process[] processes = Process.GetProcessesByName(appName);

            for (int z = 0; z < processes.Length; z++)
            {
                if (processes[z] != null)
                {
                    nullRegistries = true;
                    break;
                }
            }

            return nullRegistries;
        }

        private static void CloseProcess(string appName)
        {
            // Each process is killed on its own, so one failure is logged and the rest are still
            // attempted.
            foreach (var process in Process.GetProcessesByName(appName))
            {
                try
                {
                    process.Kill();
                }
                catch (Exception e)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("exception in SFCExtendedTimeMessageVM HandleCancel(): " + Environment.NewLine + e.ToString(), DebugLog.IndentType.None); //log the exception 
                    }
                    LogWrite.AddEntry("ERROR-" + e.GetType().ToString() + "-Class: BRALABEX.Model.WebBrowsers CloseProcess() Method: " + e.Message.ToString());
                }
            }
        }

        #endregion

        #region Chrome cleanup methods

        /// <summary>
        /// Deletes the "history" file from the logged-on user's Chrome Default folder. It returns 1
        /// whether or not the file exists, and -1 only when something throws.
        /// </summary>
        private  static int DeleteChromeHistory()
        {
            int returnedValue = 0;

            try
            {
                string ChromeHistoryPath = Path.GetPathRoot(Environment.SystemDirectory) + "Users\\" + CommonUtils.GetLoggedUserName() + "\\AppData\\Local\\Google\\Chrome\\User Data\\Default\\";

                if (ChromeHistoryPath == null)
                {
                    AddErrorLog(LogXMLElementName.WebBrowserCleanUp, LogType.FatalError, HCSettings.getResourceTranslation("EB1_ErrorMessage_01"), HCSettings.getResourceTranslation("EB1_ErrorMessage_01"), LogXMLInternalCode.EB1, UniversalTestStartTime);

                    return -1;
                }

                DirectoryInfo CPath = new DirectoryInfo(ChromeHistoryPath);

                // "history" has no wildcard, so the pattern matches only a file with that exact
                // name; Windows name matching ignores case.
                if (CPath.GetFiles("history").Length > 0)
                {
                    foreach (FileInfo file in CPath.GetFiles("history"))
                    {
                        file.Delete();
                    }

                    returnedValue = 1;
                }
                else
                {
                    returnedValue = 1;
                    LogWrite.AddEntry("ERROR-Class: BRALABEX.Model.WebBrowsers DeleteChromeHistory() Method: There is no history file for Chrome");
                }

                return returnedValue;
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("exception in WebBrowsers DeleteChromeHistory(): " + Environment.NewLine + e.ToString(), DebugLog.IndentType.None); //log the exception 
                }

                LogWrite.AddEntry("ERROR-" + e.GetType().ToString() + "-Class: BRALABEX.Model.WebBrowsers DeleteChromeHistory() Method: " + e.Message.ToString()); //log the exception 

                AddErrorLog(LogXMLElementName.WebBrowserCleanUp, LogType.Error, e.Message.ToString(), HCSettings.getResourceTranslation("EB01_ErrorMessage"), LogXMLInternalCode.EB01, UniversalTestStartTime);

                return -1;
            }
        }

        /// <summary>
        /// Same approach as DeleteChromeHistory for the "cookies" file. It returns 1 whether found
        /// or not and -1 on any exception.
        /// </summary>
        private static int DeleteChromeCookies()
        {

            int returnedValue = 0;

            try
            {

                // Built from the LocalApplicationData folder of the account the process runs
                // under, not from the logged-on user name used for history.
                string ChromeCookiesPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Google\\Chrome\\User Data\\Default\\";

                if (ChromeCookiesPath == null)
                {
                    AddErrorLog(LogXMLElementName.WebBrowserCleanUp, LogType.FatalError, HCSettings.getResourceTranslation("EB1_ErrorMessage_02"), HCSettings.getResourceTranslation("EB1_ErrorMessage_02"), LogXMLInternalCode.EB1, UniversalTestStartTime);

                    return -1;
                }

                DirectoryInfo CPath = new DirectoryInfo(ChromeCookiesPath);

                if (CPath.GetFiles("cookies").Length > 0)
                {
                    foreach (FileInfo file in CPath.GetFiles("cookies"))
                    {
                        file.Delete();
                    }

                    returnedValue = 1;
                }
                else
                {
                    returnedValue = 1;
                    LogWrite.AddEntry("ERROR-Class: BRALABEX.Model.WebBrowsers DeleteChromeHistory() Method: There is no cookies file for Chrome");
                }

                return returnedValue;
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("exception in WebBrowsers DeleteChromeCookies(): " + Environment.NewLine + e.ToString(), DebugLog.IndentType.None); //log the exception 
                }

                LogWrite.AddEntry("ERROR-" + e.GetType().ToString() + "-Class: BRALABEX.Model.WebBrowsers DeleteChromeCookies() Method: " + e.Message.ToString()); //log the exception 

                AddErrorLog(LogXMLElementName.WebBrowserCleanUp, LogType.Error, e.Message.ToString(), HCSettings.getResourceTranslation("EB02_ErrorMessage"), LogXMLInternalCode.EB02, UniversalTestStartTime);

                return -1;
            }
        }

        /// <summary>
        /// Empties the Chrome Cache folder of the logged-on user through EmptyFolder. It returns 1
        /// when the folder is missing or only locked entries remain.
        /// </summary>
        private static int DeleteChromeCache()
        {
            int returnedValue = 0;

            try
            {
                string ChromeCachePath = Path.GetPathRoot(Environment.SystemDirectory) + "Users\\" + CommonUtils.GetLoggedUserName() + "\\AppData\\Local\\Google\\Chrome\\User Data\\Default\\Cache";

                if (ChromeCachePath == null)
                {
                    AddErrorLog(LogXMLElementName.WebBrowserCleanUp, LogType.FatalError, HCSettings.getResourceTranslation("EB1_ErrorMessage_03"), HCSettings.getResourceTranslation("EB1_ErrorMessage_03"), LogXMLInternalCode.EB1, UniversalTestStartTime);

                    return -1;
                }

                // returnedValue is 0 here, so EmptyFolder's first SetReturnedValue turns it into
                // 1; it ends as -1 only if an unexpected exception occurred during the walk.
                returnedValue = EmptyFolder(new DirectoryInfo(ChromeCachePath), ref returnedValue);

                return returnedValue;
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("exception in WebBrowsers DeleteChromeCache(): " + Environment.NewLine + e.ToString(), DebugLog.IndentType.None); //log the exception 
                }

                LogWrite.AddEntry("ERROR-" + e.GetType().ToString() + "-Class: BRALABEX.Model.WebBrowsers DeleteChromeCache() Method: " + e.Message.ToString()); //log the exception 

                AddErrorLog(LogXMLElementName.WebBrowserCleanUp, LogType.Error, e.Message.ToString(), HCSettings.getResourceTranslation("EB03_ErrorMessage"), LogXMLInternalCode.EB03, UniversalTestStartTime);

                return -1;
            }

        }

        #endregion

        #region Firefox cleanup methods

        /// <summary>
        /// Returns a Firefox profile folder under folderType, or null when the profiles folder is
        /// missing, has no subfolders, or listing it throws.
        /// </summary>
        private static DirectoryInfo GetMozilaProfileDirectory(string folderType)
        {
            string relativePath = @"Mozilla\Firefox\Profiles";

            DirectoryInfo profileDir = null;

            string path = Path.Combine(folderType, relativePath);

            if (Directory.Exists(path))
            {
                try
                {
                    DirectoryInfo profilePath = new DirectoryInfo(path);

                    DirectoryInfo[] folders = new DirectoryInfo[0];

                    folders = profilePath.GetDirectories();

                    // A single profile folder is used as is.
                    if (folders.Length == 1)
                    {
                        string profileName = folders[0].Name;
                        profileDir = folders[0];

                    }
                    else if (folders.Length > 1)
                    {
                        string profileName = folders[0].Name;

                        profileDir = folders[0];

                        // Each folder is compared with the one just before it, not with the best
                        // so far. The last folder that is newer than its predecessor is chosen; if
                        // none is, the first folder stays.
                        for (int i = 0; i < folders.Length; i++)
                        {

                            if (i > 0)
                            {
                                if (folders[i].CreationTime > folders[i - 1].CreationTime)
                                {
                                    profileName = folders[i].Name;

                                    profileDir = folders[i];
                                }

                            }
                        }
                    }
                    else
                    {
                        LogWrite.AddEntry("WARNING-Class: BRALABEX.Model.WebBrowsers GetMozilaProfileName(), there are not profile folders ");
                    }

                }
                catch (Exception e)
                {
                    // The error is logged, and any profileDir picked before the exception is still
                    // returned.
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("exception in WebBrowsers GetMozilaProfileName(): " + Environment.NewLine + e.ToString(), DebugLog.IndentType.None); //log the exception 
                    }

                    LogWrite.AddEntry("FATAL ERROR-" + e.GetType().ToString() + "-Class: BRALABEX.Model.WebBrowsers GetMozilaProfileName() Method " + e.Message.ToString()); //log the exception 

                }
            }
            else
            {
                LogWrite.AddEntry("FATAL ERROR-Class: BRALABEX.Model.WebBrowsers GetMozilaProfileName(), Could not find the profile folder : " + path);
            }

            return profileDir;
        }

        /// <summary>
        /// Deletes places.sqlite from the Roaming Firefox profile. It returns 1 whether or not the
        /// file exists, -1 when no profile is found, and -1 when something throws.
        /// </summary>
        private  static int DeleteFirefoxHistory()
        {
           
            int returnedValue = 0;

            try
            {
                DirectoryInfo profileDir = GetMozilaProfileDirectory(Path.GetPathRoot(Environment.SystemDirectory) + "Users\\" + CommonUtils.GetLoggedUserName() + "\\AppData\\Roaming\\");

                if (profileDir == null)
                {
                    LogWrite.AddEntry("///////-----------DeleteFirefoxHistory() -profileDir is null");

                    AddErrorLog(LogXMLElementName.WebBrowserCleanUp, LogType.FatalError, HCSettings.getResourceTranslation("EC1_ErrorMessage_01"), HCSettings.getResourceTranslation("EC1_ErrorMessage_01"), LogXMLInternalCode.EC1, UniversalTestStartTime);

                    return -1;
                }

                // The exact-name pattern matches only places.sqlite and not its companion files.
                if (profileDir.GetFiles("places.sqlite").Length > 0)
                {
                    foreach (FileInfo file in profileDir.GetFiles("places.sqlite"))
                    {
                        LogWrite.AddEntry("///////-----------DeleteFirefoxHistory() File to delete: " + file.FullName);

                        file.Delete();
                    }

                    returnedValue = 1;
                }
                else
                {
                    returnedValue = 1;
                    LogWrite.AddEntry("///////-----------ERROR-Class: BRALABEX.Model.WebBrowsers DeleteFirefoxHistory() Method: There is no history file for Firefox");
                }

                return returnedValue;
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("exception in WebBrowsers DeleteFirefoxHistory(): " + Environment.NewLine + e.ToString(), DebugLog.IndentType.None); //log the exception 
                }

                LogWrite.AddEntry("///////-----------ERROR-" + e.GetType().ToString() + "-Class: BRALABEX.Model.WebBrowsers DeleteFirefoxHistory() Method: " + e.Message.ToString()); //log the exception 

                AddErrorLog(LogXMLElementName.WebBrowserCleanUp, LogType.Error, e.Message.ToString(), HCSettings.getResourceTranslation("EC01_ErrorMessage"), LogXMLInternalCode.EC01, UniversalTestStartTime);

                return -1;
            }
        }

        /// <summary>
        /// Same approach as DeleteFirefoxHistory, applied to cookies.sqlite in the Roaming profile.
        /// </summary>
        private static int DeleteFirefoxCookies()
        {
            int returnedValue = 0;

            try
            {
                DirectoryInfo profileDir = GetMozilaProfileDirectory(Path.GetPathRoot(Environment.SystemDirectory) + "Users\\" + CommonUtils.GetLoggedUserName() + "\\AppData\\Roaming\\");

                if (profileDir == null)
                {
                    LogWrite.AddEntry("///////-----------DeleteFirefoxCookies() -profileDir is null");

                    AddErrorLog(LogXMLElementName.WebBrowserCleanUp, LogType.FatalError, HCSettings.getResourceTranslation("EC1_ErrorMessage_02"), HCSettings.getResourceTranslation("EC1_ErrorMessage_02"), LogXMLInternalCode.EC1, UniversalTestStartTime);

                    return -1;
                }

                if (profileDir.GetFiles("cookies.sqlite").Length > 0)
                {
                    foreach (FileInfo file in profileDir.GetFiles("cookies.sqlite"))
                    {
                        LogWrite.AddEntry("///////-----------DeleteFirefoxCookies() File to delete: " + file.FullName);
                        file.Delete();
                        
                    }

                    returnedValue = 1;
                }
                else
                {
                    returnedValue = 1;
                    LogWrite.AddEntry("///////-----------ERROR-Class: BRALABEX.Model.WebBrowsers DeleteFirefoxCookies() Method: There is no cookies file for Firefox");
                }

                return returnedValue;
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("exception in WebBrowsers DeleteFirefoxCookies(): " + Environment.NewLine + e.ToString(), DebugLog.IndentType.None); //log the exception 
                }

                LogWrite.AddEntry("///////-----------ERROR-" + e.GetType().ToString() + "-Class: BRALABEX.Model.WebBrowsers DeleteFirefoxCookies() Method: " + e.Message.ToString()); //log the exception 

                AddErrorLog(LogXMLElementName.WebBrowserCleanUp, LogType.Error, e.Message.ToString(), HCSettings.getResourceTranslation("EC02_ErrorMessage"), LogXMLInternalCode.EC02, UniversalTestStartTime);

                return -1;
            }

        }

        /// <summary>
        /// Empties cache2 in the Local Firefox profile. Unlike the history and cookie methods, a
        /// missing profile or a thrown exception still returns 1, so only EmptyFolder can report -1
        /// here.
        /// </summary>
        private static int DeleteFirefoxCache()
        {
            int returnedValue = 0;

            try
            {
                DirectoryInfo profileDir = GetMozilaProfileDirectory(Path.GetPathRoot(Environment.SystemDirectory) + "Users\\" + CommonUtils.GetLoggedUserName() + "\\AppData\\Local\\");

                if (profileDir == null)
                {
                    LogWrite.AddEntry("///////-----------DeleteFirefoxCache() -profileDir is null");

                    return 1;
                }

                string FirefoxCachePath = profileDir.FullName + "\\cache2";

                LogWrite.AddEntry("///////-----------Firefox cache2 folder path : " + FirefoxCachePath);

                // EmptyFolder treats a missing cache2 folder as success.
                returnedValue = EmptyFolder(new DirectoryInfo(FirefoxCachePath), ref returnedValue);

                return returnedValue;
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("exception in WebBrowsers DeleteFirefoxCache(): " + Environment.NewLine + e.ToString(), DebugLog.IndentType.None); //log the exception 
                }

                LogWrite.AddEntry("///////-----------ERROR-" + e.GetType().ToString() + "-Class: BRALABEX.Model.WebBrowsers DeleteChromeCache() Method: " + e.Message.ToString()); //log the exception 

                return 1;
            }

        }

        #endregion

        #region Other Enpty Folder Method

        /// <summary>
        /// Deletes the folder's contents recursively but keeps the folder itself, skipping symbolic
        /// links. rvp is shared by the whole recursion through ref, so a -1 recorded at any depth
        /// sticks. Access-denied and IO errors count as success. For example, a folder with one
        /// deleted file, one locked file and an emptied subfolder returns 1.
        /// </summary>
        private static int EmptyFolder(DirectoryInfo directoryInfo, ref int rvp) // This method is to clean up cache
        {
            // Marks success up front unless an earlier -1 is already recorded.
            SetReturnedValue(ref rvp, 1);
            // A missing folder counts as success.
            if (directoryInfo.Exists)
            {
                try
                {
                    foreach (FileInfo file in directoryInfo.GetFiles())
                    {
                        try
                        {
                            // Links are logged and left in place, so their targets are not
                            // touched.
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
                        catch (UnauthorizedAccessException ua)
                        {
                            LogWrite.AddEntry("WARNING--Class: BRALABEX.Model.WebBrowsers EmptyFolder() Method Invoking file.Delete: " + ua.Message.ToString());

                            SetReturnedValue(ref rvp, 1);
                        }
                        catch (IOException ioE)
                        {
                            LogWrite.AddEntry("WARNING--Class: BRALABEX.Model.WebBrowsers EmptyFolder() Method Invoking file.Delete: " + ioE.Message.ToString());

                            SetReturnedValue(ref rvp, 1);
                        }
                        catch (Exception e)
                        {
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("exception in WebBrowsers EmptyFolder(): " + Environment.NewLine + e.ToString(), DebugLog.IndentType.None); //log the exception 
                            }

                            LogWrite.AddEntry("ERROR-" + e.GetType().ToString() + "-Class: BRALABEX.Model.WebBrowsers EmptyFolder() Method Invoking file.Delete: " + e.Message.ToString()); //log the exception 

                            AddErrorLog(LogXMLElementName.WebBrowserCleanUp, LogType.Error, e.Message.ToString(), e.Message.ToString(), LogXMLInternalCode.E0, UniversalTestStartTime);

                            SetReturnedValue(ref rvp, -1);
                        }
                    }

                    // Subfolders are handled after files. Each one is emptied by the recursive
                    // call, sharing rvp, and then removed.
                    foreach (DirectoryInfo di in directoryInfo.GetDirectories())
                    {
                        try
                        {
                            if (CommonUtils.IsSymbolic(di.FullName))
                            {
                                LogWrite.AddEntry("WARNING--Class: BRALABEX.Model.WebBrowsers EmptyFolder() subfolder:  " + di.Name + " Not deleted cause it is symbolic link");
                            }
                            else
                            {
                                LogWrite.AddEntry("///EmptyFolder() -folder to delete: " + di.FullName);
                                EmptyFolder(di, ref rvp);

                                // Directory.Delete without the recursive flag throws IOException
                                // when anything is left inside, such as a locked file. The
                                // IOException handler below counts that as success.
                                Directory.Delete(di.FullName);
                            }

                            SetReturnedValue(ref rvp, 1);
                        }
                        catch (UnauthorizedAccessException ua)
                        {
                            LogWrite.AddEntry("WARNING--Class: BRALABEX.Model.WebBrowsers EmptyFolder() Method Invoking file.Delete: " + ua.Message.ToString());

                            SetReturnedValue(ref rvp, 1);
                        }
                        catch (IOException ioE)
                        {
                            LogWrite.AddEntry("WARNING-" + ioE.GetType().ToString() + "-Class: BRALABEX.Model.WebBrowsers EmptyFolder() Method, Recursive call: " + ioE.Message.ToString()); //log the exception 

                            SetReturnedValue(ref rvp, 1);
                        }
                        catch (Exception e)
                        {
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("exception in WebBrowsers EmptyFolder(): " + Environment.NewLine + e.ToString(), DebugLog.IndentType.None); //log the exception 
                            }

                            LogWrite.AddEntry("ERROR-" + e.GetType().ToString() + "-Class: BRALABEX.Model.WebBrowsers EmptyFolder() Method, Recursive call: " + e.Message.ToString()); //log the exception 

                            AddErrorLog(LogXMLElementName.WebBrowserCleanUp, LogType.Error, e.Message.ToString(), e.Message.ToString(), LogXMLInternalCode.E0, UniversalTestStartTime);

                            SetReturnedValue(ref rvp, -1);
                        }
                    }
                }
                catch (UnauthorizedAccessException ua)
                {
                    LogWrite.AddEntry("WARNING--Class: BRALABEX.Model.WebBrowsers EmptyFolder() Method Invoking directoryInfo.GetFiles():  " + ua.Message.ToString());

                    SetReturnedValue(ref rvp, 1);
                }
                catch (DirectoryNotFoundException dnfe)
                {
                    LogWrite.AddEntry("WARNING--Class: BRALABEX.Model.WebBrowsers EmptyFolder() Method Invoking directoryInfo.GetFiles():  " + dnfe.Message.ToString());

                    SetReturnedValue(ref rvp, 1);
                }
                catch (Exception e)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("exception in WebBrowsers EmptyFolder(): " + Environment.NewLine + e.ToString(), DebugLog.IndentType.None); //log the exception 
                    }

                    LogWrite.AddEntry("FATAL ERROR-" + e.GetType().ToString() + "-Class: BRALABEX.Model.WebBrowsers EmptyFolder() Method: " + e.Message.ToString()); //log the exception 

                    AddErrorLog(LogXMLElementName.WebBrowserCleanUp, LogType.FatalError, e.Message.ToString(), e.Message.ToString(), LogXMLInternalCode.E1, UniversalTestStartTime);

                    SetReturnedValue(ref rvp, -1);
                }
            }
            else
            {
                LogWrite.AddEntry("///EmptyFolder() -Directory " + directoryInfo.FullName + " not found");

                SetReturnedValue(ref rvp, 1);
            }

            // Returns the shared value: 1, or -1 if any unexpected error occurred at any depth.
            return rvp;
        }

        #endregion

        #endregion
    }
}
