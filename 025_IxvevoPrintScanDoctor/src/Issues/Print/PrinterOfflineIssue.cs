/*
 * Diagnoses and repairs a print queue that shows as offline. Diagnose reads the queue's current
 * port, status and attributes into DiagnosticsData, then records up to five problems: a port that
 * differs from the matching port, the "use printer offline" attribute, an offline status bit, a
 * missing IPv6 neighbour entry, and a failed connection check. The private flags and
 * matchingPortName set there are what Fix acts on, so Fix must run on the same instance after
 * Diagnose. Fix applies the repairs in order, re-reading the offline status after each one, and
 * tries WSD discovery only if the queue is still offline. It then reads the queue again into the
 * final* snapshot.
 */
using Ixvevo.PrintScanDoctor.Enums;
using Ixvevo.PrintScanDoctor.Issues.Print;
using Ixvevo.PrintScanDoctor.Issues.Shared;
using Ixvevo.PrintScanDoctor.Issues.Utils;
using System;

namespace Ixvevo.PrintScanDoctor.Issues.Print
{
    /// <summary>
    /// Holds per-run state: each flag is set by Diagnose and read by Fix.
    /// </summary>
    class PrinterOfflineIssue : Issue
    {
        private DiagnosticsData diagnosticsData;
        private bool foundPortMismatch;
        private bool isPrinterStatusOffline;
        private bool isPrinterAttributeOffline;
        private bool isGroupKeyFailure;
        /// <summary>
        /// Starts true and is cleared only when the connection check in Diagnose fails.
        /// </summary>
        private bool isPrinterReachable = true;
        private bool isUsbQueue = false;
        /// <summary>
        /// Stays empty when no matching port is found, which Diagnose treats as a mismatch unless
        /// the link-local case applies.
        /// </summary>
        private string matchingPortName = string.Empty;
        private readonly DeviceDiscoveryUtil discoveryUtil = new DeviceDiscoveryUtil();

        public PrinterOfflineIssue(DiagnosticsData diagnosticsData, TestId testID)
        {
            this.testID = testID;
            this.diagnosticsData = diagnosticsData;
        }

        /// <summary>
        /// Tests the Offline bit by masking, so other status bits do not matter; a status with
        /// Offline plus any other bit set still matches. When printQueueInfo is passed, the ??
        /// short-circuits and no fresh read happens, which is why Fix can pass a null queue.
        /// </summary>
        private bool IsPrintQueueOffline(PrintQueue queueData, PrintQueueInfo printQueueInfo = null)
        {
            bool isQueueOffline = false;
            printQueueInfo = printQueueInfo ?? PrintUtil.GetPrintQueueInfo(queueData?.QueueName);
            if ((printQueueInfo.status & (int)PrinterQueueStatus.Offline) == (int)PrinterQueueStatus.Offline)
            {
                isQueueOffline = true;
            }
            return isQueueOffline;
        }

