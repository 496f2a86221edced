/*
 * Runs one diagnostic pass over the current printer as three independent tasks: a Windows update
 * check, a driver update check, and a printer status check that may attempt an offline fix and
 * then reads the automatic firmware update setting. ResetInternalData builds the tasks without
 * starting them, and RunScan starts all three through UpdateStatus and blocks until they end. Each
 * task stores its outcome in a property and, in a finally block, reports a value and a count to
 * CommonUtils.ReportingAgent, so a result is reported even when the check throws. The tasks share
 * CommonUtils.CurrentPrinterDevice, whose Status and firmware setting the status task updates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;

using IXVEVO.SupportFramework.Common.DORDALIOIssues;
using IXVEVO.SupportFramework.Common.Utilities;
using IXVEVO.SSF.Common;

using ObvoFen.TestHelper.Testing;

namespace ObvoFen.Models
{
    internal class PrinterOfflineDiag
    {
        #region Member Variables

        /// <summary>
        /// Unstarted tasks for the next scan. A Task can be started only once, so ResetInternalData
        /// has to rebuild this list before each RunScan after the first; starting a used task
        /// throws, which UpdateStatus catches and logs.
        /// </summary>
        private List<Task> updateTasks;

        #endregion Member Variables

        #region Properties

        /// <summary>
        /// These four results keep their last values across resets; each task assigns only its own
        /// property.
        /// </summary>
        internal EPrinterStatus PrinterStatus { get; set; } = EPrinterStatus.NotDetected;

        internal EAutoFirmwareUpdateStatus AutomaticFirmwareUpdateStatus { get; set; } = EAutoFirmwareUpdateStatus.NotDetected;

        internal EPrinterDriverStatus PrinterDriverStatus { get; set; } = EPrinterDriverStatus.NotDetected;

        internal EWindowsUpdateStatus WindowsUpdateStatus { get; set; } = EWindowsUpdateStatus.NotDetected;

        #endregion Properties

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="PrinterOfflineDiag"/> class.
        /// </summary>
        internal PrinterOfflineDiag()
        {
            this.ResetInternalData();
        }

        #endregion Constructor

        #region Public Methods

        /// <summary>
        /// Replaces the task list with three new unstarted tasks in a fixed order, each tied to
        /// CommonUtils.CancellationToken. Nothing runs until UpdateStatus starts them, and the
        /// constructor calls this so a new instance is ready for its first scan.
        /// </summary>
        internal void ResetInternalData()
        {
            try
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("PrinterOfflineDiag inititalization");
                }

                this.updateTasks = new List<Task>();
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception creating Task list" + ex.Message);
                }
            }

            Action action = () =>
            {
                try
                {
                    // Clearing first means a throwing status call reports NotDetected instead of
                    // the value left by an earlier scan of this instance.
                    this.WindowsUpdateStatus = EWindowsUpdateStatus.NotDetected;

                    this.WindowsUpdateStatus = WindowsUpdateCheck.GetWindowsUpdateStatus();
                }
                catch (Exception ex)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Exception GetWindowsUpdateStatus() => " + ex.Message);
                    }
                }
                finally
                {
                    // Runs whether or not the check threw, so every scan reports a value; only the
                    // three listed statuses add a count.
                    CommonUtils.ReportingAgent.AddTrackingValue(DataReportPropertyTrackIndex.WindowsUpdateStatusValue, this.WindowsUpdateStatus.ToString());

                    switch (this.WindowsUpdateStatus)
                    {
                        case EWindowsUpdateStatus.NotDetected:
                            CommonUtils.ReportingAgent.AddTrackingCount(DataReportPropertyTrackIndex.WindowsUpdateStatusNotDetectedCount, false);
                            break;

                        case EWindowsUpdateStatus.NotUpdated:
                            CommonUtils.ReportingAgent.AddTrackingCount(DataReportPropertyTrackIndex.WindowsUpdateStatusNotUpdatedCount, false);
                            break;

                        case EWindowsUpdateStatus.Updated:
                            CommonUtils.ReportingAgent.AddTrackingCount(DataReportPropertyTrackIndex.WindowsUpdateStatusUpdatedCount, false);
                            break;
                    }
                }
            };

            // Created but not started: the lambda captures this instance and runs only when
            // UpdateStatus starts it.
            this.updateTasks.Add(new Task(action, CommonUtils.CancellationToken));

            action = () =>
            {
                try
                {
                    // Same reset as the Windows update task, so a failed driver check reports
                    // NotDetected.
                    this.PrinterDriverStatus = EPrinterDriverStatus.NotDetected;

                    // Can block for up to 1 minute 30 seconds inside
                    // PrinterUpdateCheck.HasPendingUpdates.
                    this.PrinterDriverStatus = PrinterUpdateCheck.GetPrinterDriverStatus(CommonUtils.CurrentPrinterDevice);
                }
                catch (Exception ex)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Exception GetPrinterDriverStatus() => " + ex.Message);
                    }
                }
                finally
                {
                    CommonUtils.ReportingAgent.AddTrackingValue(DataReportPropertyTrackIndex.PrinterDriverStatusValue, this.PrinterDriverStatus.ToString());

                    switch (this.PrinterDriverStatus)
                    {
                        case EPrinterDriverStatus.NotDetected:
                            CommonUtils.ReportingAgent.AddTrackingCount(DataReportPropertyTrackIndex.PrinterDriverStatusNotDetectedCount, false);
                            break;

                        case EPrinterDriverStatus.NotUpdated:
                            CommonUtils.ReportingAgent.AddTrackingCount(DataReportPropertyTrackIndex.PrinterDriverStatusNotUpdatedCount, false);
                            break;

                        case EPrinterDriverStatus.Updated:
                            CommonUtils.ReportingAgent.AddTrackingCount(DataReportPropertyTrackIndex.PrinterDriverStatusUpdatedCount, false);
                            break;
                    }
                }
            };

            this.updateTasks.Add(new Task(action, CommonUtils.CancellationToken));

            action = () =>
            {
                // Locals rather than the properties, so a throw before the first check leaves
                // NotDetected and an empty first status for the finally block to report.
                var printerStatus = EPrinterStatus.NotDetected;
                var firstDetectedPrinterStatus = string.Empty;

                try
                {
                    // With test mode on and the offline flag set, the real check and fix are
                    // skipped and Offline is reported as both the first and the final status.
                    if (!Test.TestEnabled ||
                        !Test.ForcePrinterStatusToBeOffline)
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("Start running mPSDR Offline diagnostic.");
                        }

                        printerStatus = PSDRHandler.CheckPrinterStatus(CommonUtils.CurrentPrinterDevice.QueueName,
                                                                            CommonUtils.CurrentPrinterDevice.FullSerialNumber);

                        // Records the status before any fix; for example a check returning Offline
                        // and a fix returning Online reports "Offline" as first status but counts
                        // Online.
                        firstDetectedPrinterStatus = printerStatus.ToString();

                        if (printerStatus == EPrinterStatus.Online)
                        {
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("mPSDR Offline diagnostic found no issues.");
                            }
                        }
                        else
                        {
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("mPSDR Offline diagnostic has found issues.");
                            }

                            // The fix result replaces the checked status and is what the counts,
                            // the shared device and PrinterStatus receive.
                            printerStatus = PSDRHandler.FixOfflineIssue(CommonUtils.CurrentPrinterDevice.QueueName,
                                                                             CommonUtils.CurrentPrinterDevice.FullSerialNumber,
                                                                             3);

                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("mPSDR issues" + (printerStatus == EPrinterStatus.Online ? "" : " not ") + " fixed.");
                            }
                        }
                    }
                    else
                    {
                        printerStatus = EPrinterStatus.Offline;
                        firstDetectedPrinterStatus = printerStatus.ToString();
                    }
                }
                catch (Exception ex)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Exception running mPSDR Printer Offline test => " + ex.Message);
                    }
                }
                finally
                {
                    CommonUtils.ReportingAgent.AddTrackingValue(DataReportPropertyTrackIndex.FirstDetectedPrinterStatusValue, firstDetectedPrinterStatus);

                    CommonUtils.ReportingAgent.AddTrackingValue(DataReportPropertyTrackIndex.DiagnosedPrinterProductNumberValue, CommonUtils.CurrentPrinterDevice.ProductNumber);

                    switch (printerStatus)
                    {
                        case EPrinterStatus.NotDetected:
                            CommonUtils.ReportingAgent.AddTrackingCount(DataReportPropertyTrackIndex.PrinterStatusNotDetectedCount, false);
                            break;

                        case EPrinterStatus.Offline:
                            CommonUtils.ReportingAgent.AddTrackingCount(DataReportPropertyTrackIndex.PrinterOfflineStatusDetectedCount, false);
                            break;

                        case EPrinterStatus.Online:
                            CommonUtils.ReportingAgent.AddTrackingCount(DataReportPropertyTrackIndex.PrinterOnlineStatusDetectedCount, false);
                            break;
                    }

                    // PrinterStatus must be set before the firmware check below, because
                    // CheckAutomaticFirmwareUpdateStatus only queries the printer when
                    // PrinterStatus is Online.
                    CommonUtils.CurrentPrinterDevice.Status = printerStatus;

                    this.PrinterStatus = printerStatus;

                    // Kept inside the finally block so the firmware status is read and reported
                    // even when the status check threw.
                    try
                    {
                        this.AutomaticFirmwareUpdateStatus = this.CheckAutomaticFirmwareUpdateStatus();
                    }
                    catch (Exception ex)
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("Exception getting automatic firmware update status => " + ex.Message);
                        }
                    }
                    finally
                    {
                        // If the firmware check threw, the property keeps its previous value and
                        // that value is what gets reported.
                        CommonUtils.ReportingAgent.AddTrackingValue(DataReportPropertyTrackIndex.PrinterAutomaticFirmwareValue, this.AutomaticFirmwareUpdateStatus.ToString());

                        switch (this.AutomaticFirmwareUpdateStatus)
                        {
                            case EAutoFirmwareUpdateStatus.NotDetected:
                                CommonUtils.ReportingAgent.AddTrackingCount(DataReportPropertyTrackIndex.AutomaticFirmwareUpdateStatusNotDetectedCount, false);
                                break;

                            case EAutoFirmwareUpdateStatus.Disabled:
                                CommonUtils.ReportingAgent.AddTrackingCount(DataReportPropertyTrackIndex.AutomaticFirmwareUpdateStatusNotEnabledCount, false);
                                break;

                            case EAutoFirmwareUpdateStatus.Enabled:
                                CommonUtils.ReportingAgent.AddTrackingCount(DataReportPropertyTrackIndex.AutomaticFirmwareUpdateStatusEnabledCount, false);
                                break;
                        }
                    }
                }
            };

            this.updateTasks.Add(new Task(action, CommonUtils.CancellationToken));
        }

        /// <summary>
        /// Queries the printer only when PrinterStatus is Online and stores the answer on the
        /// shared device; otherwise, or when the query throws, it returns whatever the device
        /// already holds, which may come from an earlier scan.
        /// </summary>
        private EAutoFirmwareUpdateStatus CheckAutomaticFirmwareUpdateStatus()
        {
            try
            {
                if (this.PrinterStatus == EPrinterStatus.Online)
                {
                    CommonUtils.CurrentPrinterDevice.AutomaticFirmwareUpdateStatus = EmbeddedPrinterService.GetPrinterAutomaticFirmwareUpdateStatus(CommonUtils.CurrentPrinterDevice);
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in CheckAutomaticFirmwareUpdateStatus() => " + ex.Message);
                }
            }

            return CommonUtils.CurrentPrinterDevice.AutomaticFirmwareUpdateStatus;
        }

        /// <summary>
        /// Asks the device to switch automatic firmware updates on or off and returns its result,
        /// or Error when the call throws. Only on Success is the status re-read, and that re-read
        /// reaches the printer only while PrinterStatus is Online.
        /// </summary>
        internal EAutoFirmwareStatusChangedResult EnableAutomaticFirmwareUpdate(bool enableAutomaticFirmware)
        {
            var result = EAutoFirmwareStatusChangedResult.Error;

            try
            {
                result = CommonUtils.CurrentPrinterDevice.EnableAutomaticFirmwareUpdates(enableAutomaticFirmware);
                if (result == EAutoFirmwareStatusChangedResult.Success)
                {
                    this.AutomaticFirmwareUpdateStatus = this.CheckAutomaticFirmwareUpdateStatus();
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in EnableAutomaticFirmwareUpdate() => " + ex.Message);
                }
            }

            return result;
        }

        /// <summary>
        /// Starts every task before waiting so the three checks run concurrently, then blocks the
        /// caller until all have ended.
        /// </summary>
        private void UpdateStatus()
        {
            try
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("entered updateStatus");
                }

                foreach (Task task in this.updateTasks)
                {
                    task.Start();
                }

                // If any task faults or is cancelled through CommonUtils.CancellationToken,
                // WaitAll throws; the exception is only logged and IsNewCycle keeps its value.
                Task.WaitAll(this.updateTasks.ToArray());

                // Cleared only after a pass in which every task completed.
                DataReportingCheck.IsNewCycle = false;
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in UpdateStatus(): " + ex.Message);
                }
            }

            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("exiting updateStatus");
            }
        }

        /// <summary>
        /// Entry point for a scan; call ResetInternalData first if this instance has already
        /// scanned.
        /// </summary>
        internal void RunScan()
        {
            try
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Entered RunScan");
                    DebugLog.LogDebugMessage("Updating status");
                }

                this.UpdateStatus();
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in RunScan: (" + System.IO.Directory.GetCurrentDirectory() + ") " + e.Message);
                }
            }

            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("Exiting RunScan");
            }
        }

        #endregion
    }

    #region Printer Driver check

    /// <summary>
    /// Works out whether the printer has pending updates by asking the framework service through
    /// reflection, preferring its action items and falling back to a device update query.
    /// </summary>
    internal static class PrinterUpdateCheck
    {
        #region Private methods

        /// <summary>
        /// Returns the INFO action items whose SerialNumber, read through reflection, equals the
        /// printer's SerialNumber by ordinal comparison. It returns null only when the service
        /// gives no list; otherwise it returns a list that may be empty.
        /// </summary>
        private static IList GetAllActionItems(PrinterDevice currentPrinter)
        {
            // The service object is fetched through its Instance member and passed as the target
            // of the next call.
            var instance = CommonUtils.InvokeHPFrameworkServiceInterface<object>("Instance");

            var allActionItems = CommonUtils.InvokeHPFrameworkServiceInterface<List<ActionItemBase>>("GetAllActionItems", instance: instance);

            IList driverList = null;

            if (allActionItems != null)
            {
                driverList = new List<ActionItemBase>();

                allActionItems = allActionItems.FindAll(o => o.ActionType == ActionTypeEnum.INFO);

                allActionItems.ForEach(driver =>
                {
                    var deviceSerialNumber = CommonUtils.InvokeHPFrameworkCommon<string>(@"DORDALIOIssues.ActionItemBase", "SerialNumber", null, driver);

                    // Items with a blank serial number are dropped.
                    if (!string.IsNullOrWhiteSpace(deviceSerialNumber) &&
                        deviceSerialNumber.Equals(currentPrinter.SerialNumber))
                    {
                        driverList.Add(driver);
                    }
                });
            }

            return driverList;
        }

        /// <summary>
        /// Builds a device description for the printer, wraps it in a list and asks the service for
        /// its pending updates. The first call yields the info object; each later call names a
        /// property, a value and that object, so DeviceType and VidPid are set to empty strings and
        /// Location is passed as the address.
        /// </summary>
        private static IList GetDeviceUpdateList(PrinterDevice currentPrinter)
        {
            var deviceInfo = CommonUtils.InvokeHPFrameworkCommon<object>("Devices.PrinterInfo", string.Empty);

            CommonUtils.InvokeHPFrameworkCommon<object>("Devices.PrinterInfo", "ProductNumber", currentPrinter.ProductNumber, deviceInfo);

            CommonUtils.InvokeHPFrameworkCommon<object>("Devices.PrinterInfo", "SerialNumber", currentPrinter.SerialNumber, deviceInfo);

            CommonUtils.InvokeHPFrameworkCommon<object>("Devices.PrinterInfo", "SamsungSerial", currentPrinter.SamsungSerial, deviceInfo);

            CommonUtils.InvokeHPFrameworkCommon<object>("Devices.PrinterInfo", "ProductLineCode", currentPrinter.ProductLineCode, deviceInfo);

            CommonUtils.InvokeHPFrameworkCommon<object>("Devices.PrinterInfo", "ProductName", currentPrinter.Name, deviceInfo);

            CommonUtils.InvokeHPFrameworkCommon<object>("Devices.PrinterInfo", "IpAddress", currentPrinter.Location, deviceInfo);

            CommonUtils.InvokeHPFrameworkCommon<object>("Devices.PrinterInfo", "DeviceType", string.Empty, deviceInfo);

            CommonUtils.InvokeHPFrameworkCommon<object>("Devices.PrinterInfo", "VidPid", string.Empty, deviceInfo);

            var config = CommonUtils.InvokeHPFrameworkCommon<object>("Config.Configuration", "Instance");

            var section = CommonUtils.InvokeHPFrameworkCommon<object>("Config.Configuration", "MaintainConfig", null, config);

            // Each step of this reflection chain yields null when a property is missing, so
            // md5CheckUrl ends up null rather than throwing.
            var analysisSection = section?.GetType()?.GetProperty("AnalysisSection")?.GetValue(section);

            var md5CheckUrl = analysisSection?.GetType()?.GetProperty("Md5ServiceURL")?.GetValue(analysisSection)?.ToString();

            // The list is built with the info object's runtime type, which is only known at run
            // time; a null deviceInfo throws here and HasPendingUpdates turns that into null.
            IList deviceList = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(deviceInfo.GetType()));

            deviceList.Add(deviceInfo);

            var instance = CommonUtils.InvokeHPFrameworkServiceInterface<object>("Instance");

            return CommonUtils.InvokeHPFrameworkServiceInterface<IList>("GetDeviceUpdateList", new object[] { deviceList, md5CheckUrl }, instance);
        }

        /// <summary>
        /// Returns true when at least one pending item is found, false when the list is empty, and
        /// null when the lookup throws, returns a null list, or sets no result within 1 minute 30
        /// seconds. A cancelled CommonUtils.CancellationToken makes Wait throw, and
        /// GetPrinterDriverStatus then reports NotDetected.
        /// </summary>
        private static bool? HasPendingUpdates(PrinterDevice currentPrinter)
        {
            bool? hasPendingUpdates = null;

            Task.Run(() =>
             {
                 try
                 {
                     if (DebugLog.IsDebug)
                     {
                         DebugLog.LogDebugMessage("\n---------------------Detected printer update details - Start ---------------\n", DebugLog.IndentType.None);
                     }

                     // The fallback runs only when GetAllActionItems returns null; an empty
                     // filtered list counts as no pending updates without querying the device
                     // list.
                     var pendingUpdateList = GetAllActionItems(currentPrinter) ?? GetDeviceUpdateList(currentPrinter);

                     hasPendingUpdates = pendingUpdateList.Count > 0;

                     if (DebugLog.IsDebug)
                     {
                         DebugLog.LogDebugMessage("Detected Printer Drivers count = " + pendingUpdateList.Count);

                         int i = 1;

                         // Numbers entries from 1, as "1-", "2-", and reads each field through
                         // reflection; this loop runs only in debug mode.
                         foreach (var pendingUpdate in pendingUpdateList)
                         {
                             var symptom = CommonUtils.InvokeHPFrameworkCommon<string>("Devices.DeviceActionItem", "Symptom", null, pendingUpdate);

                             var status = CommonUtils.InvokeHPFrameworkCommon<string>("Devices.DeviceActionItem", "Status", null, pendingUpdate);

                             var type = CommonUtils.InvokeHPFrameworkCommon<string>("Devices.DeviceActionItem", "SPType", null, pendingUpdate);

                             var urlResult = CommonUtils.InvokeHPFrameworkCommon<string>("Devices.DeviceActionItem", "UrlResult", null, pendingUpdate);

                             DebugLog.LogDebugMessage($"{i++}-\tTitle = {symptom}\n\tStatus = {status} | Product Number = {currentPrinter.ProductNumber} | Type = {type}\n\tUrl = {urlResult}\n\n");
                         }

                         DebugLog.LogDebugMessage($"Has pending updates = {hasPendingUpdates}\n");
                         DebugLog.LogDebugMessage("---------------------Detected printer updates detail - End ---------------");
                     }
                 }
                 catch (Exception ex)
                 {
                     if (DebugLog.IsDebug)
                     {
                         DebugLog.LogDebugMessage("Exception in HasPendingUpdates() for printer: " + currentPrinter.Name + " [" + currentPrinter.ProductNumber + "] - Exception = " + ex.Message);
                     }
                 }
             }, CommonUtils.CancellationToken).Wait(new TimeSpan(0, 1, 30));

            return hasPendingUpdates;
        }

        #endregion

        #region Interface methods

        /// <summary>
        /// Maps the pending-update answer to a status: null gives NotDetected, true gives
        /// NotUpdated and false gives Updated. In test mode a non-null ForcePrinterDriverResult is
        /// cast and returned instead, skipping the lookup.
        /// </summary>
        internal static EPrinterDriverStatus GetPrinterDriverStatus(PrinterDevice currentPrinter)
        {
            // Starts as NotDetected so an exception from the lookup returns that value.
            EPrinterDriverStatus driverResult = EPrinterDriverStatus.NotDetected;

            try
            {
                if (Test.TestEnabled &&
                    Test.ForcePrinterDriverResult != null)
                {
                    driverResult = (EPrinterDriverStatus)Test.ForcePrinterDriverResult;
                }
                else
                {
                    var hasPendingUpdates = HasPendingUpdates(currentPrinter);

                    if (hasPendingUpdates == null)
                    {
                        driverResult = EPrinterDriverStatus.NotDetected;
                    }
                    else if (hasPendingUpdates == true)
                    {
                        driverResult = EPrinterDriverStatus.NotUpdated;
                    }
                    else
                    {
                        driverResult = EPrinterDriverStatus.Updated;
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception PrinterUpdateCheck.HasPendingUpdates() => " + ex.Message);
                }
            }

            return driverResult;
        }
        #endregion
    }
    #endregion
}
