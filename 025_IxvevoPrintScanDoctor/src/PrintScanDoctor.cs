/*
 * The print/scan doctor's entry: RunSingleTest diagnoses a print queue with the printer checks
 * (offline printer, jobs stuck in the queue) and, for a fix request, repairs what they found;
 * InstallPrinterDevice installs a network printer by its address.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixvevo.PrintScanDoctor.Enums;
using Ixvevo.PrintScanDoctor.Helpers;
using Ixvevo.PrintScanDoctor.Issues;
using Ixvevo.PrintScanDoctor.Issues.Print;
using Ixvevo.PrintScanDoctor.Issues.Utils;

namespace Ixvevo.PrintScanDoctor
{
    public class PrintScanDoctor
    {
        /// <summary>The names of the print queues installed on this system.</summary>
        public static List<string> GetInstalledPrintQueues()
        {
            return PrintQueueHelper.GetInstalledPrintQueues();
        }

        /// <summary>
        /// Runs the test's checks on the request's print queue. The result is Unhealthy when a
        /// check found a problem (its problems listed), Failed when a check could not run or the
        /// queue is not installed, else Healthy. A fix request repairs each problem found and
        /// lists the actions tried.
        /// </summary>
        public PsdrTestResponse RunSingleTest(PsdrTestRequest request)
        {
            LoggerUtil.LogEntry($"Id={request.Id}, Type={request.Type}, PrintQueueName={request.PrintQueueName}");
            var watch = PsdrServiceHelper.StartTimer();
            var response = new PsdrTestResponse { Id = request.Id, DiagnoseInfo = new PsdrDiagnoseInfo(), FixInfo = new PsdrFixInfo() };
            if (!CommonUtil.IsValidPrintQueue(request))
            {
                response.DiagnoseInfo.Result = DiagnoseResult.Failed;
                response.DiagnoseInfo.Message = "Print queue [" + request.PrintQueueName + "] is not installed.";
            }
            else
            {
                var diagnosticsData = new DiagnosticsData(request.PrintQueueName);
                var issues = new List<Issue> { new PrinterOfflineIssue(diagnosticsData, request.Id), new PrintJobStuckInQueueIssue(diagnosticsData, request.Id) };
                foreach (Issue issue in issues)
                {
                    PsdrDiagnoseInfo diagnosed = issue.Diagnose();
                    response.DiagnoseInfo.Add(diagnosed);
                    if (request.Type == RequestType.Fix && diagnosed.Result == DiagnoseResult.Unhealthy)
                        response.FixInfo.Add(issue.Fix());
                }
                if (response.DiagnoseInfo.Result == DiagnoseResult.NotStarted)
                    response.DiagnoseInfo.Result = DiagnoseResult.Healthy;
            }
            response.TimeElapsed = PsdrServiceHelper.StopTimerAndGetTimeElapsed(watch);
            LoggerUtil.LogExit($"Diagnose={response.DiagnoseInfo.Result}, Fix={response.FixInfo.Result}");
            return response;
        }

        /// <summary>
        /// Installs the printer at the address: a queue already printing to a port of that address
        /// is ExistingWithSameIp; otherwise a TCP/IP port is made for it and a queue named after
        /// the printer's model, with the model's driver. The driver's own result is reported
        /// through the request's UpdateDriverResponse.
        /// </summary>
        public PsdrInstallPrinterResponse InstallPrinterDevice(PsdrInstallRequest request)
        {
            LoggerUtil.LogEntry($"IpAddress={request.IpAddress}, UUId={request.UUId}");
            var watch = PsdrServiceHelper.StartTimer();
            var response = new PsdrInstallPrinterResponse();
            string existingQueue = (CommonUtil.GetInstalledPrintQueuesList() ?? new List<Issues.Shared.PrintQueue>())
                .Where(queue => PortUtil.ReadPrinterPortIpAddress(queue.PortName) == request.IpAddress)
                .Select(queue => queue.QueueName).FirstOrDefault();
            if (existingQueue != null)
            {
                response.Result = PsdrInstallResult.ExistingWithSameIp;
                response.Message = "Print queue [" + existingQueue + "] already prints to " + request.IpAddress;
            }
            else
            {
                CommonUtil.FetchModelNameAndProductNumber(request.IpAddress, out string modelName, out string productNumber);
                string portName = "IP_" + request.IpAddress;
                if (string.IsNullOrEmpty(modelName))
                {
                    response.Result = PsdrInstallResult.DeviceNotFound;
                    response.Message = "No printer answered at " + request.IpAddress;
                }
                else if ((PrintUtil.CheckPortExists(portName) || PrintUtil.CreateTcpIpPort(portName, request.IpAddress)) && PrintUtil.CreatePrintQueue(modelName, portName, modelName))
                {
                    response.Result = PsdrInstallResult.Success;
                    response.Message = "Installed [" + modelName + "] on port " + portName;
                    request.OnUpdateDriverResponse(new PsdrUpdateDriverResponse
                    {
                        Result = PrintUtil.GetPrinterDriverInfo(modelName) == null ? PsdrUpdateDriverResult.NotFound : PsdrUpdateDriverResult.Success,
                        Message = "Driver [" + modelName + "]",
                        TimeElapsed = PsdrServiceHelper.GetTimeElapsedString(watch.ElapsedMilliseconds / 1000)
                    });
                }
                else
                {
                    response.Result = PsdrInstallResult.Error;
                    response.Message = "The port or the queue for " + request.IpAddress + " could not be made.";
                }
            }
            response.TimeElapsed = PsdrServiceHelper.StopTimerAndGetTimeElapsed(watch);
            LoggerUtil.LogExit($"Result={response.Result}");
            return response;
        }
    }

    public class PsdrTestResponse
    {
        public TestId Id { get; set; }
        /// <summary>Whole seconds.</summary>
        public string TimeElapsed { get; set; }
        public PsdrDiagnoseInfo DiagnoseInfo { get; set; }
        public PsdrFixInfo FixInfo { get; set; }
    }

    public class PsdrDiagnoseInfo
    {
        public DiagnoseResult Result { get; set; }
        public string Message { get; set; }
        public List<DetectedProblemInfo> DetectedProblemList { get; set; }

        /// <summary>Takes in a check's diagnosis: its problems, and the worse result (Unhealthy before Failed before the rest).</summary>
        internal void Add(PsdrDiagnoseInfo check)
        {
            if (check.DetectedProblemList != null)
                (DetectedProblemList = DetectedProblemList ?? new List<DetectedProblemInfo>()).AddRange(check.DetectedProblemList);
            if (check.Result == DiagnoseResult.Unhealthy || (check.Result == DiagnoseResult.Failed && Result != DiagnoseResult.Unhealthy))
                Result = check.Result;
            if (!string.IsNullOrEmpty(check.Message))
                Message = string.IsNullOrEmpty(Message) ? check.Message : Message + "; " + check.Message;
        }
    }

    public class PsdrFixInfo
    {
        public FixResult Result { get; set; }
        public string Message { get; set; }
        public List<FixActionInfo> AttemptedFixActionList { get; set; }

        /// <summary>Takes in a check's fix: its actions, and Failed when one failed, else its result.</summary>
        internal void Add(PsdrFixInfo check)
        {
            if (check.AttemptedFixActionList != null)
                (AttemptedFixActionList = AttemptedFixActionList ?? new List<FixActionInfo>()).AddRange(check.AttemptedFixActionList);
            if (Result != FixResult.Failed)
                Result = check.Result;
            if (!string.IsNullOrEmpty(check.Message))
                Message = string.IsNullOrEmpty(Message) ? check.Message : Message + "; " + check.Message;
        }
    }

    public class DetectedProblemInfo
    {
        public DetectedProblemId Id { get; set; }
        public string ProblemStr { get; set; }
    }

    public class FixActionInfo
    {
        public FixActionId Id { get; set; }
        public DetectedProblemId ProblemId { get; set; }
        public string ActionStr { get; set; }
        public FixActionStatus Status { get; set; }
    }

    public class PsdrInstallRequest
    {
        public string IpAddress { get; set; }
        public string UUId { get; set; }

        public event Action<PsdrUpdateDriverResponse> UpdateDriverResponse;

        internal void OnUpdateDriverResponse(PsdrUpdateDriverResponse response)
        {
            UpdateDriverResponse?.Invoke(response);
        }
    }

    public class PsdrInstallPrinterResponse
    {
        public PsdrInstallResult Result { get; set; }
        public string Message { get; set; }
        public string TimeElapsed { get; set; }
    }

    public class PsdrUpdateDriverResponse
    {
        public PsdrUpdateDriverResult Result { get; set; }
        public string Message { get; set; }
        public string TimeElapsed { get; set; }
    }
}
