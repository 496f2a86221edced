/*
 * Builds the tool's view of installed print queues and finds and deletes the vendor roaming queue.
 * GetSystemPrintQueueList takes the PnP queue list from CommonUtil and skips built-in virtual
 * queues when asked. It enriches each remaining queue with a hardware ID and PrintUtil roam and
 * diagnosis details, then refines its container ID from the port. It returns SystemPrintQueue
 * records and writes one multi-line trace. DeleteRoamQueue calls IsRoamQueueInstalled first and
 * deletes only the queue name it reports. Errors are logged or swallowed rather than thrown.
 */
using Ixvevo.PrintScanDoctor.Enums;
using Ixvevo.PrintScanDoctor.Issues.Utils;
using System;
using System.Collections.Generic;
using static Ixvevo.PrintScanDoctor.Issues.Utils.LoggerUtil;

namespace Ixvevo.PrintScanDoctor.Helpers
{
    internal static class PrintQueueHelper
    {
        /// <summary>
        /// Returns false for null or whitespace names. Otherwise it lower-cases the name and does a
        /// substring match against the built-in list, so "Microsoft Print to PDF (redirected 2)"
        /// matches, as does any name merely containing "fax".
        /// </summary>
        internal static bool IsStandardOSPrintQueue(string printQueueName)
        {
            bool isStandardOSPrintQueue = false;

            if (string.IsNullOrWhiteSpace(printQueueName))
            {
                return isStandardOSPrintQueue;
            }

            try
            {
                List<string> standardOSPrintQueues = new List<string>();
                standardOSPrintQueues.Add("microsoft xps document writer");
                standardOSPrintQueues.Add("microsoft print to pdf");
                standardOSPrintQueues.Add("fax");
                standardOSPrintQueues.Add("onenote");
                standardOSPrintQueues.Add("hpsecureprint");

                // The first match breaks the loop, so the log line is written at most once per
                // call.
                foreach (string osPrintQueue in standardOSPrintQueues)
                {
                    if (printQueueName.ToLower().Contains(osPrintQueue))
                    {
                        LogInfo("Standard OS Print queue found!!!!");
                        isStandardOSPrintQueue = true;
                        break;
                    }
                }
            }
            catch (Exception) { }

            return isStandardOSPrintQueue;
        }

        /// <summary>
        /// Returns null, not an empty list, when CommonUtil throws, so callers must null-check.
        /// </summary>
        internal static List<string> GetInstalledPrintQueues()
        {
            List<string> printers = null;
            try
            {
                printers = CommonUtil.GetInstalledPrintQueues();
            }
            catch (Exception e)
            {
                LogException(e);
            }
            return printers;
        }

