using System.Collections.Generic;
using Ixvevo.PrintScanDoctor.Enums;

namespace Ixvevo.PrintScanDoctor.Issues.Utils
{
    /// <summary>The texts of the problems found and of the fix actions, as the results report them.</summary>
    internal static class Messages
    {
        internal static readonly Dictionary<DetectedProblemId, string> ProblemMessages = new Dictionary<DetectedProblemId, string>
        {
            { DetectedProblemId.PortMismatchDetected, "The print queue does not use the port of its printer" },
            { DetectedProblemId.UsePrinterOfflineChecked, "\"Use printer offline\" is on" },
            { DetectedProblemId.PrinterStateOffline, "The print queue is offline" },
            { DetectedProblemId.GroupKeyFailure, "The printer's IPv6 address is missing from the neighbour table" },
            { DetectedProblemId.PrinterConnectionProblem, "The printer does not answer" },
            { DetectedProblemId.JobsStuckInPrintQueue, "Jobs are stuck in the print queue" }
        };

        internal static readonly Dictionary<FixActionId, string> ActionMessages = new Dictionary<FixActionId, string>
        {
            { FixActionId.NoAction, "No action" },
            { FixActionId.AssignMatchingPrinterPort, "Assign the printer's port to the queue" },
            { FixActionId.UncheckUsePrinterOffline, "Turn \"Use printer offline\" off" },
            { FixActionId.AddIPV6ToNDPTablePermanently, "Add the printer's IPv6 address to the neighbour table" },
            { FixActionId.CheckDeviceOnline, "Look for the printer on the network" },
            { FixActionId.CreateTcpIpPort, "Create a TCP/IP port for the printer" },
            { FixActionId.AssignNewPrinterPort, "Assign the new port to the queue" },
            { FixActionId.PingDevice, "Ping the printer" },
            { FixActionId.ClearAllPrintJobs, "Clear the print jobs" }
        };
    }
}