        /// <summary>
        /// Flags a missing IPv6 neighbour entry only for two port shapes: a port equal to the
        /// offline-fix port whose name contains "IP6_" (case-sensitive), or a "wsd-" port (any
        /// case) whose address is link-local fe80::. Both the IP address and the port name must be
        /// non-empty.
        /// </summary>
        private bool CheckGropupKeyFailure(PrintQueue queueData)
        {
            bool isQueueOffline = false;
            if (!string.IsNullOrEmpty(queueData.IpAddress) && !string.IsNullOrEmpty(queueData.PortName))
            {
                if ((queueData.PortName == queueData.PrinterOfflineFixPortName && queueData.PortName.Contains("IP6_")) || (queueData.PortName.ToLower().StartsWith("wsd-") && queueData.IpAddress.ToLower().Contains("fe80::")))
                {
                    if (!CommonUtil.IsIpv6ExistingInNDPTable(queueData.IpAddress))
                    {
                        isGroupKeyFailure = true;
                        isQueueOffline = true;
                    }
                }
            }
            return isQueueOffline;
        }
        public override PsdrDiagnoseInfo Diagnose()
        {
            LoggerUtil.LogEntry('<');
            PrintQueue queueData = diagnosticsData.PrintQueueData;
            SetDiagnoseResult(DiagnoseResult.NoProblemFound);
            // USB queues are later exempt from the offline-attribute check and from WSD
            // rediscovery.
            isUsbQueue = queueData.QueueCreationTimePortName.ToUpper().StartsWith("USB");
            PrintQueueInfo printQueueInfo = PrintUtil.GetPrintQueueInfo(diagnosticsData.PrintQueueData.QueueName);
            
            // Overwrites the cached port and IP with live values, so every later check compares
            // against the port the spooler currently uses.
            diagnosticsData.PrintQueueData.PortName = printQueueInfo.portName;
            diagnosticsData.InitialPort = printQueueInfo.portName;
            diagnosticsData.PrintQueueData.IpAddress = PortUtil.ReadPrinterPortIpAddress(printQueueInfo.portName);
            // Status is stored as uppercase hex, so a status of 128 becomes "80".
            diagnosticsData.PrintSubSystem.printerState = printQueueInfo.status.ToString("X");
            diagnosticsData.PrintQueueData.printQueueStatus = printQueueInfo.status.ToString("X");
            diagnosticsData.PrintQueueData.PrinterOfflineFixPortName = printQueueInfo.printerOfflineFixPortName;
            diagnosticsData.PrintQueueData.PrinterOfflineFixPortIPAddress = PortUtil.ReadPrinterPortIpAddress(printQueueInfo.printerOfflineFixPortName);
            
            UpdateEnsureSpoolerRunningDiagnoseResult(diagnosticsData);
            // When collecting data threw, the method returns without running any checks, leaving
            // only the spooler result.
            if (diagnosticsData.diagnosticDataException != null)
            {
                return diagnoseInfo;
            }

            // Queues on the IPP class driver are skipped (case-insensitive match) and keep
            // NoProblemFound.
            if (!string.IsNullOrEmpty(printQueueInfo.driverName) && printQueueInfo.driverName.ToLower().Equals("microsoft ipp class driver"))
            {
                return diagnoseInfo;
            }

            try
            {
                string queuePortName = queueData.PortName;

                // A null result is turned into "" so the Equals call below cannot fail.
                matchingPortName = PortUtil.FindMatchingPrinterPort(diagnosticsData) ?? "";
                if (!matchingPortName.Equals(queuePortName, StringComparison.OrdinalIgnoreCase))
                {
                    // An "IP_" port (case-sensitive) with a fe80:: address and no matching port is
                    // accepted as is; for example, no match for "IP_fe80::1" is not reported as a
                    // mismatch.
                    if (string.IsNullOrEmpty(matchingPortName) && queuePortName.StartsWith("IP_") && queuePortName.ToLower().Contains("fe80::"))
                    {
                        SetDiagnoseResult(DiagnoseResult.NoProblemFound);
                    }
                    else
                    {
                        string messageToAdd = Messages.ProblemMessages[DetectedProblemId.PortMismatchDetected] + " (Result: Current Port [" + queuePortName + "] Matching Port [" + matchingPortName + "])";
                        UpdateDiagnoseResultInfo(DetectedProblemId.PortMismatchDetected, messageToAdd);
                        diagnosticsData.PrintSubSystem.foundPortMismatch = "true";
                        foundPortMismatch = true;
                    }
                }

                LoggerUtil.LogInfo(string.Format("Get printer attributes {0}", printQueueInfo.attributes));
                // Only a non-USB queue with the UsePrinterOffline attribute bit set is flagged.
                if (((printQueueInfo.attributes & (int)Enums.PrinterAttribute.UsePrinterOffline) == (int)Enums.PrinterAttribute.UsePrinterOffline) && !isUsbQueue)
                {
                    isPrinterAttributeOffline = true;
                    UpdateDiagnoseResultInfo(DetectedProblemId.UsePrinterOfflineChecked, null);
                }
                // Flags are written into DiagnosticsData as lowercase "true"/"false" strings.
                diagnosticsData.PrintSubSystem.isPrinterAttributeOffline = isPrinterAttributeOffline.ToString().ToLower();

                LoggerUtil.LogInfo("Get printer status "+ printQueueInfo.status.ToString("X"));
                if (IsPrintQueueOffline(queueData, printQueueInfo))
                {
                    isPrinterStatusOffline = true;
                    UpdateDiagnoseResultInfo(DetectedProblemId.PrinterStateOffline, null);
                    LoggerUtil.LogInfo("===========> Printer is in offline state.");
                }
                diagnosticsData.PrintSubSystem.isPrinterStatusOffline = isPrinterStatusOffline.ToString().ToLower();

                if (CheckGropupKeyFailure(queueData))
                {
                    isGroupKeyFailure = true;
                    UpdateDiagnoseResultInfo(DetectedProblemId.GroupKeyFailure, null);
                }
                
                // The connection is checked against the matching port, which may be empty here.
                if (!PortUtil.CheckPrinterConnection(diagnosticsData, matchingPortName))
                {
                    isPrinterReachable = false;
                    UpdateDiagnoseResultInfo(DetectedProblemId.PrinterConnectionProblem, null);
                }
                diagnosticsData.PrintQueueData.pingStatus = isPrinterReachable.ToString().ToLower();
                LoggerUtil.LogInfo(string.Format("==========> Check printer connection. isPrinterReachable = {0}", isPrinterReachable));
            }
            catch(Exception e)
            {
                SetDiagnoseFailed(e);
            }     
            LoggerUtil.LogExit('>');
            return diagnoseInfo;
        }