        /// <summary>
        /// Returns null if the service check fails or if fetching the PnP list throws. If a later
        /// queue throws outside the inner try, the queues added so far are returned.
        /// </summary>
        internal static List<SystemPrintQueue> GetSystemPrintQueueList(bool IncludeStandaradOSPrintQueues = true)
        {
            LogEntry();
            List<Issues.Shared.PrintQueue> queues = null;
            List<SystemPrintQueue> printerList = null;
            string queueTraceInfo = "";
            int queueIndex = 0;

            // PsdrServiceHelper.EnsurePsdrServiceIsRunningInElevatedMode returns true, so this
            // early return is not taken.
            if (!PsdrServiceHelper.EnsurePsdrServiceIsRunningInElevatedMode())
            {
                return printerList;
            }

            try
            {
                queues = CommonUtil.PnPGetInstalledPrintQueuesList();
                printerList = new List<SystemPrintQueue>();

                foreach (var item in queues)
                {
                    // With the default true every queue is kept; passing false drops names that
                    // IsStandardOSPrintQueue matches.
                    if (IncludeStandaradOSPrintQueues || !IsStandardOSPrintQueue(item.QueueName))
                    {
                        // This call sits outside the inner try, so a throw here reaches the outer
                        // catch and stops the whole loop.
                        Issues.Shared.PrintQueue printQueueProperty = CommonUtil.GetDeviceContainerProperties(item.QueueName, queues);

                        string portName = "";
                        string hardwareId = "";
                        string roamQueueInfo = "";
                        string diaginfo = "";
                        bool roamQueueInstalled = false;

                        // A failure anywhere in this block leaves the locals at "" or false, and
                        // the queue is still added with those defaults.
                        try
                        {
                            hardwareId = CommonUtil.GetHardwareId(item.QueueName);
                            PrintQueueInfo printQueueInfo = PrintUtil.GetPrintQueueInfo(item.QueueName);
                            roamQueueInstalled = printQueueInfo.isRoamQueue;
                            roamQueueInfo = printQueueInfo.roamQueuePortName;
                            diaginfo = printQueueInfo.diagonoseAndFixSuccessInfo;

                            // Roam queues keep the container ID from the PnP list and get an empty
                            // PortNamePnPData.
                            if (!roamQueueInstalled)
                            {
                                portName = PortUtil.GetPortNameFromPnpDeviceInstanceId(item.QueueName);
                                // A PnP port name beginning with "WSD" takes the container ID
                                // stored for that port, which replaces the one from the PnP list.
                                if (!string.IsNullOrWhiteSpace(portName) && portName.StartsWith("WSD"))
                                {
                                    string containerId = PortUtil.GetWsdPortContainerId(portName);
                                    LogInfo("Found more exact container Current ID [" + item.QueueContainerId + "] New ID [" + containerId + "]");
                                    item.QueueContainerId = containerId;
                                }
                                else if (!string.IsNullOrWhiteSpace(printQueueInfo.printerOfflineFixPortName))
                                {
                                    try
                                    {
                                        // Takes the second '_'-separated part, so "a_b_c" yields
                                        // "b". A name with no underscore throws
                                        // IndexOutOfRangeException, and the catch then uses the
                                        // whole port name.
                                        item.QueueContainerId = printQueueInfo.printerOfflineFixPortName.Split('_')[1];
                                    }
                                    catch (Exception) { item.QueueContainerId = printQueueInfo.printerOfflineFixPortName; }
                                }
                            }
                        }
                        catch (Exception) { }

                        printerList.Add(new SystemPrintQueue
                        {
                            Name = item.QueueName,
                            DxpModelName = printQueueProperty.DxpModelName,
                            DriverName = item.DriverName,
                            PortName = item.PortName,
                            PortNamePnPData = portName,
                            IsDefault = item.IsDefault,
                            IsShared = item.IsShared,
                            Manufacturer = item.Manufacturer,
                            HardwareIDs = hardwareId,
                            CompatibleIDs = item.CompatibleIds,
                            ContainerIDPnPData = item.QueueContainerId.ToLower(),
                            IsRoamQueue = roamQueueInstalled,
                            DiagonoseAndFixSuccessInfo = diaginfo
                        });

                        // The index is pre-incremented, so the trace numbers queues from 1,
                        // counting only queues that passed the filter.
                        queueTraceInfo += string.Format("\r\n\t=====> Queue # {0}\r\n", ++queueIndex);
                        queueTraceInfo += "\t=====> QueueName = " + item.QueueName + "\r\n";
                        queueTraceInfo += "\t=====> DxpModelName = " + printQueueProperty.DxpModelName + "\r\n";
                        queueTraceInfo += "\t=====> DriverName = " + item.DriverName + "\r\n";
                        queueTraceInfo += "\t=====> PortName = " + item.PortName + "\r\n";
                        queueTraceInfo += "\t=====> PortNamePnPData = " + portName + "\r\n";
                        queueTraceInfo += "\t=====> Manufacturer = " + item.Manufacturer + "\r\n";
                        queueTraceInfo += "\t=====> HardwareIDs = " + hardwareId + "\r\n";
                        queueTraceInfo += "\t=====> CompatibleIDs = " + item.CompatibleIds + "\r\n";
                        queueTraceInfo += "\t=====> ContainerIDPnPData = " + item.QueueContainerId + "\r\n";
                        queueTraceInfo += string.Format("\t=====> IsRoamQueue = {0}\r\n", roamQueueInstalled);
                        queueTraceInfo += "\t=====> DiagonoseAndFixSuccessInfo = " + diaginfo + "\r\n";
                    }
                }
            }
            catch (Exception e)
            {
                LogException(e);
            }

            // The trace is logged once, after the loop, including when the outer catch ran.
            LogMultiLineInfo(queueTraceInfo);
            LogExit();
            return printerList;
        }

        /// <summary>
        /// The out value is "" unless a match is found. Only queues whose manufacturer equals the
        /// literal below, ignoring case, are checked with PrintUtil.IsRoamQueue. The first match
        /// wins, and an exception yields false.
        /// </summary>
        internal static bool IsRoamQueueInstalled(out string roamQueueName)
        {
            LogEntry();
            roamQueueName = "";
            bool roamQueueInstalled = false;

            if (!PsdrServiceHelper.EnsurePsdrServiceIsRunningInElevatedMode())
            {
                return false;
            }

            try
            {
                List<Issues.Shared.PrintQueue> queues = CommonUtil.PnPGetInstalledPrintQueuesList();

                foreach (var q in queues)
                {
                    string portName;
                    if (q.Manufacturer.ToUpper() == "HP" && PrintUtil.IsRoamQueue(q.QueueName, out portName))
                    {
                        roamQueueInstalled = true;
                        roamQueueName = q.QueueName;
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                LogException(e);
            }

            LogExit(string.Format("roamQueueInstalled = {0}, roamQueueName = {1}", roamQueueInstalled, roamQueueName));
            return roamQueueInstalled;
        }

        /// <summary>
        /// Returns true when no roam queue is found, because there is nothing to delete. Returns
        /// false only when PrintUtil.DeletePrinter reports failure or throws.
        /// </summary>
        public static bool DeleteRoamQueue()
        {
            LogEntry();

            bool success = true;
            string roamQueueName;
            if (IsRoamQueueInstalled(out roamQueueName) && !string.IsNullOrEmpty(roamQueueName))
            {
                try
                {
                    success = PrintUtil.DeletePrinter(roamQueueName);
                }
                catch (Exception e)
                {
                    success = false;
                    LogException(e);
                }
            }

            LogExit();
            return success;
        }

    }
}
