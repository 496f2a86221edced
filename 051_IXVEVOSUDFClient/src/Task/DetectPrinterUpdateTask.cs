/*
 * Builds the printer's update list from the JSON file that DownloadPrinterUpdateTask saved,
 * without calling the web service itself. StartDetect turns PrinterParams into the same
 * GetPrinterUpdatesParams the download task builds and derives the cache file name from its key.
 * It then converts each cached PrinterUpdate into a SUDFPrinterUpdate, drops duplicates, keeps
 * only the highest version of each title and lets PrinterUpdateDetector set each item's status.
 * Load problems and failures are appended as codes to Session.Instance.Error, and the number of
 * "not installed" items goes to Session.Instance.UpdCount. The running and cancelled flags are
 * shared with Cancel, which ends a run early from the caller's side and takes over raising
 * RunCompleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXVEVO.SUDFClient.Common;
using IXVEVO.SSF.Common;
using IXVEVO.SUDFClient.Detector;
using IXVEVO.SUDFClient.Model;
using IXVEVO.SUDFClient.Report;
using IXVEVO.SUDFClient.ScanParams;
using IXVEVO.SUDFClient.ScanResult;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.IO;
namespace IXVEVO.SUDFClient.Task
{
    /// <summary>
    /// Runs synchronously on the caller's thread; results are both returned by StartDetect and
    /// delivered through RunCompleted.
    /// </summary>
    internal class DetectPrinterUpdateTask : ITask
    {
        /// <summary>
        /// Detect Task completed event.
        /// </summary>
        public event EventHandler<ScanCompletedEventArgs> RunCompleted;
        /// <summary>
        /// Detect Task progress changed event.
        /// </summary>
        public event EventHandler<ScanProgressChangedEventArgs> RunProgressChanged;

        /// <summary>
        /// SUDF Detect task running flag
        /// </summary>
        private bool _isRunning;

        /// <summary>
        /// SUDF detect task cancelled flag.
        /// </summary>
        private bool _isCancelled;

        /// <summary>
        /// Cancel SUDF detect task
        /// </summary>
        public void Cancel()
        {
            // Only the first Cancel during a run does anything, so cancellation raises
            // RunCompleted at most once, with a null exception and a null result.
            if (_isRunning && !_isCancelled)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("[Update]Cancel SUDF update detect task.", DebugLog.IndentType.None);
                }
                // Set before raising the event, so StartDetect then adds no results and skips its
                // own RunCompleted.
                _isCancelled = true;
                var cancelEventArgs = new ScanCompletedEventArgs(null, _isCancelled, null);
                RunCompleted?.Invoke(this, cancelEventArgs);
            }
        }

        /// <summary>
        /// Start detect.
        /// </summary>
        /// <param name="scanParams">Detect params.</param>
        /// <returns>Update list.</returns>
        public List<IScanResult> StartDetect(IParams scanParams)
        {
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("**********Detect SUDF update task starts to run.**********", DebugLog.IndentType.None);
            }
            // Both flags are reset for each run; without clearing _isCancelled, one earlier cancel
            // would suppress results and the completion event on every later run.
            _isCancelled = false;
            _isRunning = true;
            Exception exception = null;
            // A parameter of another type gives null here and ends in the "param error" exception
            // below rather than an immediate throw.
            PrinterParams printerParams = scanParams as PrinterParams;
            var scanResult = new List<IScanResult>();

            ReportProgressChanged("Start detect SUDF updates.", 0);

            try
            {
                if (printerParams != null)
                {
                    // Must be built exactly as in DownloadPrinterUpdateTask.Run, because GetKey
                    // decides the cache file name; any difference makes this look for a file the
                    // download never wrote. Null PID and FriendlyName become empty strings, and a
                    // null or empty OS makes OSCode the first value from
                    // OSParamsCreator().Creat(), or null if that yields nothing.
                    GetPrinterUpdatesParams responseParam = new GetPrinterUpdatesParams()
                    {
                        UseCase = printerParams.Client,
                        LC = printerParams.LC,
                        CC = printerParams.CC,
                        productNumber = printerParams.ProductNumber,
                        PID = printerParams.PID ?? "",
                        ModelName = printerParams.FriendlyName ?? "",
                        OS = printerParams.OS,
                        OSCode = string.IsNullOrEmpty(printerParams.OS) ? new OSParamsCreator().Creat().FirstOrDefault() : printerParams.OS,
                        ignoreLocale=false
                    };

                    FileLoadResult loadResult = FileLoadResult.Successful;
                    // The name is the first 8 hex digits of the GUID made from the key (the "n"
                    // format has no hyphens) plus "UpdatesMeta.json"; for example, a GUID starting
                    // 1a2b3c4d gives "1a2b3c4dUpdatesMeta.json".
                    string filePath = Path.Combine(SharedCommon.ProgramDataDeviceDirectory,
                            SharedCommon.ToGuid(responseParam.GetKey()).ToString("n").Substring(0,8) + "UpdatesMeta.json");
                    GetPrinterUpdatesResponse resp = FileHelper.LoadJsonFile<GetPrinterUpdatesResponse>(filePath, out loadResult);
                    // A missing or unreadable file is only recorded here as U_4 or U_5 and does
                    // not stop the run; the null check on resp below decides whether an exception
                    // is reported.
                    if (loadResult == FileLoadResult.NotExist)
                    {
                        Session.Instance.Error.Add("U_4");
                    }
                    if (loadResult == FileLoadResult.LoadFailed)
                    {
                        Session.Instance.Error.Add("U_5");
                    }
                    
                    var scanResultResp = new List<SwlsObject>();
                    if (resp != null && resp.PrinterUpdates != null)
                    {
                        foreach (var printerSoftware in resp.PrinterUpdates)
                        {
                            // Fields are mapped by hand: lowercase lc and cc go to LC and CC, and
                            // Identifier fills both Identifier and UpgradeCode. PID, FriendlyName,
                            // OldVersion and Status start as empty strings, which fixes their
                            // share of SwlsObject equality.
                            SUDFPrinterUpdate softwareItem = new SUDFPrinterUpdate();
                            softwareItem.AutoInstall = printerSoftware.AutoInstall;
                            softwareItem.CC = printerSoftware.cc;
                            softwareItem.CompressionType = printerSoftware.CompressionType;
                            softwareItem.Description = printerSoftware.Description;
                            softwareItem.ExternalySigned = printerSoftware.ExternalySigned;
                            softwareItem.FileSize = printerSoftware.FileSize;
                            softwareItem.FriendlyName = "";
                            softwareItem.FtpURL = printerSoftware.FtpURL;
                            softwareItem.Function = printerSoftware.Function;
                            softwareItem.HelpURL = printerSoftware.HelpURL;
                            softwareItem.Identifier = printerSoftware.Identifier;
                            softwareItem.IdentifierType = printerSoftware.IdentifierType;
                            softwareItem.InstallCmd = printerSoftware.InstallCmd;
                            softwareItem.LC = printerSoftware.lc;
                            softwareItem.LegacyOsId = printerSoftware.LegacyOsId;
                            softwareItem.MinVersion = printerSoftware.MinVersion;
                            softwareItem.ModelName = printerSoftware.ModelName;
                            softwareItem.OldVersion = "";
                            softwareItem.OSDetail = printerSoftware.OSDetail;
                            softwareItem.PID = "";
                            softwareItem.ProductNumber = printerSoftware.ProductNumber;
                            softwareItem.SilentInstallCmd = printerSoftware.SilentInstallCmd;
                            softwareItem.SoarSoftwareSubType = printerSoftware.SoarSoftwareSubType;
                            softwareItem.SoarSoftwareType = printerSoftware.SoarSoftwareType;
                            softwareItem.SoftwareId = printerSoftware.SoftwareId;
                            // Nothing else in this method sets Status before the "not installed"
                            // count at the end, so that count depends on SetStatus below filling
                            // it in.
                            softwareItem.Status = "";
                            softwareItem.Title = printerSoftware.Title;
                            softwareItem.Type = printerSoftware.Type;
                            softwareItem.UpgradeCode = printerSoftware.Identifier;
                            softwareItem.Version = printerSoftware.Version;
                            softwareItem.VersionAsText = printerSoftware.VersionAsText;
                            scanResultResp.Add(softwareItem);
                        }
                        // Distinct uses SwlsObject.Equals and GetHashCode, which look only at
                        // base-class fields. Entries that differ only in SUDFPrinterUpdate fields
                        // such as InstallCmd or FileSize therefore count as duplicates, and the
                        // first one is kept.
                        List<SwlsObject> distinctResult = scanResultResp.Distinct().ToList();

                        List<SwlsObject> filteredScan = this.FilterResult(distinctResult);

                        PrinterUpdateDetector detector = new PrinterUpdateDetector();
                        // Status is assigned before the cancellation check, so a cancel that
                        // arrives during SetStatus still discards the whole list.
                        detector.SetStatus(filteredScan, printerParams.ProductInstance);
                        // After a Cancel, scanResult stays empty and StartDetect returns an empty
                        // list.
                        if (!_isCancelled)
                        {
                            foreach (var item in filteredScan)
                            {
                                if (DebugLog.IsDebug)
                                {
                                    DebugLog.LogDebugMessage("[Update]Detect result " + item.Title, DebugLog.IndentType.None);
                                }
                                if (DebugLog.IsDebug)
                                {
                                    DebugLog.LogDebugMessage("[Update]GUID= " + item.SoftwareId, DebugLog.IndentType.None);
                                }
                                if (DebugLog.IsDebug)
                                {
                                    DebugLog.LogDebugMessage("[Update]Status= " + item.Status, DebugLog.IndentType.None);
                                }
                                scanResult.Add(item);
                            }
                        }
                    }
                    else
                    {
                        // Reached both when the file gave no object and when it has no
                        // PrinterUpdates; the empty list is still returned and reported through
                        // RunCompleted.
                        exception = new Exception("Update content is empty.");
                    }
                }
                else
                {
                    exception = new Exception("Detect SUDF update param error.");
                }
            }
            catch (Exception ex)
            {
                // Any exception from the try block, including the mapping or the detector, is
                // recorded as "U_8:" plus its message and wrapped, so the completion event carries
                // the original as InnerException.
                Session.Instance.Error.Add(string.Format("U_8:{0}", ex.Message));
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Detection SUDF updates failed: " + ex.Message, DebugLog.IndentType.None);
                }
                exception = new Exception("Detection SUDF updates failed.", ex);
            }

            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("[Update]Error in detect SUDF update task is " + (exception == null ? "none" : exception.Message), DebugLog.IndentType.None);
            }
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("[Update]Detect SUDF update task finished", DebugLog.IndentType.None);
            }
            // Cleared before the final events, so a Cancel made from one of these handlers has no
            // effect.
            _isRunning = false;

            ReportProgressChanged("End detect SUDF updates.", 100);
            // Every item added is a SUDFPrinterUpdate, so the cast holds. Only items whose Status
            // is exactly "not installed" are counted, and the count is stored as text, "0" after a
            // failed run.
            List<IScanResult> unInstall = scanResult.FindAll(o => ((SUDFPrinterUpdate)o).Status == "not installed") ?? new List<IScanResult>();
            Session.Instance.UpdCount = unInstall.Count.ToString();
            // Skipped after a cancel because Cancel has already raised RunCompleted with the
            // cancelled flag.
            if (!_isCancelled)
            {
                var completedEventArgs = new ScanCompletedEventArgs(exception, _isCancelled, scanResult);
                RunCompleted?.Invoke(this, completedEventArgs);
            }
            return scanResult;
        }

        /// <summary>
        /// Run detect task.
        /// </summary>
        /// <param name="scanParams">Detect task params.</param>
        public void Run(IParams scanParams)
        {
            // The returned list is discarded, so callers that use Run get the results only through
            // RunCompleted.
            StartDetect(scanParams);
        }

        /// <summary>
        /// Report progress changed.
        /// </summary>
        /// <param name="details">State information.</param>
        /// <param name="progressPercentage">Percentage.</param>
        private void ReportProgressChanged(string details, int progressPercentage)
        {
            var progressChangedEventArgs = new ScanProgressChangedEventArgs(details, progressPercentage, null);
            RunProgressChanged?.Invoke(this, progressChangedEventArgs);
        }

        /// <summary>
        /// Filter result from SWLS and remove the same items.
        /// </summary>
        /// <param name="scanResult">OnlineUpdate check result.</param>
        /// <returns>Filter result.</returns>
        private List<SwlsObject> FilterResult(List<SwlsObject> scanResult)
        {
            // Sorts by Title ascending and, within one title, by Version descending (b is compared
            // with a), so the newest entry comes first. For example, "1.10" sorts before "1.2"
            // because Version compares each component as a number.
            scanResult.Sort((a, b) =>
            {
                if (a.Title != b.Title)
                {
                    return string.Compare(a.Title, b.Title);
                }
                else
                {
                    try
                    {
                        // Version needs at least a numeric major.minor; a value like "3", "abc" or
                        // null throws, the comparer returns 0 and the relative order of those
                        // items is left to the sort.
                        Version oldVersion = new Version(a.Version);
                        Version newVersion = new Version(b.Version);
                        return newVersion.CompareTo(oldVersion);
                    }
                    catch (Exception ex)
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("Exception when compare version: " + ex.Message, DebugLog.IndentType.None);
                        }

                        return 0;
                    }
                }
            });

            // Walks the sorted list and keeps an item only if no kept item has the same Title,
            // which keeps the highest version of each title. For "Driver" at 2.0 and 1.5, only 2.0
            // survives and 1.5 is logged as removed.
            List<SwlsObject> tmpFilteredList = new List<SwlsObject> { };
            foreach (SwlsObject item in scanResult)
            {
                List<SwlsObject> tmpFilteredItems = new List<SwlsObject> { };
                foreach (SwlsObject tmpFilteredItem in tmpFilteredList)
                {
                    if (tmpFilteredItem.Title == item.Title)
                    {
                        tmpFilteredItems.Add(tmpFilteredItem);
                    }
                }
                if (tmpFilteredItems.Count == 0)
                {
                    tmpFilteredList.Add(item);
                }
                else
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Update has been removed: " + item.Title, DebugLog.IndentType.None);
                    }
                }
            }

            return tmpFilteredList;
        }
    }
}
