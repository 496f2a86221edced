/*
 * Fetches the printer's update list through the GetPrinterUpdates web call and saves the raw JSON
 * response as the file that DetectPrinterUpdateTask later reads. Run builds
 * GetPrinterUpdatesParams from PrinterParams and uses its key both for the call and for the file
 * name. It copies the call's time, result and error texts into Session.Instance and saves only a
 * non-empty response that has no fault items. RunCompleted carries the raw response string unless
 * Cancel has already raised it.
 */
using System;
using IXVEVO.SUDFClient.Common;
using IXVEVO.SSF.Common;
using IXVEVO.SUDFClient.Model;
using IXVEVO.SUDFClient.ScanParams;
using IXVEVO.SUDFClient.Report;
using SerializeUtil = IXVEVO.SupportFramework.Service.Utilities.SerializeUtils;
using System.Web.Script.Serialization;
using System.Linq;

namespace IXVEVO.SUDFClient.Task
{
    internal class DownloadPrinterUpdateTask : ITask
    {
        /// <summary>
        /// Download Task completed event.
        /// </summary>
        public event EventHandler<ScanCompletedEventArgs> RunCompleted;
        /// <summary>
        /// Download Task progress changed event.
        /// </summary>
        public event EventHandler<ScanProgressChangedEventArgs> RunProgressChanged;

        /// <summary>
        /// SUDF Download task running flag.
        /// </summary>
        private bool _isRunning;

        /// <summary>
        /// SUDF download task cancelled flag.
        /// </summary>
        private bool _isCancelled;

        /// <summary>
        /// Cancel SUDF download task.
        /// </summary>
        public void Cancel()
        {
            // Works the same way as the detect task's Cancel: it raises RunCompleted once with a
            // null result, and Run then skips saving and its own completion event.
            if (_isRunning && !_isCancelled)
            {
                
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("[Info]Cancel printer update download task.", DebugLog.IndentType.None);
                }
                _isCancelled = true;
                var cancelEventArgs = new ScanCompletedEventArgs(null, _isCancelled, null);
                RunCompleted?.Invoke(this, cancelEventArgs);
            }
        }

        /// <summary>
        /// Run download task.
        /// </summary>
        /// <param name="sudfParams">Download task params.</param>
        public void Run(IParams sudfParams)
        {
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("**********Download printer update task starts to run.**********", DebugLog.IndentType.None);
            }
            _isRunning = true;
            Exception exception = null;
            PrinterParams printerParams = sudfParams as PrinterParams;
            // Stays empty when the argument is not PrinterParams; that path sets no exception, so
            // RunCompleted reports no error together with an empty response.
            string response = string.Empty;
            ReportProgressChanged("Start download SUDF update files.", 0);
            try
            {
                if (printerParams != null)
                {
                    // Must match the construction in DetectPrinterUpdateTask.StartDetect, because
                    // both derive the same file name from GetKey.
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
                        ignoreLocale = false
                    };

                    string key = responseParam.GetKey();
                    int time = 0;
                    string err="";
                    // The key goes along with the parameters; the call returns the response text
                    // and outputs a time value and an error text, which are stored below as
                    // UpdTime and UpdRes.
                    response = WebUtil.CallWebAPI(responseParam, "GetPrinterUpdates", key, out time, out err);

                    // Every entry in WebUtil.ErrorList is copied into the session error list with
                    // the "U_8:" prefix.
                    foreach (string item in WebUtil.ErrorList)
                    {
                        Session.Instance.Error.Add(string.Format("U_8:{0}", item));
                    }
                    Session.Instance.UpdTime = time.ToString();
                    Session.Instance.UpdRes = err;
                    // Deserialized before the empty check, so a failure here lands in the catch
                    // block.
                    GetPrinterUpdatesResponse resp = SerializeUtil.Deserialize<GetPrinterUpdatesResponse>(response);
                    ReportProgressChanged("Start Save SUDF files.", 50);
                    // This is the only case that sets an exception outside the catch block; fault
                    // items and save failures are recorded only as session codes.
                    if (string.IsNullOrEmpty(response))
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("[Exception]The web service returns null.", DebugLog.IndentType.None);
                        }
                        exception = new Exception("The web service returns null.");
                    }
                    else if (resp != null && resp.FaultItemList != null && resp.FaultItemList.Count > 0)
                    {
                        // Overwrites the result text from CallWebAPI; nothing is saved in this
                        // case, so the detect task keeps reading any earlier file.
                        Session.Instance.UpdRes = "6";
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("[Exception]The web service returns error below:", DebugLog.IndentType.None);
                        }
                        string totalError = string.Empty;
                        foreach (var item in resp.FaultItemList)
                        {
                            // Faults are joined without separators; for example, codes 10 and 20
                            // for fields x and y give "10(x)20(y)".
                            totalError += string.Format("{0}({1})", item.ReturnCode, item.FieldName);
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("[Exception]" + item.ToString(), DebugLog.IndentType.None);
                            }
                        }
                        Session.Instance.Error.Add(string.Format("U_7:{0}", totalError));
                    }
                    else
                    {
                        // UpdRec is set only when the response lists updates, so otherwise it
                        // keeps its earlier value.
                        if(resp.PrinterUpdates!= null)
                        {
                            Session.Instance.UpdRec = resp.PrinterUpdates.Count.ToString();
                        }
                        // The same 8-hex-digit prefix plus "UpdatesMeta.json" that the detect task
                        // loads.
                        string outputFileName = SharedCommon.ToGuid(responseParam.GetKey()).ToString("n").Substring(0, 8) + "UpdatesMeta.json";
                        // The response text is saved as received, not re-serialized; saving is
                        // skipped after a cancel, and a failed save adds U_6 but leaves exception
                        // null.
                        if (!_isCancelled && !FileHelper.SaveFile(response, SharedCommon.ProgramDataDeviceDirectory, outputFileName))
                        {
                            Session.Instance.Error.Add("U_6");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Download printer update failed: " + ex.Message, DebugLog.IndentType.None);
                }
                // Uses the same "U_8:" prefix as the web call errors above.
                Session.Instance.Error.Add(string.Format("U_8:{0}", ex.Message));
                exception = new Exception("Download printer update failed.", ex);
            }

            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("[Info]Error in download printer update task is " + (exception == null ? "none" : exception.Message), DebugLog.IndentType.None);
            }
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("[Info]Download printer update task finished.", DebugLog.IndentType.None);
            }
            // Cleared before the final events, so a Cancel from one of those handlers does
            // nothing.
            _isRunning = false;
            ReportProgressChanged("End download SUDF update files.", 100);
            // Skipped after a cancel because Cancel has already raised RunCompleted.
            if (!_isCancelled)
            {
                var completedEventArgs = new ScanCompletedEventArgs(exception, _isCancelled, response);
                RunCompleted?.Invoke(this, completedEventArgs);
            }
        }


        /// <summary>
        /// Report progress changed.
        /// </summary>
        /// <param name="details">State information.</param>
        /// <param name="progressPercentage">Percentage.</param>
        private void ReportProgressChanged(string details, int progressPercentage)
        {
            // The progress event carries no user state.
            var progressChangedEventArgs = new ScanProgressChangedEventArgs(details, progressPercentage, null);
            if (RunProgressChanged != null)
            {
                RunProgressChanged(this, progressChangedEventArgs);
            }
        }
    }
}
