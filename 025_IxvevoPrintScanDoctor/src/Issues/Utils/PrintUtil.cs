/*
 * Wraps asynchronous calls to a local printing-service SDK helper (PsdrHelper) in blocking static
 * methods that return bools, strings or JSON, so troubleshooting code can call them in sequence.
 * Most methods follow one pattern: log entry, run the helper call on the thread pool, wait for it,
 * then log and return the captured result. Queue state comes from GetPrinterInfo as a JObject,
 * which GetPrintQueueInfo maps into a PrintQueueInfo. The two check-and-clear methods test that
 * object's status bits and clear jobs through ClearPrintJobs and SetPrinterInfo; the error-state
 * path then polls the job count until the queue empties. Port lookups all filter the JArray from
 * GetPrinterPortsList, and the class keeps no state between calls.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixvevo.Bridge.Client.SDKs.PsdrSDK;
using Ixvevo.Bridge.Client.SDKs.PsdrSDK.Enums;
using Ixvevo.PrintScanDoctor.Helpers;
using Newtonsoft.Json.Linq;
using Ixvevo.PrintScanDoctor.Enums;
using Ixvevo.PrintScanDoctor.IoDevice.Enums.Windows;

namespace Ixvevo.PrintScanDoctor.Issues.Utils
{
    /// <summary>
    /// Util class for adding printer using PSDRSdk
    /// </summary>
    static class PrintUtil
    {
        /// <summary>
        /// Sets printer info
        /// </summary>
        /// <param name="printQueueName"> Print queue name</param>
        /// <param name="command"> Print Command </param>
        /// <returns>true-success / false-failure</returns>
        public static bool SetPrinterInfo(string printQueueName, PrintCommands command)
        {
            // ClearPrintJobs, SetPrinterStateOnline and SetPrinterStateResume all route through
            // here and differ only in the PrintCommands value passed to the SDK helper.
            LoggerUtil.LogEntry($"printQueueName={printQueueName}, command={command}");

            // The lambda below writes this value before task.Wait() returns, so the value read
            // after the wait is the helper's own answer.
            bool result = false;
            // Running the awaited call on a thread-pool thread gives its continuation no
            // synchronization context, so blocking this thread with Wait cannot deadlock a UI
            // caller. Any exception from the helper comes out of Wait wrapped in an
            // AggregateException and is not caught here.
            Task task = Task.Run(async () =>
            {
                result = await PsdrHelper.SetPrinterInfoAsync(printQueueName, command);
            });
            task.Wait();
            LoggerUtil.LogExit($"result={result}");
            return result;
        }
        /// <summary>
        /// Makes the same SDK call as CheckAgeOfFirstPrintJobinQueue, the age check of the first
        /// job in an error state, and returns its result; this method itself issues no removal
        /// command.
        /// </summary>
        public static bool ClearFirstPrintJobInQueue(string printQueueName)
        {
            LoggerUtil.LogEntry($"printQueueName={printQueueName}");
            bool result = false;
            Task task = Task.Run(async () =>
            {
                result = await PsdrHelper.CheckAgeOfFirstPrintJobInErrorStateAsync(printQueueName);
            });
            task.Wait();
            LoggerUtil.LogExit($"result={result}");
            return result;
        }
        /// <summary>
        /// Creates TcpIp port
        /// </summary>
        /// <param name="portName"> Port Name</param>
        /// <param name="ipAddress"> Ip Address</param>
        /// <returns>true-success / false-failure</returns>
        public static bool CreateTcpIpPort(string portName, string ipAddress)
        {
            LoggerUtil.LogEntry($"portName={portName}, ipAddress={ipAddress}");
            bool result = false;
            Task task = Task.Run(async () =>
            {
                result = await PsdrHelper.CreateTcpIpPortAsync(portName, ipAddress);
            });
            task.Wait();
            LoggerUtil.LogExit($"result={result}");
            return result;
        }

        /// <summary>
        /// Gets Printer info
        /// </summary>
        /// <param name="printQueueName"> Print queue name</param>
        /// <returns> printerInfo </returns>
        public static JObject GetPrinterInfo(string printQueueName)
        {
            LoggerUtil.LogEntry($"printQueueName={printQueueName}");

            // Stays null if the helper returns null. IsRoamQueue and GetPrintQueueInfo call Value
            // on the result directly, so a null becomes an exception in those callers.
            JObject printerInfo = null;
            Task task = Task.Run(async () => 
            {
                printerInfo = await PsdrHelper.GetPrinterInfoAsync(printQueueName); 
            });
            task.Wait();
            // Interpolating the JObject writes its full JSON text into the exit log.
            LoggerUtil.LogExit($"printerInfo={printerInfo}");
            return printerInfo;
        }

        /// <summary>
        /// Maps the printer-info JSON into a PrintQueueInfo. Every read sits in one try block, so
        /// if any step throws, the exception is logged and the object comes back partly filled.
        /// Fields assigned before the failure keep their values and the rest keep whatever the new
        /// object started with.
        /// </summary>
        internal static PrintQueueInfo GetPrintQueueInfo(string printQueueName)
        {
            PrintQueueInfo info = new PrintQueueInfo();
            try
            {
                // GetPrinterInfo blocks on the SDK; a null return makes the first Value call below
                // throw into the catch.
                JObject printInfo = PrintUtil.GetPrinterInfo(printQueueName);
                info.PrinterName = printInfo.Value<string>("printerName");
                info.portName = printInfo.Value<string>("portName");
                info.driverName = printInfo.Value<string>("driverName");
                info.jobsCount = printInfo.Value<int>("jobs");
                info.status = printInfo.Value<int>("status");
                info.attributes = printInfo.Value<int>("attributes");
                info.isRoamQueue = printInfo.Value<bool>("isRoamQueue");
                // Every '#' is removed from both port names, so "PORT1#" becomes "PORT1". A
                // missing key yields a null string, and calling Replace on it ends the mapping
                // through the catch. IsRoamQueue returns its port name without this stripping.
                info.roamQueuePortName = printInfo.Value<string>("roamQueuePortName").Replace("#", "");
                info.printerOfflineFixPortName = printInfo.Value<string>("printerOfflineFixPortName").Replace("#", "");
                info.diagonoseAndFixSuccessInfo = printInfo.Value<string>("diagonoseAndFixSuccessInfo");

            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }
            return info;
        }

        /// <summary>
        /// This method identifies a particular queue is roam or not
        /// </summary>
        /// <param name="printQueueName">Print queue name</param>
        /// <returns>TRUE - Roam queue / FALSE - Non roam queue</returns>
        public static bool IsRoamQueue(string printQueueName, out string portName)
        {
            LoggerUtil.LogEntry($"printQueueName ={printQueueName}");

            // These defaults are what standard OS queues get: not roaming, an empty port name, and
            // no SDK call.
            bool isRoamQueue = false;
            portName = "";
            //check for standard os queue as the Get API can not be called for standard queues
            if (!PrintQueueHelper.IsStandardOSPrintQueue(printQueueName)) 
            {
                // The port name here is the raw roamQueuePortName value, '#' characters included,
                // unlike the stripped copy GetPrintQueueInfo stores. A null printer info throws
                // out of this method, since nothing here catches it.
                JObject printerInfo = GetPrinterInfo(printQueueName);
                isRoamQueue = printerInfo.Value<bool>("isRoamQueue");
                portName = printerInfo.Value<string>("roamQueuePortName");
            }

            LoggerUtil.LogExit($"isRoamQueue={isRoamQueue}, portName={portName}");
            return isRoamQueue;
        }

        /// <summary>
        /// Removes all print jobs
        /// </summary>
        /// <param name="printQueueName">Print queue name</param>
        /// <returns>TRUE - SUCCESS/ FALSE -FAILURE</returns>
        public static bool ClearPrintJobs(string printQueueName)
        {
            LoggerUtil.LogEntry($"printQueueName={printQueueName}");

            // The outcome and exception behaviour are those of SetPrinterInfo.
            // CheckAndClearAllPrintJobs and CheckAgeAndClearPrintJobs both clear through this
            // method.
            bool result = SetPrinterInfo(printQueueName, PrintCommands.ClearPrintJobs);

            LoggerUtil.LogExit($"result={result}");
            return result;
        }

        /// <summary>
        /// Checks the age of the first print job in queue
        /// </summary>
        public static bool CheckAgeOfFirstPrintJobinQueue(string printQueueName)
        {
            LoggerUtil.LogEntry($"printQueueName={printQueueName}");

            bool result = false;
            Task task = Task.Run(async () =>
            {
                // CheckAgeAndClearPrintJobs clears the whole queue only when this SDK verdict is
                // true.
                result = await PsdrHelper.CheckAgeOfFirstPrintJobInErrorStateAsync(printQueueName);
            });
            task.Wait();

            LoggerUtil.LogExit($"result={result}");
            return result;
        }

        /// <summary>
        /// Sets printer state to online
        /// </summary>
        /// <param name="printQueueName"> Print queue name</param>
        /// <returns> true-success / false-failure </returns>
        public static bool SetPrinterStateOnline(string printQueueName)
        {
            LoggerUtil.LogEntry($"printQueueName={printQueueName}");

            // Same route as ClearPrintJobs, with the SetPrinterOnline command.
            bool result = SetPrinterInfo(printQueueName, PrintCommands.SetPrinterOnline);

            LoggerUtil.LogExit($"result={result}");
            return result;
        }

        /// <summary>
        /// Resume printer
        /// </summary>
        /// <param name="printQueueName"> Print queue name</param>
        /// <returns> true-success / false-failure </returns>
        public static bool SetPrinterStateResume(string printQueueName)
        {
            LoggerUtil.LogEntry($"printQueueName={printQueueName}");

            // Same route as ClearPrintJobs, with the ResumePrinter command.
            bool result = SetPrinterInfo(printQueueName, PrintCommands.ResumePrinter);

            LoggerUtil.LogExit($"result={result}");
            return result;
        }
        /// <summary>
        /// sets printer port
        /// </summary>
        /// <param name="printQueueName">printer queue name</param>
        /// <param name="portName">port name</param>
        /// <returns></returns>
        public static bool SetPrinterPort(string printQueueName, string portName)
        {
            LoggerUtil.LogEntry($"printQueueName={printQueueName}, portName={portName}");

            bool result = false;
            Task task = Task.Run(async () =>
            {
                // Nothing here checks that the port exists before the queue is reassigned;
                // CheckPortExists is a separate call.
                result = await PsdrHelper.SetPrinterPortAsync(printQueueName, portName);
            });
            task.Wait();
            LoggerUtil.LogExit($"result={result}");
            return result;
        }

        /// <summary>
        /// Update printer queue diagonoseAndFixSuccessInfo 
        /// </summary>
        /// <param name="printQueueName"> Print queue name</param>
        /// <returns> true-success / false-failure </returns>
        public static bool SetPrinterDiagonoseAndFixSuccessInfo(string printQueueName, int diagonoseAndFixSuccessCount)
        {
            // The queue name is logged together with the composed value just below, not on entry.
            LoggerUtil.LogEntry();

            bool result = false;
            // The stored form is the count, a '#', then the local date as day, month and
            // four-digit year; a count of 3 gives "3#" followed by that date. In a .NET custom
            // format the '/' becomes the current culture's date separator, so the stored text
            // depends on the machine's culture.
            string diagonoseAndFixSuccessInfo = diagonoseAndFixSuccessCount.ToString() + "#" + DateTime.Now.ToString("dd/MM/yyyy");

            LoggerUtil.LogInfo($"printQueueName={printQueueName}, diagonoseAndFixSuccessInfo={diagonoseAndFixSuccessInfo}");

            Task task = Task.Run(async () =>
            {
                result = await PsdrHelper.SetPrinterDiagonoseAndFixSuccessInfoAsync(printQueueName, diagonoseAndFixSuccessInfo);
            });
            task.Wait();

            LoggerUtil.LogExit($"result={result}");
            return result;
        }

        #region Ports in system
        
        /// <summary>
        /// This method gets list of printer ports found in system.
        /// </summary>
        /// <returns> List of printer ports info </returns>
        public static JArray GetPrinterPortsList()
        {
            LoggerUtil.LogEntry();

            // Stays null if the helper returns null; each port filter below treats a null array as
            // no ports.
            JArray portsArray = null;
            Task task = Task.Run(async () =>
            {
                portsArray = await PsdrHelper.GetPrinterPortsListAsync(); 
            });
            task.Wait();
            // The null-conditional keeps a null array from throwing while the count is logged.
            LoggerUtil.LogExit($"portsArrayCount={portsArray?.Count}");
            return portsArray;
        }
        
        /// <summary>
        /// This method gets list of WSD PrinterPorts list, 
        /// which can be createPrintQueue based on Inf File.
        /// </summary>
        /// <returns> List of printer Wsd ports info </returns>
        public static List<string> GetWsdPrinterPortsList()
        {
            LoggerUtil.LogEntry();
            // Left null until the first match, so the caller gets null rather than an empty list
            // when no WSD port exists or the port list is null.
            List<string> wsdPortList = null;          

            JArray portsArray = GetPrinterPortsList();;
            if (portsArray != null)
            {
                foreach (var port in portsArray)
                {
                    // There is no try block in this method, so an entry without a portName makes
                    // ToUpper throw to the caller.
                    string portName = port.Value<string>("portName");                    
                    // ToUpper makes the prefix test case-insensitive: "wsd-1a2b" and "WSD-1A2B"
                    // both match.
                    if (portName.ToUpper().StartsWith("WSD-"))
                    {
                        wsdPortList = wsdPortList ?? new List<string>();
                        wsdPortList.Add(portName);
                    }
                }
            }
            LoggerUtil.LogExit($"wsdPortListCount={wsdPortList?.Count}");
            return wsdPortList;
        }
        
        /// <summary>
        /// This method gets list of TCP/IP PrinterPorts list, 
        /// which can be createPrintQueue based on Inf File.
        /// </summary>
        /// <returns> List of printer Tcp/Ip ports info </returns>
        public static List<string> GetTcpIpPrinterPortsList()
        {
            LoggerUtil.LogEntry();
            // Null until the first match, the same convention as the WSD list.
            List<string> tcpIpPortList = null;

            // An exception on any entry ends the loop; it is logged and the ports collected before
            // it are still returned.
            try
            {
                JArray portsArray = GetPrinterPortsList();
                if (portsArray != null)
                {
                    foreach (var port in portsArray)
                    {
                        string portName = port?.Value<string>("portName");
                        string portDescription = port?.Value<string>("portDescription");
                        // The TCP/IP test looks at the description, anywhere in the text and
                        // ignoring case, but the port's name is what gets added. A missing
                        // description throws and is handled by the catch below.
                        if (portDescription.ToUpper().Contains("TCP/IP"))
                        {
                            tcpIpPortList = tcpIpPortList ?? new List<string>();
                            tcpIpPortList.Add(portName);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LoggerUtil.LogException(e);

            }
            LoggerUtil.LogExit($"tcpIpPortListCount={tcpIpPortList?.Count}");
            return tcpIpPortList;
        }

        #endregion

        /// <summary>
        /// Create a printer queue
        /// </summary>
        /// <param name="printQueue">printer queue</param>
        /// <param name="port">port</param>
        /// <param name="driverName">driver name</param>
        /// <returns></returns>
        public static bool CreatePrintQueue(string printQueue, string port, string driverName)
        {
            LoggerUtil.LogEntry($"{printQueue}, {port}, {driverName}");
            bool result = false;
            Task task = Task.Run(async () =>
            {
                // Queue name, port and driver name go straight to the SDK's add-printer call;
                // nothing here checks beforehand that the port or driver exists.
                result = await PsdrHelper.AddPrinterAsync(printQueue, port, driverName);
            });
            task.Wait();
            LoggerUtil.LogExit($"result={result}");
            return result;
        }

        /// <summary>
        /// Checks whether given port exists or not
        /// </summary>
        /// <param name="inPort"></param>
        /// <returns>bool</returns>
        public static bool CheckPortExists(string inPort)
        {
            // The null-coalescing keeps null out of the entry log.
            LoggerUtil.LogEntry(inPort ?? "");

            bool isPortExist = false;
            // Null or empty input returns false at once, before any SDK call and without writing
            // the exit log.
            if (string.IsNullOrEmpty(inPort))
            {
                return isPortExist;
            }
            try
            {
                JArray portsArray = GetPrinterPortsList();
                if (portsArray != null)
                {
                    foreach (var port in portsArray)
                    {
                        string currPort = port.Value<string>("portName");
                        // The comparison is ordinal and ignores case, so "usb001" matches
                        // "USB001", and the first match ends the search.
                        if (currPort.Equals(inPort, StringComparison.OrdinalIgnoreCase))
                        {
                            isPortExist = true;
                            break;
                        }
                    }
                }
            }
            catch(Exception e)
            {
                // Any failure, such as an entry with no portName, is reported as the port not
                // existing.
                isPortExist = false;
                LoggerUtil.LogException(e);
            }
            LoggerUtil.LogExit($"isPortExist={isPortExist}");
            return isPortExist;
        }

        /// <summary>
        /// Create a local port 
        /// </summary>
        /// <param name="portName"> Port Name</param>
        /// <returns> true - Sucess /false - Failure</returns>
        public static bool CreateLocalPort(string portName)
        {
            LoggerUtil.LogEntry($"portName={portName}");
            bool result = false;
            Task task = Task.Run(async () =>
            {
                result = await PsdrHelper.AddLocalPortAsync(portName);
            });
            task.Wait();
            LoggerUtil.LogExit($"result={result}");
            return result;
        }

        /// <summary>
        /// Blocking wrapper that asks the SDK to make the named queue the default printer and
        /// returns its success flag.
        /// </summary>
        public static bool SetDefaultPrinter(string printQueueName)
        {
            LoggerUtil.LogEntry($"printQueueName={printQueueName}");

            bool result = false;
            Task task = Task.Run(async () =>
            {
                result = await PsdrHelper.SetDefaultPrinterAsync(printQueueName);
            });
            task.Wait();

            LoggerUtil.LogExit($"result={result}");
            return result;
        }

        /// <summary>
        /// Passes a function name and its parameter string to the SDK's run-command call and
        /// returns the text it produces. The empty start value is replaced whenever the helper
        /// completes; a helper failure surfaces from Wait instead. Neither argument is written to
        /// the entry log.
        /// </summary>
        public static string ExecuteRunCommandFunction(string functionName, string parameters)
        {
            LoggerUtil.LogEntry();

            string result = "";
            Task task = Task.Run(async () =>
            {
                result = await PsdrHelper.ExecuteRunCommandFunctionAsync(functionName, parameters);
            });
            task.Wait();

            LoggerUtil.LogExit($"result={result}");
            return result;
        }

        /// <summary>
        /// Deletes a Printer
        /// </summary>
        /// <param name="printQueueName">PrintQueueName</param>
        /// <returns>true- success / false- failed</returns>
        public static bool DeletePrinter(string printQueueName)
        {
            LoggerUtil.LogEntry($"printQueueName={printQueueName}");
            bool result = false;
            Task task = Task.Run(async () =>
            {
                // This is a separate SDK call from the one UninstallPrinter makes; each method
                // returns that helper's own success flag.
                result = await PsdrHelper.DeletePrinterAsync(printQueueName);
            });
            task.Wait();            

            LoggerUtil.LogExit($"result={result}");
            return result;
        }

        /// <summary>
        /// Uninstall a Printer
        /// </summary>
        /// <param name="printQueueName">PrintQueueName</param>
        /// <returns>true- success / false- failed</returns>
        public static bool UninstallPrinter(string printQueueName)
        {
            LoggerUtil.LogEntry($"printQueueName={printQueueName}");
            bool result = false;
            Task task = Task.Run(async () =>
            {
                result = await PsdrHelper.UninstallPrinterAsync(printQueueName);
            });
            task.Wait();            

            LoggerUtil.LogExit($"result={result}");
            return result;
        }

        /// <summary>
        /// Installs the DXP drivers for smart drivers 
        /// </summary>
        /// <param name="metadataSourcePath">source Path of INF and PNF file</param>
        /// <returns>true-success / false-failure</returns>
        public static bool InstallDXPForSmartDriver(string metadataSourcePath)
        {
            LoggerUtil.LogEntry($"metadataSourcePath={metadataSourcePath}");
            bool result = false;
            Task task = Task.Run(async () =>
            {
                result = await PsdrHelper.InstallDXPForSmartDriverAsync(metadataSourcePath);
            });
            task.Wait();            

            LoggerUtil.LogExit($"result={result}");
            return result;
        }

        /// <summary>
        /// Asks the SDK whether a driver with this exact name and version is already staged,
        /// blocking until it answers.
        /// </summary>
        public static bool IsDriverStaged(string driverName, string driverVersion)
        {
            LoggerUtil.LogEntry($"driverName={driverName}" + ",driverVersion=" + driverVersion);

            bool isDriverStaged = false;
            Task task = Task.Run(async () =>
            {
                isDriverStaged = await PsdrHelper.IsDriverStagedInfoAsync(driverName, driverVersion);
            });
            task.Wait();

            LoggerUtil.LogExit($"isDriverStaged={isDriverStaged}");
            return isDriverStaged;
        }

        /// <summary>
        /// Gets driver info of the given print queue name using PSDR SDK API
        /// </summary>
        /// <param name="printQueueName"> Print queue name</param>
        /// <returns> driverInfo </returns>
        public static JObject GetPrinterDriverInfo(string printQueueName)
        {
            LoggerUtil.LogEntry("printQueueName=" + printQueueName);

            JObject driverInfo = null;
            Task task = Task.Run(async () =>
            {
                driverInfo = await PsdrHelper.GetPrinterDriverInfoAsync(printQueueName);
            });
            task.Wait();

            LoggerUtil.LogExit($"driverInfo={driverInfo}");
            return driverInfo;
        }

        /// <summary>
        /// Gets driver version of the given print queue name using PSDR SDK API
        /// </summary>
        /// <param name="printQueueName"> Print queue name</param>
        /// <returns> string </returns>
        public static string GetPrinterDriverVersion(string printQueueName)
        {
            LoggerUtil.LogEntry("printQueueName=" + printQueueName);

            string driverVersion = string.Empty;

            // Reads the driverVersion field of the driver-info JSON. Exceptions, including those
            // from a null driver info, are not caught and reach the caller.
            driverVersion = GetPrinterDriverInfo(printQueueName).Value<string>("driverVersion");

            LoggerUtil.LogExit("driverVersion=" + driverVersion);
            return driverVersion;
        }

        public static string GetPrinterDriverInfPath(string printQueueName)
        {
            LoggerUtil.LogEntry("printQueueName=" + printQueueName);

            string driverInfPath = GetPrinterDriverInfo(printQueueName).Value<string>("driverInfPath");

            LoggerUtil.LogExit();
            return driverInfPath;
        }


        /// <summary>
        /// Executes netsh command to add IPV6 Details To NDP Table
        /// </summary>
        /// <param name="NetshCommand">netsh command</param>
        /// <returns>true-success / false-failure</returns>
        public static bool AddIPV6DetailsToNDPTableAsync(string NetshCommand)
        {
            // Blocks until the SDK has run the given netsh command and returns a bool, not a task.
            LoggerUtil.LogEntry("NetshCommand=" + NetshCommand);
            bool result = false;
            Task task = Task.Run(async () =>
            {
                result = await PsdrHelper.AddIPV6DetailsToNDPTableAsync(NetshCommand);
            });
            task.Wait();
            LoggerUtil.LogExit($"result={result}");
            return result;
        }

        /// <summary>
        /// Verify and return true if given IPV6 Address has been entered on the printer
        /// </summary>
        /// <param name="NetshCommand">netsh command</param>
        /// <returns>true-success / false-failure</returns>
        public static bool IsIPV6AlreadyExistinginNDPTable(string NetshCommand)
        {
            LoggerUtil.LogEntry("NetshCommand=" + NetshCommand);

            bool result = false;
            Task task = Task.Run(async () =>
            {
                // The SDK decides from the netsh command whether the IPv6 entry is already
                // present; its answer is returned unchanged.
                result = await PsdrHelper.IsIPV6AlreadyExistinginNDPTable(NetshCommand);
            });
            task.Wait();

            LoggerUtil.LogExit($"result={result}");
            return result;
        }

        /// <summary>
        /// Reads the queue status and, if any of the queue-error, paper-jam, paper-problem or
        /// door-open flags is set, clears every job without an age check, then waits for the queue
        /// to drain. The return value only says whether such a flag was found; clearJobStatus
        /// carries the outcome of the clear. Both results are assigned before the try, so an
        /// exception leaves them as they stood when it was thrown.
        /// </summary>
        internal static bool CheckAndClearAllPrintJobs(string printQueueName, out bool clearJobStatus)
        {
            LoggerUtil.LogEntry();
            // check and clear all print jobs queue
            bool isPrintError = false;
            clearJobStatus = false; 
            try
            {
                PrintQueueInfo info = GetPrintQueueInfo(printQueueName);
                LoggerUtil.LogInfo($"Print Queue Status {info.status}");

                // Each test masks the status with one flag and compares against that flag, so it
                // holds only when all of that flag's bits are set; any one of the four is enough.
                if (((info.status & (int)PrintErrorState.WINSPOOL_PRINTER_QUEUE_ERROR) == (int)PrintErrorState.WINSPOOL_PRINTER_QUEUE_ERROR) ||
                    ((info.status & (int)PrintErrorState.WINSPOOL_PRINTER_PAPER_JAMMED) == (int)PrintErrorState.WINSPOOL_PRINTER_PAPER_JAMMED) ||
                    ((info.status & (int)PrintErrorState.WINSPOOL_PRINTER_PAPER_PROBLEM) == (int)PrintErrorState.WINSPOOL_PRINTER_PAPER_PROBLEM) ||
                    ((info.status & (int)PrintErrorState.WINSPOOL_PRINTER_DOOR_OPEN) == (int)PrintErrorState.WINSPOOL_PRINTER_DOOR_OPEN))
                {
                    LoggerUtil.LogInfo("Error identified for clearing all print jobs, Printer status : " + info.status.ToString("X"));
                    // Set before clearing, so an exception during the clear still returns true,
                    // with clearJobStatus left false.
                    isPrintError = true;
                    
                    // clears print jobs. 
                    clearJobStatus = PrintUtil.ClearPrintJobs(printQueueName);
                    // Blocks for up to five rounds of five seconds while jobs remain, giving the
                    // queue time to empty before the method returns.
                    info = GetPrintQueueInfoAfterWaitTime(printQueueName);
                    LoggerUtil.LogInfo($"Clear print jobs status {clearJobStatus}");
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }
            LoggerUtil.LogExit();

            return isPrintError;
        }

        /// <summary>
        /// Same shape as CheckAndClearAllPrintJobs, but for the offline, not-available,
        /// initializing, warming-up, processing and busy flags. Jobs are cleared only when the SDK
        /// age check on the first job also returns true. The method returns true only when a flag
        /// matched and the age check passed, and it does not wait for the queue to empty
        /// afterwards.
        /// </summary>
        internal static bool CheckAgeAndClearPrintJobs(string printQueueName, out bool clearAllJobsStatus)
        {
            LoggerUtil.LogEntry();
            // check and clear all print jobs queue
            bool isPrintError = false;
            clearAllJobsStatus = false; 
            try
            {
                PrintQueueInfo info = GetPrintQueueInfo(printQueueName);

                if (((info.status & (int)PrintErrorState.WINSPOOL_PRINTER_OFFLINE) == (int)PrintErrorState.WINSPOOL_PRINTER_OFFLINE) ||
                    ((info.status & (int)PrintErrorState.WINSPOOL_PRINTER_NOT_AVAILABLE) == (int)PrintErrorState.WINSPOOL_PRINTER_NOT_AVAILABLE) ||
                    ((info.status & (int)PrintErrorState.WINSPOOL_PRINTER_STATUS_INITIALIZING) == (int)PrintErrorState.WINSPOOL_PRINTER_STATUS_INITIALIZING) ||
                    ((info.status & (int)PrintErrorState.WINSPOOL_PRINTER_STATUS_WARMING_UP) == (int)PrintErrorState.WINSPOOL_PRINTER_STATUS_WARMING_UP) ||
                    ((info.status & (int)PrintErrorState.WINSPOOL_PRINTER_STATUS_PROCESSING) == (int)PrintErrorState.WINSPOOL_PRINTER_STATUS_PROCESSING) ||
                    ((info.status & (int)PrintErrorState.WINSPOOL_PRINTER_STATUS_BUSY) == (int)PrintErrorState.WINSPOOL_PRINTER_STATUS_BUSY))
                {
                    LoggerUtil.LogInfo("Error identified for clearing print jobs, Printer status : " + info.status.ToString("X"));
                    if (CheckAgeOfFirstPrintJobinQueue(printQueueName))
                    {
                        // A status flag alone does not count as an error here; the age check must
                        // also pass.
                        isPrintError = true;
                        // clears print jobs. 
                        clearAllJobsStatus = PrintUtil.ClearPrintJobs(printQueueName);
                        LoggerUtil.LogInfo($"Clear print jobs status {clearAllJobsStatus}");
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }
            LoggerUtil.LogExit();

            return isPrintError;
        }
        /// <summary>
        /// The method gets the Print Queue Info after wait time of 5 seconds. 
        /// </summary>
        /// <param name="printQueueName"></param>
        /// <returns>PrintQueueInfo</returns>
        internal static PrintQueueInfo GetPrintQueueInfoAfterWaitTime(string printQueueName)
        {
            // Polls the queue until it reports no jobs or five waits have passed.
            LoggerUtil.LogEntry();

            // The first read happens without delay, so a queue that already reports zero jobs
            // returns at once.
            PrintQueueInfo info = GetPrintQueueInfo(printQueueName);
            try
            {
                if (info.jobsCount > 0)
                {
                    // At most five 5000 ms delays, so the call can block about 25 seconds plus the
                    // time of each SDK read. The loop stops early on the first re-read that
                    // reports zero jobs.
                    for (int i = 0; i < 5; i++)
                    {
                        // The delay runs on the thread pool, and Wait blocks the calling thread
                        // for its full length.
                        Task.Run(async () => { await Task.Delay(5000); }).Wait();
                        info = GetPrintQueueInfo(printQueueName);
                        // If jobs still remain after the fifth re-read, the last info, with its
                        // nonzero count, is returned.
                        if (info.jobsCount == 0)
                        {
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // GetPrintQueueInfo already handles exceptions from its own reads; anything
                // reaching this catch is logged, and the last info obtained is returned.
                LoggerUtil.LogException(ex);
            }
            LoggerUtil.LogExit();

            return info;
        }
    }
}