        /// <summary>
        /// Sets the result to Success first; each UpdateFixResultInfo call then records how that
        /// action went.
        /// </summary>
        public override PsdrFixInfo Fix()
        {
            LoggerUtil.LogEntry('<');
            PrintQueue queueData = diagnosticsData.PrintQueueData;
            bool portStatus = false;
            SetFixResult(FixResult.Success);
            UpdateEnsureSpoolerRunningFixResult(diagnosticsData);
            EnsureDeviceNodeisEnabled(diagnosticsData);
            UpdateDeviceNodeEnabledResult(diagnosticsData);
            try
            {
                // If the matching port has gone since Diagnose, clearing it makes the reassignment
                // below skip.
                if (!PrintUtil.CheckPortExists(matchingPortName))
                {
                    matchingPortName = "";
                }

                if (foundPortMismatch && !string.IsNullOrEmpty(matchingPortName))
                {
                    bool isFixAssignMatchingPrinterPort = PortUtil.SetPrinterPort(queueData, matchingPortName);
                    string fixAssignMatchingPort = (">>" + queueData.PortName + ">>" + matchingPortName).Replace('.', '-');
                    diagnosticsData.UpdatePortData(matchingPortName);
                    diagnosticsData.finalPrintQueueData.PortName = matchingPortName;
                    UpdateFixResultInfo(isFixAssignMatchingPrinterPort, DetectedProblemId.PortMismatchDetected, FixActionId.AssignMatchingPrinterPort, fixAssignMatchingPort);
                    // Stores the inverse of success: "false" means the mismatch is gone.
                    diagnosticsData.finalPrintSubSystem.foundPortMismatch = (!isFixAssignMatchingPrinterPort).ToString().ToLower();
                    // Re-reads the live status so the later steps see whether the port change
                    // brought the queue online.
                    isPrinterStatusOffline = IsPrintQueueOffline(queueData);
                }

                if (isPrinterAttributeOffline && !isUsbQueue)
                {
                    portStatus = PrintUtil.SetPrinterStateOnline(queueData.QueueName);
                    UpdateFixResultInfo(portStatus, DetectedProblemId.UsePrinterOfflineChecked, FixActionId.UncheckUsePrinterOffline);
                    diagnosticsData.finalPrintSubSystem.isPrinterAttributeOffline = (!portStatus).ToString().ToLower();
                    isPrinterStatusOffline = IsPrintQueueOffline(queueData);
                }

                if (isGroupKeyFailure)
                {
                    CommonUtil.CheckAndAddIpv6DetailsToNDPTable(queueData.IpAddress, this, diagnosticsData);
                    // The status read on the next line comes 5000 ms after the neighbour-table
                    // update.
                    CommonUtil.AddDelay(5000);
                    isPrinterStatusOffline = IsPrintQueueOffline(queueData);
                }

                // Discovery runs only while the queue still reads offline after the earlier steps,
                // and never for USB queues.
                if (isPrinterStatusOffline)
                {
                    Device matchingDevice = null;
                    if (!isUsbQueue)
                    {
                        matchingDevice = discoveryUtil.DiscoverMatchingWsdDevice(diagnosticsData);
                        if (matchingDevice != null)
                        {
                            isPrinterReachable = true;
                            PortUtil.CreateAndAssignPort(this, matchingDevice, diagnosticsData);
                        }
                    }
                }

                // Reads the queue again so the connection check and the final snapshot reflect
                // whatever port the steps above left assigned.
                PrintQueueInfo printQueueInfo = PrintUtil.GetPrintQueueInfo(diagnosticsData.PrintQueueData.QueueName);
                if (!PortUtil.CheckPrinterConnection(diagnosticsData, printQueueInfo.portName))
                {
                    // A failed check is recorded as a failed PingDevice action against
                    // PrinterConnectionProblem.
                    UpdateFixResultInfo(false, DetectedProblemId.PrinterConnectionProblem, FixActionId.PingDevice);
                }
                // While no attempted action has been recorded, the run is reported as NotStarted
                // with no problem found.
                if(fixInfo.AttemptedFixActionList == null)
                {
                    SetDiagnoseResult(DiagnoseResult.NoProblemFound);
                    fixInfo.Result = FixResult.NotStarted;
                }

                diagnosticsData.finalPrintQueueData.PortName = printQueueInfo.portName;
                diagnosticsData.finalPrintQueueData.IpAddress = PortUtil.ReadPrinterPortIpAddress(printQueueInfo.portName);
                // A ping is sent only when the final port yields an IP address; otherwise
                // pingStatus is left unchanged.
                if (!string.IsNullOrEmpty(diagnosticsData.finalPrintQueueData.IpAddress))
                {
                    diagnosticsData.finalPrintQueueData.pingStatus = HttpUtil.Ping(diagnosticsData.finalPrintQueueData.IpAddress).ToString().ToLower();
                }

                diagnosticsData.finalPrintSubSystem.printerState = printQueueInfo.status.ToString("X");
                diagnosticsData.finalPrintQueueData.printQueueStatus = printQueueInfo.status.ToString("X");
                // Passes null for the queue because the info was already read, so no second lookup
                // happens.
                diagnosticsData.finalPrintSubSystem.isPrinterStatusOffline = IsPrintQueueOffline(null, printQueueInfo).ToString().ToLower();
                diagnosticsData.finalPrintQueueData.PrinterOfflineFixPortName = printQueueInfo.printerOfflineFixPortName;
                diagnosticsData.finalPrintQueueData.PrinterOfflineFixPortIPAddress = PortUtil.ReadPrinterPortIpAddress(printQueueInfo.printerOfflineFixPortName);
            }
            catch (Exception e)
            {
                SetFixFailed(e);
            }            
            LoggerUtil.LogExit('>');
            return fixInfo;
        }
    }
}
