/*
 * A printer check: Diagnose records the problems found in diagnoseInfo, Fix the actions tried in
 * fixInfo. Both also keep the spooler's state in the diagnostics data.
 */
using System;
using System.Collections.Generic;
using System.ServiceProcess;
using Ixvevo.PrintScanDoctor.Issues.Shared;
using Ixvevo.PrintScanDoctor.Enums;
using Ixvevo.PrintScanDoctor.Issues.Utils;

namespace Ixvevo.PrintScanDoctor.Issues
{
    abstract class Issue
    {
        protected TestId testID;
        protected PsdrDiagnoseInfo diagnoseInfo = new PsdrDiagnoseInfo();
        protected PsdrFixInfo fixInfo = new PsdrFixInfo();

        public abstract PsdrDiagnoseInfo Diagnose();

        public abstract PsdrFixInfo Fix();

        protected void SetDiagnoseResult(DiagnoseResult result)
        {
            diagnoseInfo.Result = result;
        }

        protected void SetDiagnoseFailed(Exception e)
        {
            LoggerUtil.LogException(e);
            diagnoseInfo.Result = DiagnoseResult.Failed;
            diagnoseInfo.Message = CommonUtil.GetInternalErrorString(e);
        }

        /// <summary>Records a problem (its message, else the problem's own) and makes the diagnosis Unhealthy.</summary>
        protected void UpdateDiagnoseResultInfo(DetectedProblemId problem, string message)
        {
            diagnoseInfo.Result = DiagnoseResult.Unhealthy;
            (diagnoseInfo.DetectedProblemList = diagnoseInfo.DetectedProblemList ?? new List<DetectedProblemInfo>())
                .Add(new DetectedProblemInfo { Id = problem, ProblemStr = message ?? Messages.ProblemMessages[problem] });
        }

        protected void SetFixResult(FixResult result)
        {
            fixInfo.Result = result;
        }

        protected void SetFixFailed(Exception e)
        {
            LoggerUtil.LogException(e);
            fixInfo.Result = FixResult.Failed;
            fixInfo.Message = CommonUtil.GetInternalErrorString(e);
        }

        /// <summary>Records an action tried for a problem (the action's message and the details); a failed one fails the fix.</summary>
        internal void UpdateFixResultInfo(bool succeeded, DetectedProblemId problem, FixActionId action, string details = null)
        {
            (fixInfo.AttemptedFixActionList = fixInfo.AttemptedFixActionList ?? new List<FixActionInfo>()).Add(new FixActionInfo
            {
                Id = action,
                ProblemId = problem,
                ActionStr = Messages.ActionMessages[action] + (details ?? string.Empty),
                Status = succeeded ? FixActionStatus.Success : FixActionStatus.Failed
            });
            if (!succeeded)
                fixInfo.Result = FixResult.Failed;
        }

        /// <summary>Adds the details to the last action tried.</summary>
        internal void UpdateFixResultInfo(string details)
        {
            if (fixInfo.AttemptedFixActionList != null && fixInfo.AttemptedFixActionList.Count > 0)
                fixInfo.AttemptedFixActionList[fixInfo.AttemptedFixActionList.Count - 1].ActionStr += " " + details;
        }

        /// <summary>Whether WMI reports the print spooler service running.</summary>
        private static bool IsSpoolerRunning()
        {
            return CommonUtil.ReadWMIPropertyValue("State", "SELECT State FROM Win32_Service WHERE Name='Spooler'") == "Running";
        }

        /// <summary>Keeps whether the print spooler runs in the diagnostics data.</summary>
        protected void UpdateEnsureSpoolerRunningDiagnoseResult(DiagnosticsData diagnosticsData)
        {
            diagnosticsData.PrintSubSystem.isSpoolerRunning = IsSpoolerRunning().ToString().ToLower();
        }

        /// <summary>Starts the print spooler when it is stopped, and keeps whether it runs then.</summary>
        protected void UpdateEnsureSpoolerRunningFixResult(DiagnosticsData diagnosticsData)
        {
            if (!IsSpoolerRunning())
            {
                try
                {
                    using (ServiceController spooler = new ServiceController("Spooler"))
                    {
                        spooler.Start();
                        spooler.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));
                    }
                }
                catch (Exception e) when (e is InvalidOperationException || e is System.ServiceProcess.TimeoutException)
                {
                    LoggerUtil.LogException(e);
                }
            }
            diagnosticsData.finalPrintSubSystem.isSpoolerRunning = IsSpoolerRunning().ToString().ToLower();
        }

        /// <summary>Enables the queue's device node when Windows reports it disabled or not working.</summary>
        protected void EnsureDeviceNodeisEnabled(DiagnosticsData diagnosticsData)
        {
            PrintQueue queue = diagnosticsData.PrintQueueData;
            if (string.Equals(queue.DeviceHasProblem, "True", StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(queue.QueueInstanceId))
                PrintUtil.ExecuteRunCommandFunction("EnableDevice", queue.QueueInstanceId);
        }

        /// <summary>Keeps whether the queue's device node works after the fix.</summary>
        protected void UpdateDeviceNodeEnabledResult(DiagnosticsData diagnosticsData)
        {
            diagnosticsData.finalPrintSubSystem.isDeviceNodeEnabled = (!string.Equals(diagnosticsData.PrintQueueData.DeviceHasProblem, "True", StringComparison.OrdinalIgnoreCase)).ToString().ToLower();
        }
    }
}
