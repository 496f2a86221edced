/*
 * Parses the launcher's command line, either a plain switch or a custom-protocol URI with
 * '&'-separated name=value pairs, into a lowercased action, a context and a serial number, and
 * ActionDispatcher then runs the matching task. Tasks include running hardware diagnostics and
 * merging their event-log and battery results into Events.json, writing antivirus and
 * feature-presence flags under the machine registry, and opening web pages or system tools. When
 * the process is elevated or runs as SYSTEM, several actions rerun this same executable through an
 * instant scheduled task, passing the original arguments plus /LaunchedByInstantTask, and the
 * rerun copy acts directly. ParseArguments must run first because it fills the shared static
 * fields and the relaunch state.
 */
using IXVEVO.SupportFramework.Common.Utilities;
using IXVEVO.SSF.Common;
using IXVEVO.SupportFramework.Service.Utilities;
using IXVEVO.SupportFramework.UI;
using LordaRix.Actions;
using LordaRix.Security;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Security.AccessControl;
using System.Security.Claims;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Web;
using System.Globalization;
using System.ServiceProcess;
using LordaRix.ScheduleTask;
namespace LordaRix
{
    #region P/Invoke using declarations
    using System;
    using System.Collections.Generic;
    using System.Management;
    using System.Runtime.InteropServices;
    using System.Text;

    #endregion
    /// <summary>
    /// Keeps the parsed values in static fields (context, serialNumber) and the relaunch state in
    /// two instance fields. One instance should therefore parse and dispatch within a single run,
    /// and the relaunch helpers read that instance's fields.
    /// </summary>
    class Parser
    {
        /// <summary>
        /// Starts as the whole trimmed first argument in its original casing. When the argument
        /// carries '&amp;' pairs, it is replaced by the lowercased text before the first '&amp;'.
        /// The '/cb_' branch of the dispatcher builds its action from this value.
        /// </summary>
        internal static string context = string.Empty;
        /// <summary>
        /// Filled from a second argument that is not a known switch, or from a SerialNumber pair in
        /// the URI. It is passed to page openers and recovery tools, and is used as a registry
        /// subkey name for the printer home page.
        /// </summary>
        internal static string serialNumber = string.Empty;
        public static string search = string.Empty;
        public static string replacedSearch = string.Empty;
        public static bool doNotneedencode = false;
        /// <summary>
        /// Marker appended to relaunch command lines. ParseArguments removes it from the arguments
        /// and sets _isLaunchedByTask, so the rerun copy takes the direct path instead of creating
        /// yet another task.
        /// </summary>
        static string _launchedByTaskFlag = "/LaunchedByInstantTask";
        /// <summary>
        /// All arguments except the marker, in their original order, each followed by a space.
        /// Appending the marker to it gives the command line for the instant-task relaunch.
        /// </summary>
        string _launcherArgs;
        /// <summary>
        /// True when the marker appeared at any position. It selects the debug-log name, and it
        /// makes the low-privilege helpers act in-process instead of relaunching.
        /// </summary>
        bool _isLaunchedByTask;
        public static bool IsSendingSerialNumber = false;
        public static bool IsUsingCCC = false;

        static string Location = string.Empty;

        /// <summary>
        /// SetWindowPos flags that keep the current size and position and show the window, so each
        /// call below changes only the z-order.
        /// </summary>
        const uint SWP_NOSIZE = 0x0001;
        const uint SWP_NOMOVE = 0x0002;
        const uint SWP_SHOWWINDOW = 0x0040;
        /// <summary>
        /// Insert-after handles for SetWindowPos. Setting topmost and then non-topmost raises a
        /// window above the others without leaving it pinned on top.
        /// </summary>
        static readonly IntPtr HWND_TOPMOST = new IntPtr(-1);
        static readonly IntPtr HWND_NONTOPMOST = new IntPtr(-2);
        static readonly IntPtr HWND_TOP = new IntPtr(0);

        /// <summary>
        /// Used with the flags above to reorder a diagnostics window without moving or resizing it.
        /// </summary>
        [DllImport("user32.dll")]
        static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

        [DllImport("user32.dll")]
        static extern bool IsWindowVisible(IntPtr hWnd);

        /// <summary>
        /// Called with 6 and then 9 on a diagnostics window. Minimising and then restoring it
        /// brings it back to the foreground before the z-order calls.
        /// </summary>
        [DllImport("user32.dll")]
        static extern int ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        static extern bool IsIconic(IntPtr hWnd);

        #region External C++ methods

        /// <summary>
        /// Unicode versions, used by the managed GetWindowText wrapper, which sizes its buffer from
        /// the length call before copying the text.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        static extern int GetWindowText(IntPtr hWnd, StringBuilder strText, int maxCount);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        static extern int GetWindowTextLength(IntPtr hWnd);

        /// <summary>
        /// Calls the callback for each top-level window until the callback returns false.
        /// FindWindows always returns true so that every window is visited.
        /// </summary>
        [DllImport("user32.dll")]
        static extern bool EnumWindows(EnumWindowsProc enumProc, IntPtr lParam);

        #endregion

        /// <summary>
        /// Callback shape for EnumWindows: the window handle and the caller's lParam. Returning
        /// false stops the enumeration.
        /// </summary>
        public delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

        /// <summary>
        /// Returns the two-letter Country value under the HPSF key. A missing key, a missing value
        /// or a value of any other length gives an empty string. Example: 'US' is returned, while
        /// 'USA' gives ''.
        /// </summary>
        public static string GetCCC()
        {
            string keyPath = string.Empty;
            // An IntPtr.Size of 8 means a 64-bit process, so the 32-bit registry view is reached
            // through Wow6432Node. A 32-bit process uses the path unchanged.
            if (IntPtr.Size == 8) //64bit
            {
                keyPath = @"Wow6432Node\";
            }
            else
            {
                keyPath = @"";
            }
            // The key is opened once to test that it exists and again to read Country.
            if (Registry.LocalMachine.OpenSubKey(@"Software\" + keyPath + @"HP\HPActiveSupport\HPSF") != null)
            {
                object objCountry = Registry.LocalMachine.OpenSubKey(@"Software\" + keyPath + @"HP\HPActiveSupport\HPSF").GetValue("Country");
                // The length must be exactly 2, so any other code falls through to the empty
                // return.
                if (objCountry != null && !string.IsNullOrEmpty(objCountry.ToString()) && objCountry.ToString().Length == 2)
                {
                    return objCountry.ToString();
                }
            }

            return "";
        }

        /// <summary>
        /// Parser of arguments.
        /// </summary>
        /// <param name="appArgs">array of strings - arguments to app.</param>
        public void ParseArguments(string[] appArgs)
        {

            // Enables TLS 1.0, 1.1 and 1.2 for later web calls in this process. A failure here is
            // swallowed so that parsing still goes ahead.
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            }
            catch
            { }

            // Arguments other than the marker, in order. Index 0 is the action or URI; index 1 may
            // be a serial number.
            List<string> validArgsRequestData = new List<string>();

            // Read and parse arguments
            StringBuilder str = new StringBuilder();
            // The marker is matched case-insensitively and may appear at any position. Every other
            // argument is kept both in _launcherArgs, for a relaunch, and in validArgsRequestData,
            // for parsing.
            for (int i = 0; i < appArgs.Length; i++)
            {
                str.Append(appArgs[i] + " ");
                if (string.Compare(appArgs[i], _launchedByTaskFlag, true) == 0)
                {
                    _isLaunchedByTask = true;
                    continue;
                }
                else
                {
                    _launcherArgs = _launcherArgs + appArgs[i] + " ";
                    validArgsRequestData.Add(appArgs[i]);
                }
            }

            // Logging starts only after the loop because the log name depends on whether the
            // marker was found. Nothing earlier in this method writes to DebugLog.
            if(_isLaunchedByTask)
            {
                DebugLog.Init("LordaRix_InstantTask");
            }
            else
            {
                DebugLog.Init("LordaRix");
            }

            // Check uri is valid or not and do parse
            try
            {
                // With no arguments, or with an empty first argument, nothing is dispatched and
                // the method returns without logging.
                if (validArgsRequestData.Count > 0 && !string.IsNullOrEmpty(validArgsRequestData[0]))
                {
                    if (validArgsRequestData[0] != null && !string.IsNullOrEmpty(validArgsRequestData[0].Trim()))
                    {
                        // The default context is the whole first argument, including any protocol
                        // prefix and pairs, in its original casing.
                        context = validArgsRequestData[0].Trim();
                    }

                    if (validArgsRequestData.Count > 1
                        && validArgsRequestData[1] != null && !string.IsNullOrEmpty(validArgsRequestData[1].Trim())
                        && validArgsRequestData[1].Trim().ToLowerInvariant() != "/UseCCC".ToLowerInvariant()
                        && validArgsRequestData[1].Trim().ToLowerInvariant() != "/StateData".ToLowerInvariant()
                        && validArgsRequestData[1].Trim().ToLowerInvariant() != "/Sn".ToLowerInvariant()
                        && validArgsRequestData[1].Trim().ToLowerInvariant() != "/Ci".ToLowerInvariant()
                        && !validArgsRequestData[1].Trim().ToLowerInvariant().StartsWith("/Search=".ToLowerInvariant()))
                    {
                        serialNumber = validArgsRequestData[1].Trim();
                    }
                   
                    // Mixed-case serial read from a SerialNumber pair before the argument is
                    // lowercased. It is used further down to restore the serial's original casing.
                    string newSerialNumber = string.Empty;
                    // Searched only when there is a single argument containing pairs. Any pair
                    // whose text contains 'serialnumber=' in any case qualifies, and the last such
                    // pair wins.
                    if (validArgsRequestData.Count == 1 && validArgsRequestData[0].Contains("&"))
                    {
                        string[] arrSplitForParameter = validArgsRequestData[0].Split(new char[] { '&' });
                        foreach (var currentParameter in arrSplitForParameter)
                        {
                            if (currentParameter.ToLowerInvariant().Contains("SerialNumber=".ToLowerInvariant()))
                            {
                                var arrayTmp = currentParameter.Split('=');
                                // The value is the text between the first and second '='. It is
                                // trimmed, then one trailing slash is dropped. Example:
                                // 'SerialNumber=AbC12/' gives 'AbC12'.
                                if (arrayTmp.Length >= 2 && !string.IsNullOrEmpty(arrayTmp[1]))
                                {
                                    newSerialNumber = arrayTmp[1].Trim();
                                    if (newSerialNumber[newSerialNumber.Length - 1] == '/')
                                    {
                                        newSerialNumber = newSerialNumber.Substring(0, newSerialNumber.Length - 1);
                                    }
                                    if (DebugLog.IsDebug)
                                    {
                                        DebugLog.LogDebugMessage("The SerialNumberWithCase value is:" + newSerialNumber);
                                    }
                                }
                            }
                        }
                    }

                    // Everything from here on works on a lowercased copy, which is why every
                    // switch case below is lowercase. One trailing slash is removed.
                    var parameter = validArgsRequestData[0].ToLowerInvariant();
                    if (parameter.EndsWith("/"))
                    {
                        parameter = parameter.Substring(0, parameter.Length - 1);
                    }
                    // The protocol prefix, lowercased so it can be found in the lowercased
                    // parameter.
                    var protocol = ("LordaRix://").ToLowerInvariant();
                    if (parameter.Contains(protocol))
                    {
                        int paraLen = parameter.Length;
                        int protocolLen = protocol.Length;
                        if(paraLen > protocolLen) //not only protocol
                        {
                            parameter = parameter.Substring(protocolLen - 1);
                        }
                    }

                    // With pairs present, the action is the text before the first '&'. Context is
                    // overwritten with that lowercased action text.
                    if (parameter.Contains("&"))
                    {
                        string[] arrSplit = parameter.Split(new char[] { '&' });
                        if (arrSplit != null && arrSplit.Length >= 2)
                        {
                            parameter = arrSplit[0].Trim();
                            context = parameter;

                            // Later pairs are scanned for a name of exactly 'serialnumber'. Its
                            // value, already lowercased and not trimmed, replaces any serial taken
                            // from the second argument. Pairs without '=' are ignored.
                            for (int i=1;i< arrSplit.Length; i++)
                            {
                                if (arrSplit[i].Contains("="))
                                {
                                    string[] parameters = arrSplit[i].Split(new char[] { '=' });
                                    if (parameters != null && parameters.Length >= 2 && parameters[0].ToLowerInvariant() == ("serialnumber").ToLowerInvariant())
                                    {
                                        serialNumber = parameters[1];
                                    }
                                }
                            }
                        }
                    }

                    //keep the case of serialnumber
                    if(!string.IsNullOrEmpty(newSerialNumber) && serialNumber.ToLowerInvariant() == newSerialNumber.ToLowerInvariant())
                    {
                        // Example: the pair 'SerialNumber=AbC12' leaves serialNumber as 'abc12'
                        // and newSerialNumber as 'AbC12'. They are equal ignoring case, so 'AbC12'
                        // is kept.
                        serialNumber = newSerialNumber;
                    }

                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("The parameter value is:" + parameter);
                        DebugLog.LogDebugMessage("The context value is:" + context);
                        DebugLog.LogDebugMessage("The serial number value is:" + serialNumber);
                    }

                    // The lowercased action, not context, selects the switch case. Any exception
                    // from parsing or dispatch lands in the catch below, which only writes a debug
                    // log.
                    ActionDispatcher(parameter);
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception when Parse the arguments in LordaRix " + ex.ToString());
                }
            }
        }

        /// <summary>
        /// Starts a file or command with optional arguments and does not wait for it. Exceptions
        /// from Process.Start reach the caller, and LaunchResourceWithLowPrivilege catches them.
        /// </summary>
        private static void StartProcess(string fileFullPath, string parameters=null)
        {
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("Parser.cs - StartProcess() - " + string.Format("Running Process.Start({0}, {1});", fileFullPath, parameters));
            }

            Process.Start(new ProcessStartInfo
            {
                FileName = fileFullPath,
                Arguments = parameters
            });
        }

        /// <summary>
        /// Starts a diagnostics program hidden and blocks until it exits. With isUWP it opens a
        /// protocol URI through the shell. Callers wrap it in Task.Run(...).Wait(timeout) so that
        /// their own wait is bounded. Exceptions are logged and swallowed, so callers see a failed
        /// start as a finished run.
        /// </summary>
        private static void RunTestWithArguments(string argu,string fileName, bool isUWP=false)
        {
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("Enter the RunTestWithArguments,fileName is: " + fileName + " isUWP is: " + isUWP.ToString());
            }
            try
            {
                Process Proc = new Process();
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("1");
                }
                Proc.StartInfo.FileName = fileName;
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("2");
                }
                // A protocol URI is not an executable, so it needs shell execution. Arguments are
                // not set in this mode because the URI carries them.
                if (isUWP)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("3");
                    }
                    Proc.StartInfo.UseShellExecute = true;
                }
                else
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("4");
                    }

                    Proc.StartInfo.Arguments = argu;
                }

                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("5");
                }
                Proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("6");
                }
                Proc.Start();
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("7");
                }
                // The task completes only when the test program exits, and that moment is what the
                // caller's timeout measures.
                Proc.WaitForExit();
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("8");
                }
                Proc.Close();
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("9");
                }
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in RunTestWithArguments: " + e.ToString());
                }
            }

            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("End the RunTestWithArguments");
            }
        }

        /// <summary>
        /// Turns the stored Events.json text back into Event objects. A null or empty string gives
        /// an empty list. Deserialisation errors reach ParseCeementLogForTest's outer catch.
        /// </summary>
        private static IList<Event> GetPreviousEvents(string previousEvents)
        {
            IList<Event> batteryCheckedEvent = new List<Event>();
            if (!string.IsNullOrEmpty(previousEvents))
            {
                // Every '^' in the stored text is read as a comma before it is deserialised.
                previousEvents = previousEvents.Replace("^", ",");
                batteryCheckedEvent = SerializeUtils.Deserialize<BatteryHDDEvents>(previousEvents).Events;
            }
            return batteryCheckedEvent;
        }

        /// <summary>
        /// Builds a new Events.json after a diagnostics run. It reads storage records written at or
        /// after dateTime, reads battery results from BCROut.xml (or simulated attributes when
        /// SimulateEvent is True), and merges both with the previous file. It then writes a
        /// de-duplicated list. Battery events use Battery.Health and storage events use
        /// Storage.Health, and previous events for the other unit index are carried over so both
        /// indexes stay in the file.
        /// </summary>
        private static void ParseCeementLogForTest(string dateTime)
        {
            try
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Enter the ParseCeementLog method");
                }
                // Creates the shared Devices folder when it is missing, so the later write has a
                // directory to write into.
                string jsonDirPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\HP\HP Support Framework\Devices";
                if (!Directory.Exists(jsonDirPath))
                {
                    Directory.CreateDirectory(jsonDirPath);
                }
                string filePath = jsonDirPath + @"\Events.json";

                IList<Event> batteryHddCheckReponseList = new List<Event>();
                // Queries the diagnostics log for CEEment records with event ID 134 whose
                // SystemTime is at or after dateTime. The caller builds dateTime in the same ISO
                // form, with nine fractional digits and a trailing Z, so the comparison lines up.
                var ceementRecords = EventRecords.GetEventRecords("HP Diagnostics", @"*[System/Provider/@Name=""CEEment""] and *[System/EventID=""134""] and *[System/TimeCreated/@SystemTime >='" + dateTime + @"']");
                var diskCount = ceementRecords.Count();
                // A count is never below zero, so this branch runs even when there are no records.
                // In that case the storage list simply stays empty.
                if (diskCount >= 0)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage(string.Format("the event records count is {0}", diskCount));
                    }

                    int hddCount = 0;
                    IList<Dictionary<string, string>> batteryAttributeses = new List<Dictionary<string, string>>();
                    IList<Dictionary<string, string>> hddAttributesList = new List<Dictionary<string, string>>();

                    foreach (var item in ceementRecords)
                    {
                        var attributes = EventRecords.GetCEEmentAttributes(item);
                        // Only records that carry a d5 attribute are treated as storage results.
                        // hddCount counts them for the log.
                        if (attributes.Keys.Contains("d5"))
                        {
                            hddCount++;
                            hddAttributesList.Add(attributes);
                            // A d5 value of 52 ends the method at once. No events are merged, and
                            // Events.json is neither deleted nor rewritten.
                            if (attributes["d5"] == "52")
                            {
                                if (DebugLog.IsDebug)
                                {
                                    DebugLog.LogDebugMessage("hdd test cancel not run test");
                                }
                                return;
                            }
                        }
                    }

                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage(string.Format("diskCount is:{0}", hddCount));
                    }

                    // Each battery dictionary is read below through its instance, FailureID,
                    // ResultCode and SerialNumber keys.
                    batteryAttributeses = EventRecords.GetBCROutAttributes(Common.ProgramDataPath() + @"\MellaDor\HP Support Framework\Logs\Application\BatteryCheck\BCROut.xml");

                    // All merging and writing happens only when the Devices key exists. Without
                    // that key this run leaves Events.json as it was.
                    var hostPcKey = Registry.LocalMachine.OpenSubKey(Devices_HKLM);
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("hostPcKey=" + hostPcKey.ToString());
                    }
                    if (hostPcKey != null)
                    {
                        // SimulateEvent must be exactly the string True. It then replaces both the
                        // storage list and the battery list with simulated attributes, discarding
                        // what was read from the log and from BCROut.xml.
                        string simulateEvent = (string)hostPcKey.GetValue("SimulateEvent", "");
                        if (simulateEvent == "True")
                        {
                            hddAttributesList = EventRecords.GetSimulateCEEmentAttributes(false);
                            batteryAttributeses = EventRecords.GetSimulateCEEmentAttributes(true);
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage(string.Format("enter into the simulate mode,hddcount is:{0},batterycount is:{1}", hddAttributesList.Count, batteryAttributeses.Count));
                            }
                        }

                        string previousEvents = "";
                        // A missing or unreadable Events.json leaves previousEvents empty. That
                        // becomes an empty previous list, so the run behaves like a first run.
                        if (File.Exists(filePath))
                        {
                            try
                            {
                                using (StreamReader sReader = new StreamReader(filePath))
                                {
                                    previousEvents = sReader.ReadToEnd();
                                    DebugLog.LogDebugMessage("UnDecrypted previousEvents="+ previousEvents);
                                }
                            }
                            catch (Exception ex)
                            {
                                DebugLog.LogDebugMessage("exception when try to read "+ filePath + ", details: " + ex.ToString());
                            }
                        }
                        else
                        {
                            DebugLog.LogDebugMessage("events json is not existed");
                        }
                        
                        DebugLog.LogDebugMessage("Decrypted previousEvents="+ previousEvents);
                        var previousEventsList = GetPreviousEvents(previousEvents);

                        bool batteryErrorExist = false;
                        // A battery counts as bad when its FailureID is anything but exactly OK.
                        // When two batteries are bad, the carry-over of the other index is skipped
                        // because each bad battery adds its own event.
                        int badBatteryCount = batteryAttributeses.Where(attribute => attribute["FailureID"] != "OK").Count();
                        foreach (var batteryAttributes in batteryAttributeses)
                        {
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("begin parse the batteryAttributes");
                            }

                            // UTC timestamp in the form yyyy-MM-ddTHH:mm:ssZ, built from
                            // zero-padded parts so it does not depend on culture. Example: 9:05
                            // UTC gives T09:05:00Z.
                            var category = "Battery.Health";
                            var eventDateTime = DateTime.Now.ToUniversalTime();
                            var eventDate = $"{eventDateTime.Year}-{eventDateTime.Month.ToString("D2")}-{eventDateTime.Day.ToString("D2")}T{eventDateTime.Hour.ToString("D2")}:{eventDateTime.Minute.ToString("D2")}:{eventDateTime.Second.ToString("D2")}Z";
                            var failureId = batteryAttributes["FailureID"];
                            // ResultCode is hexadecimal with an 'h' marker, which is stripped
                            // before parsing. Example: '21h' becomes 0x21 = 33. A value with no
                            // valid hex digits throws and ends the whole method through the outer
                            // catch.
                            int resultCode = Convert.ToInt32(batteryAttributes["ResultCode"].Replace("h", ""), 16);

                            bool preEventExsit = false;
                            if(previousEventsList.Where(e => e.Category == category).Count()!=0)
                            {
                                preEventExsit = true;
                            }

                            // Only failing codes add an event in this loop. Batteries whose code
                            // is 0 to 4 get events only from the no-error pass below, and only
                            // when no battery failed.
                            if (resultCode > 4 || resultCode < 0)//when errorcode= 0-4, not error; other cases are errors
                            {
                                batteryErrorExist = true;
                                string errorId = null;
                                var batteryIndex = batteryAttributes["instance"];
                                // ErrorId stays null for the first pair of ranges and for any code
                                // not listed. The second group maps to 601 for instance 0 and 602
                                // for instance 1. Example: code 70 on instance 1 gives ErrorId
                                // 602.
                                if ((resultCode >= 32 && resultCode <= 36) || (resultCode >= 48 && resultCode <= 52)) //No Battery pack installed, Battery pack capacity is below the threshold
                                {
                                    errorId = null;
                                }
                                else if ((resultCode >= 64 && resultCode <= 66) || (resultCode >= 68 && resultCode <= 73) || (resultCode >= 112 && resultCode <= 116))
                                //Different Battery Pack Installed, Battery Pack Disconnected, Other Abnormal Error Condition
                                {
                                    errorId = (batteryIndex == "0" ? "601" : "602");
                                }
                                
                                // A failing instance other than 0 or 1 sets batteryErrorExist but
                                // adds no event.
                                if (batteryIndex == "0")
                                {
                                    var value = batteryAttributes["SerialNumber"];
                                    // Value is the decimal form of the hexadecimal ResultCode.
                                    // Example: '45h' gives '69'.
                                    string batteryValue = Convert.ToInt32(batteryAttributes["ResultCode"].Replace("h", ""), 16).ToString();
                                    var index = "0";

                                    batteryHddCheckReponseList.Add(new Event
                                    {
                                        Category = category,
                                        Value = batteryValue,
                                        EventDate = eventDate,
                                        ErrorId = errorId,
                                        FailureId = failureId,
                                        ComponentSN = value,
                                        Index = index,
                                    });

                                    //after add one event, then check previous event，if previous event have an event for bat 1，but has no corresponding event in CEEMent log
                                    //then reponse with an ok event
                                    if (preEventExsit && badBatteryCount != 2)
                                    {
                                        // Re-adds each previous battery event whose index contains
                                        // 1. If the current results hold an instance-1 entry whose
                                        // FailureID contains OK, ErrorId and FailureId become '0';
                                        // otherwise the stored error fields are copied. Value,
                                        // date and serial always come from the stored event.
                                        foreach (var item in previousEventsList.Where(e => e.Category == category).ToList())
                                        {
                                            var preEventIndex = item.Index;
                                            if (preEventIndex.Contains("1"))
                                            {
                                                bool findOneItem = batteryAttributeses.Where(b => b["instance"] == "1" && b["FailureID"].Contains("OK")).Count()!=0;
                                                var preErrorId = "0";
                                                var preFailureId = "0";
                                                if (!findOneItem)
                                                {
                                                    preErrorId = item.ErrorId;
                                                    preFailureId = item.FailureId;
                                                }
                                                var preCategory = item.Category;
                                                var preValue = item.Value;
                                                var preEventDate = item.EventDate;
                                                var preComponentSN = item.ComponentSN;

                                                batteryHddCheckReponseList.Add(new Event
                                                {
                                                    Category = preCategory,
                                                    Value = preValue,
                                                    EventDate = preEventDate,
                                                    ErrorId = preErrorId,
                                                    FailureId = preFailureId,
                                                    ComponentSN = preComponentSN,
                                                    Index = preEventIndex,
                                                });
                                            }
                                        }
                                    }
                                }
                                else if (batteryIndex == "1")
                                {
                                    // Instance 1 adds the carry-over for index 0 first and its own
                                    // event afterwards, the reverse of instance 0, and the order
                                    // of the written list follows this.
                                    var value = string.Empty;

                                    //after add one event, then check previous event，if previous event have an event for bat 0，but has no corresponding event in CEEMent log
                                    //then reponse with an ok event
                                    if (preEventExsit && badBatteryCount != 2)
                                    {
                                        // Mirrors the rule for instance 0. Previous index-0 events
                                        // are re-added, with their error fields cleared to '0'
                                        // when the current results show instance 0 with an OK
                                        // FailureID.
                                        foreach (var item in previousEventsList.Where(e => e.Category == category).ToList())
                                        {
                                            var preEventIndex = item.Index;
                                            if (preEventIndex.Contains("0"))
                                            {
                                                bool findOneItem = batteryAttributeses.Where(b => b["instance"] == "0" && b["FailureID"].Contains("OK")).Count()!=0;
                                                var preErrorId = "0";
                                                var preFailureId = "0";
                                                if (!findOneItem)
                                                {
                                                    preErrorId = item.ErrorId;
                                                    preFailureId = item.FailureId;
                                                }
                                                var preCategory = item.Category;
                                                var preValue = item.Value;
                                                var preEventDate = item.EventDate;
                                                var preComponentSN = item.ComponentSN;

                                                batteryHddCheckReponseList.Add(new Event
                                                {
                                                    Category = preCategory,
                                                    Value = preValue,
                                                    EventDate = preEventDate,
                                                    ErrorId = preErrorId,
                                                    FailureId = preFailureId,
                                                    ComponentSN = preComponentSN,
                                                    Index = preEventIndex,
                                                });
                                            }
                                        }
                                    }

                                    var index = "1";
                                    var batteryValue = Convert.ToInt32(batteryAttributes["ResultCode"].Replace("h", ""), 16).ToString();
                                    value = batteryAttributes["SerialNumber"];

                                    batteryHddCheckReponseList.Add(new Event
                                    {
                                        Category = category,
                                        Value = batteryValue,
                                        EventDate = eventDate,
                                        ErrorId = errorId,
                                        FailureId = failureId,
                                        ComponentSN = value,
                                        Index = index,
                                    });
                                }
                            }
                        }

                        //if no error of battery, then query event log located in current.json and investigate if need to add one event to bat 0 or bat 1 
                        if (!batteryErrorExist)
                        {
                            // When no battery failed, every previous battery event is re-emitted
                            // with a new timestamp and ErrorId '0'. The current attributes for its
                            // instance replace its serial, decimal value and FailureID. When no
                            // current entry matches, the stored value and serial are kept and
                            // FailureId is empty.
                            var previousBatEventsList = previousEventsList.Where(e => e.Category == "Battery.Health").ToList();
                            var category = "Battery.Health";
                            var eventDateTime = DateTime.Now.ToUniversalTime();
                            var eventDate = $"{eventDateTime.Year}-{eventDateTime.Month.ToString("D2")}-{eventDateTime.Day.ToString("D2")}T{eventDateTime.Hour.ToString("D2")}:{eventDateTime.Minute.ToString("D2")}:{eventDateTime.Second.ToString("D2")}Z";

                            foreach (var item in previousBatEventsList)
                            {
                                var value = item.Value;
                                var componentSN = item.ComponentSN;
                                var index = item.Index;

                                var failureId = string.Empty;
                                // Any index containing the character 0 is read as battery 0. Every
                                // other index is looked up as battery 1.
                                if (index.Contains("0"))
                                {
                                    var batteryAttributes = batteryAttributeses.FirstOrDefault(b => b.Keys.Contains("instance") && b["instance"]=="0");
                                    if (batteryAttributes != null)
                                    {
                                        componentSN = batteryAttributes["SerialNumber"];
                                        value = Convert.ToInt32(batteryAttributes["ResultCode"].Replace("h", ""), 16).ToString();
                                        failureId = batteryAttributes["FailureID"];
                                    }
                                }
                                else
                                {
                                    var batteryAttributes = batteryAttributeses.FirstOrDefault(b => b.Keys.Contains("instance") && b["instance"]=="1");
                                    if (batteryAttributes != null)
                                    {
                                        componentSN = batteryAttributes["SerialNumber"];
                                        value = Convert.ToInt32(batteryAttributes["ResultCode"].Replace("h", ""), 16).ToString();
                                        failureId = batteryAttributes["FailureID"];
                                    }
                                }

                                batteryHddCheckReponseList.Add(new Event
                                {
                                    Category = category,
                                    Value = value,
                                    EventDate = eventDate,
                                    ErrorId = "0",
                                    FailureId = failureId,
                                    ComponentSN = componentSN,
                                    Index = index,
                                });
                            }
                        }

                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("begin parse the hddAttributes");
                        }

                        // The storage carry-over below runs only when the previous file held a
                        // Storage.Health event.
                        bool hddPreEventExist = previousEventsList.Where(e => e.Category == "Storage.Health").Count() != 0;
                        bool hddErrorExist = false;
                        // Counts the records that carry a z0 key. Two such records disable the
                        // carry-over of the other index.
                        int badHddCount = hddAttributesList.Where(attribute => attribute.Keys.Contains("z0")).Count();
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("the bad hdd count is " + badHddCount.ToString());
                        }
                        foreach (var hddAttributes in hddAttributesList)
                        {
                            var category = "Storage.Health";
                            // A missing z0 is read as '0', so such records never add an event.
                            // When e0 is present it becomes the ErrorId.
                            var hddValue = hddAttributes.Keys.Contains("z0") ? hddAttributes["z0"] : "0"; //hdd result-code : 0= pass, 1 = fail 2= abort
                            var eventError = hddAttributes.Keys.Contains("e0") ? hddAttributes["e0"] : "0";
                            var eventDateTime = DateTime.Now.ToUniversalTime();
                            var eventDate = $"{eventDateTime.Year}-{eventDateTime.Month.ToString("D2")}-{eventDateTime.Day.ToString("D2")}T{eventDateTime.Hour.ToString("D2")}:{eventDateTime.Minute.ToString("D2")}:{eventDateTime.Second.ToString("D2")}Z";
                            string hComponentSN = "0";
                            // The serial (z32) and, further down, the value (z38) are taken only
                            // when z0 is also present; otherwise they default to '0'. z31 gives
                            // the unit index and defaults to '0'.
                            if (hddAttributes.Keys.Contains("z0") && hddAttributes.Keys.Contains("z32"))
                            {
                                hComponentSN = hddAttributes["z32"];
                            }
                            DebugLog.LogDebugMessage("hComponentSN =" + hComponentSN);
                            var hddIndex = hddAttributes.Keys.Contains("z31") ? hddAttributes["z31"] : "0";
                            // Any z0 other than '0' marks the unit as failed, and that z0 value
                            // becomes FailureId. A failed unit with an index other than 0 or 1
                            // sets hddErrorExist but adds no event.
                            if (hddValue != "0")
                            {
                                if (DebugLog.IsDebug)
                                {
                                    DebugLog.LogDebugMessage(string.Format("bad hdd is:{0}", hComponentSN));
                                }

                                hddErrorExist = true;
                                if (hddIndex == "0")
                                {                                    
                                    var hEventValue = "0";
                                    if (hddAttributes.Keys.Contains("z0") && hddAttributes.Keys.Contains("z38"))
                                    {
                                        hEventValue = hddAttributes["z38"];
                                    }

                                    DebugLog.LogDebugMessage("hValue=" + hEventValue);

                                    batteryHddCheckReponseList.Add(new Event
                                    {
                                        Category = category,
                                        Value = hEventValue,
                                        EventDate = eventDate,
                                        ErrorId = eventError,
                                        FailureId = hddValue,
                                        ComponentSN = hComponentSN,
                                        Index = hddIndex,
                                    });

                                    //after add one event, then check previous event，if previous event have an event for hdd 1，but has no corresponding event in CEEMent log
                                    //then reponse with an ok event
                                    if (hddPreEventExist && badHddCount != 2)
                                    {
                                        // Re-adds previous storage events whose index contains 1.
                                        // When no current record has z31 equal to 1, value,
                                        // ErrorId and FailureId are reset to '0'; otherwise the
                                        // stored ones are copied. Date and serial always come from
                                        // the stored event.
                                        foreach (var item in previousEventsList.Where(e => e.Category == category).ToList())
                                        {
                                            var preEventIndex = item.Index;
                                            if (preEventIndex.Contains("1"))
                                            {
                                                bool findOneItem = hddAttributesList.Where(h => h.Keys.Contains("z31") && h["z31"]=="1").Count()==0;
                                                var preErrorId = "0";
                                                var preFailureId = "0";
                                                var preValue = "0";
                                                if (!findOneItem)
                                                {
                                                    preValue = item.Value;
                                                    preErrorId = item.ErrorId;
                                                    preFailureId = item.FailureId;
                                                }
                                                var preCategory = item.Category;
                                                var preEventDate = item.EventDate;
                                                var preComponentSN = item.ComponentSN;

                                                batteryHddCheckReponseList.Add(new Event
                                                {
                                                    Category = preCategory,
                                                    Value = preValue,
                                                    EventDate = preEventDate,
                                                    ErrorId = preErrorId,
                                                    FailureId = preFailureId,
                                                    ComponentSN = preComponentSN,
                                                    Index = preEventIndex,
                                                });
                                            }
                                        }
                                    }
                                }
                                else if (hddIndex == "1")
                                {
                                    //after add one event, then check previous event，if previous event have an event for hdd 0，but has no corresponding event in CEEMent log
                                    //then reponse with an ok event
                                    if (hddPreEventExist && badHddCount != 2)
                                    {
                                        // Mirror for unit 1. Previous index-0 events are re-added,
                                        // zeroed when no current record has z31 equal to 0 and
                                        // copied otherwise. They are added before unit 1's own
                                        // event.
                                        foreach (var item in previousEventsList.Where(e => e.Category == category).ToList())
                                        {
                                            var preEventIndex = item.Index;
                                            if (preEventIndex.Contains("0"))
                                            {
                                                bool findOneItem = hddAttributesList.Where(h => h.Keys.Contains("z31") && h["z31"]=="0").Count()==0;
                                                var preErrorId = "0";
                                                var preFailureId = "0";
                                                var preValue = "0";
                                                if (!findOneItem)
                                                {
                                                    preValue = item.Value;
                                                    preErrorId = item.ErrorId;
                                                    preFailureId = item.FailureId;
                                                }
                                                var preCategory = item.Category;
                                                var preEventDate = item.EventDate;
                                                var preComponentSN = item.ComponentSN;

                                                batteryHddCheckReponseList.Add(new Event
                                                {
                                                    Category = preCategory,
                                                    Value = preValue,
                                                    EventDate = preEventDate,
                                                    ErrorId = preErrorId,
                                                    FailureId = preFailureId,
                                                    ComponentSN = preComponentSN,
                                                    Index = preEventIndex,
                                                });
                                            }
                                        }
                                    }

                                    var hValue = "0";
                                    if (hddAttributes.Keys.Contains("z0") && hddAttributes.Keys.Contains("z38"))
                                    {
                                        hValue = hddAttributes["z38"];
                                    }

                                    DebugLog.LogDebugMessage("hValue=" + hValue);

                                    batteryHddCheckReponseList.Add(new Event
                                    {
                                        Category = category,
                                        Value = hValue,
                                        EventDate = eventDate,
                                        ErrorId = eventError,
                                        FailureId = hddValue,
                                        ComponentSN = hComponentSN,
                                        Index = hddIndex,
                                    });
                                }
                            }
                        }

                        //if no error of hdd, then query event log located in current.json and investigate if need to add one event to hdd 0 or hdd 1 
                        if (!hddErrorExist)
                        {
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("no error existed for hdd");
                            }
                            // With no failing unit, every previous storage event is re-emitted as
                            // a pass, with value, ErrorId and FailureId '0' and its old date. Its
                            // serial is refreshed from the Win32_DiskDrive entry whose Index
                            // equals the stored index, or left empty when none matches.
                            var category = "Storage.Health";

                            var previousHddEventsList = previousEventsList.Where(e => e.Category == category).ToList();
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("no error existed for hdd");
                            }
                            try
                            {
                                foreach (var item in previousHddEventsList)
                                {
                                    string componentSN = string.Empty;
                                    var index = item.Index;

                                    // WMI is queried once per previous event. A failure skips the
                                    // remaining storage events through the catch below, while
                                    // events already added stay in the list.
                                    var moSearcher = new ManagementObjectSearcher(@"root\CIMV2", @"SELECT * FROM Win32_DiskDrive");
                                    foreach (ManagementObject mo in moSearcher.Get())
                                    {
                                        if (mo["Index"].ToString().Trim() == index)
                                        {
                                            componentSN = mo["SerialNumber"].ToString().Trim();
                                            break;
                                        }
                                    }

                                    var eventDate = item.EventDate;
                                    var hddValue = "0";
                                    var eventError = "0";
                                    var failureId = "0";

                                    batteryHddCheckReponseList.Add(new Event
                                    {
                                        Category = category,
                                        Value = hddValue,
                                        EventDate = eventDate,
                                        ErrorId = eventError,
                                        FailureId = failureId,
                                        ComponentSN = componentSN,
                                        Index = index,
                                    });
                                }
                            }
                            catch (Exception ex)
                            {
                                if (DebugLog.IsDebug)
                                {
                                    DebugLog.LogDebugMessage("Exception in query wmi for storage:" + ex.ToString());
                                }
                            }
                        }

                        // This first serialisation is only logged. The list is serialised again
                        // after de-duplication.
                        BatteryHDDEvents responseBatteryHddEvents = new BatteryHDDEvents();
                        responseBatteryHddEvents.Events = batteryHddCheckReponseList;
                        string responseEventData = SerializeUtils.Serialize(responseBatteryHddEvents);
                        
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage(string.Format("final event data is:{0}", responseEventData));
                        }
                        try
                        {
                            // The old file is deleted before anything is written. If the new list
                            // is empty nothing is written, so Events.json disappears and the next
                            // run starts with no previous events.
                            if (File.Exists(filePath))
                            {
                                DebugLog.LogDebugMessage("remove the "+filePath+ " before write new one");
                                File.Delete(filePath); //not append for save time 
                            }
                        }
                        catch (Exception ex)
                        {
                            DebugLog.LogDebugMessage("Exception to remove the " + filePath + ": " + ex.ToString());
                        }

                        // De-duplicates by joining every field into one key, with null fields as
                        // empty strings. The first event with a given key is kept and the original
                        // order is preserved.
                        if (batteryHddCheckReponseList.Count() != 0) {
                            List<string> resultPath = new List<string>();
                            IList<Event> eventList = new List<Event>();
                            for (int i = 0; i < batteryHddCheckReponseList.Count(); i++) {
                                Event currentPath = batteryHddCheckReponseList[i];
                                string currentP = (currentPath.Index == null ? "" : currentPath.Index) + (currentPath.Category == null ? "" : currentPath.Category) + (currentPath.ComponentSN == null ? "" : currentPath.ComponentSN) + (currentPath.Data == null ? "" : currentPath.Data) + (currentPath.ErrorId == null ? "" : currentPath.ErrorId) + (currentPath.EventDate == null ? "" : currentPath.EventDate) + (currentPath.FailureId == null ? "" : currentPath.FailureId) + (currentPath.Value == null ? "" : currentPath.Value);
                                DebugLog.LogDebugMessage("current p=" + currentP);
                                if (!resultPath.Contains(currentP)) {
                                    DebugLog.LogDebugMessage("add p since it is not exist," + currentP);
                                    resultPath.Add(currentP);
                                    eventList.Add(currentPath);
                                }
                            }

                            responseBatteryHddEvents.Events = eventList;
                            responseEventData = SerializeUtils.Serialize(responseBatteryHddEvents);
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("event Data after distinct : " + responseEventData);
                            }
                            try
                            {
                                if (DebugLog.IsDebug)
                                {
                                    DebugLog.LogDebugMessage("eventData will be written to : " + filePath);
                                }
                                // Written with StreamWriter's default UTF-8 encoding. A write
                                // failure is only logged, and because the old file was already
                                // deleted, no file remains.
                                StreamWriter sWriter = new StreamWriter(filePath);
                                sWriter.Write(responseEventData);
                                sWriter.Close();
                            }
                            catch (Exception ex)
                            {
                                if (DebugLog.IsDebug)
                                {
                                    DebugLog.LogDebugMessage("exception when write eventData: " + ex.ToString());
                                }
                            }
                        }
                        
                    }

                    DebugLog.Flush(true);
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in ParseCeementLogForTest:" + ex.ToString());
                }
            }

            DebugLog.Flush(true);
        }

        private static bool IsExistHDWiags()
        {
            bool exist = false;
            //check for windiag uwp exe and run by command
            var currentUserSID = Common.GetCurrentUserSID();
            string keyName = @"\SOFTWARE\Classes\Local Settings\Software\Microsoft\Windows\CurrentVersion\AppModel\Repository\Packages";
            var pcHardwareDiagnosticsWindowsKey = Registry.Users.OpenSubKey(currentUserSID + keyName);
            if (pcHardwareDiagnosticsWindowsKey != null)
            {
                string[] subKeyNames = pcHardwareDiagnosticsWindowsKey.GetSubKeyNames();
                foreach (var stringToCheck in subKeyNames)
                {
                    if (stringToCheck.StartsWith("AD2F1837.HPPCHardwareDiagnosticsWindows"))
                    {
                        var verTmp = stringToCheck.Substring(stringToCheck.IndexOf("_") + 1);
                        if (new Version(verTmp.Substring(0, verTmp.IndexOf("_"))) >= new Version("1.5.5.0")) //for windiag, the application identify include the version
                        {
                            var tmp = stringToCheck + @"\HPPCHardwareDiagnosticsWindows\Capabilities\URLAssociations";
                            var uwpWindiagKey = pcHardwareDiagnosticsWindowsKey.OpenSubKey(tmp);
                            if (uwpWindiagKey != null)
                            {
                                if (!string.IsNullOrEmpty((string)uwpWindiagKey.GetValue("hpdiags", "")))
                                {
                                    exist = true;
                                }
                            }
                        }
                        // Stops after the first package with the prefix, whether or not it
                        // qualified.
                        break;
                    }
                }
            }

            return IsExistHDWExe() || exist;
        }

        /// <summary>
        /// The Start-menu shortcut under the common program data folder is the only test for the
        /// desktop edition.
        /// </summary>
        private static bool IsExistHDWExe()
        {
            return File.Exists(Common.ProgramDataPath() + @"\Microsoft\Windows\Start Menu\Programs\HP Help and Support\HP PC Hardware Diagnostics Windows.lnk");
        }

        /// <summary>
        /// Base path under HKLM for the product keys, with WOW6432Node inserted on a 64-bit system.
        /// The properties below extend it.
        /// </summary>
        public static string HP_HKLM
        {
            get
            {
                return @"SOFTWARE\" + Set64BitPath() + @"HP\";
            }
        }

        /// <summary>
        /// The Devices subkey, read for SimulateEvent and opened writable for the antivirus flags.
        /// </summary>
        public static string Devices_HKLM
        {
            get
            {
                return HP_HKLM + @"HPActiveSupport\Devices";
            }
        }
        

        /// <summary>
        /// The HPActiveSupport key, written by the /bingmetricscollect, /defaultbrowser and
        /// /ispsdrpresent cases.
        /// </summary>
        public static string DORDALIO_HKLM
        {
            get
            {
                return HP_HKLM + @"HPActiveSupport";
            }
        }

     
        /// <summary>
        /// The HPSF subkey under the key above.
        /// </summary>
        public static string HPSF_HKLM
        {
            get
            {
                return DORDALIO_HKLM + @"\HPSF";
            }
        }

        /// <summary>
        /// Runs SetMcAfeeKeys and logs any exception. The /mcafee case calls it on a worker thread
        /// and waits 10 seconds for it.
        /// </summary>
        private static void SetNoAVKey(RegistryKey devicesKey)
        {
            try
            {
                SetMcAfeeKeys(devicesKey);
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in SetNoAVKey method: " + ex.ToString());
                }
            }
        }

        /// <summary>
        /// Set the registry key "NoAV", "McAfee", and "Defender" based on the McAfee service status
        /// Set the registry key McAfee and Defender based on the McAfee API results
        /// </summary>
        /// <param name="devicesKey"></param>
        private static void SetMcAfeeKeys(RegistryKey devicesKey)
        {
            try
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Begin SetMcAfeeKey");
                }
                // Delete the McAfee key before checking McAfee. Some of the 3 keys "Defender", "McAfee", and "NoAV" will be
                // overwritten after checking McAfee.
                devicesKey.DeleteValue("NoAV", false);
                // IsPaid is cleared as well. Passing false makes deleting a missing value a no-op.
                devicesKey.DeleteValue("McAfee", false);
                devicesKey.DeleteValue("Defender", false);
                devicesKey.DeleteValue("IsPaid", false);

                // The vendor service is unregistered, registered again and started before
                // GetAVProducts is queried. The /mcafee case unregisters it again when this method
                // finishes within its timeout.
                McAfeeAPI mcAfeeAPI = new McAfeeAPI();
                mcAfeeAPI.UnRegisterMcAfeeService();
                mcAfeeAPI.RegisterMcAfeeService();
                mcAfeeAPI.StartMcAfeeService();
               
                var aVProducts = mcAfeeAPI.GetAVProducts();
                DebugLog.LogDebugMessage("avProducts count=" + aVProducts.Length);

                // The /mcafee case returns early when ANTIVIRUS is missing, so this lookup always
                // finds the key.
                var dicStatus = SecurityCenter.GetComputerStatus();
                DebugLog.LogDebugMessage("secStatus:" + dicStatus["ANTIVIRUS"]);
                // Any status other than the GOOD constant takes the poor-health path. When no
                // product is reported at all, NoAV is set.
                if (dicStatus["ANTIVIRUS"] != "WSC_SECURITY_PROVIDER_HEALTH_GOOD")//poor ABSENT SNOOZED
                {
                    if (aVProducts.Length == 0)
                    {
                        // SetValue with a bool stores the text True or False as a string value.
                        devicesKey.SetValue("NoAV", true);
                        devicesKey.SetValue("McAfee", false);
                    }
                    else
                    {
                        bool isMcAfee = false;
                        //find Mcaffee status first
                        McAfeeAPI.McAfeeStatusInfo mStatus = null;
                        // Every product is scanned, so a later name match overwrites an earlier
                        // one's status. The name match ignores case.
                        foreach (var item1 in aVProducts)
                        {
                            if (item1.Name.ToLower().Contains("mcafee"))
                            {
                                isMcAfee = true;
                                mStatus = item1.McAfeeStatus;
                            }
                        }

                        //Then set registry
                        //  PC security health is poor && mStatus!=NULL && !mStatus.IsActive
                        //  PC security health is poor && mStatus==NULL
                        if (mStatus == null || (mStatus != null && !mStatus.IsActive))
                        {
                            // Runs when no vendor status was found or the status is inactive. NoAV
                            // is set when the vendor is absent, or when it is present and
                            // CheckMcAfeeClause reports the machine older than 35 days. IsPaid is
                            // recorded whenever a status exists. A Defender product reporting 'on'
                            // then sets NoAV back to false and sets Defender.
                            DebugLog.LogDebugMessage("PC security health is poor");
                            if ((!isMcAfee) || (isMcAfee && CheckMcAfeeClause()))
                            {
                                devicesKey.SetValue("NoAV", true);
                                devicesKey.SetValue("McAfee", false);
                            }

                            if (mStatus != null)
                            {
                                devicesKey.SetValue("IsPaid", mStatus.IsPaid ? "1" : "0");
                                DebugLog.LogDebugMessage("IsPaid:" + mStatus.IsPaid);
                            }

                            // Defender is matched by name substring and by a status text of 'on'
                            // in any case.
                            IEnumerable<McAfeeAPI.AVProduct> defenderChecks = aVProducts.Where(e => e.Status.ToString().ToLower() == "on" && (e.Name.Contains("Windows Defender") || e.Name.Contains("Microsoft Defender")));
                            if (defenderChecks != null && defenderChecks.Count() > 0)
                            {
                                devicesKey.SetValue("NoAV", false);
                                devicesKey.SetValue("Defender", "on");
                            }
                            else
                            {
                                devicesKey.DeleteValue("Defender", false);
                            }
                        } 
                        else
                        {
                            // Poor health with an active vendor status is handled the same way as
                            // good health.
                            ApplySecurityHealthGood(devicesKey, aVProducts, mcAfeeAPI);
                        }
                    }
                }
                else
                {
                    ApplySecurityHealthGood(devicesKey, aVProducts, mcAfeeAPI);
                }
                return;
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in SetMcAfeeKeys method" + ex.ToString());
                }
                return;
            }
            finally
            {
                // The log is flushed on every exit, including after an exception.
                DebugLog.Flush(true);
            }
        }

        /// <summary>
        /// Sets flags when health is good, or poor with an active vendor status. If non-Defender
        /// products exist, NoAV and McAfee are cleared and a vendor status is sought among those
        /// products, then through GetMcAfeeStatus when the uninstall keys show the vendor. An
        /// active status sets McAfee and a McAfeeSub date; an inactive one sets NoAV and an expiry
        /// date. A running Defender finally clears NoAV.
        /// </summary>
        private static void ApplySecurityHealthGood(RegistryKey devicesKey, McAfeeAPI.AVProduct[] aVProducts,McAfeeAPI mcAfeeAPI)
        {
            DebugLog.LogDebugMessage("PC security health is good");
            //2.Apply value to relative mcafee key
            //  (PC security health is good || (PC security health is poor && mStatus==NULL)) && avproudcts!=null
            //  (PC security health is good || (PC security health is poor && mStatus==NULL)) && avproudcts==null
            foreach (var item in aVProducts)
            {
                DebugLog.LogDebugMessage("Status.ToString().ToLower()=" + item.Status.ToString().ToLower());
            }

            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("the count of aVProducts is: " + aVProducts.Count().ToString());
            }

            if (aVProducts != null && aVProducts.Count() > 0)
            {
                // Products other than Defender decide whether third-party protection exists. The
                // query is lazy and is evaluated again by each Count and ElementAt call.
                IEnumerable<McAfeeAPI.AVProduct> tmp = aVProducts.Where(e => !e.Name.Contains("Windows Defender") && !e.Name.Contains("Microsoft Defender"));
                if (tmp != null && tmp.Count() > 0)
                {
                    devicesKey.DeleteValue("NoAV", false);
                    devicesKey.DeleteValue("McAfee", false);

                    DebugLog.LogDebugMessage("tmp count=" + tmp.Count());
                    for (int i = 0; i < tmp.Count(); i++)
                    {
                        var item1 = tmp.ElementAt(i);
                        DebugLog.LogDebugMessage("av name:" + item1.Name);
                        DebugLog.LogDebugMessage("av name contains McAfee:" + item1.Name.Contains("McAfee"));
                    }

                    McAfeeAPI.McAfeeStatusInfo mStatus = null;
                    // Unlike the scan in SetMcAfeeKeys, this match is case-sensitive on 'McAfee'
                    // and stops at the first hit.
                    for (int i = 0; i < tmp.Count(); i++)
                    {
                        var currentTmp = tmp.ElementAt(i);
                        if (currentTmp.Name.Contains("McAfee"))
                        {
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("one of the antivirus Product is McAfee");
                            }
                            mStatus = currentTmp.McAfeeStatus;
                            break;
                        }
                        else
                        {
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("this antivirus Product is not McAfee");
                            }
                        }
                    }

                    DebugLog.LogDebugMessage("McAfee status is null: " + (mStatus == null).ToString());
                    
                    if (mStatus == null)
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("check if macfee is present through registrykey");
                        }
                        // The product list may not name the vendor even when it is installed.
                        // IsMcafeePresent checks the uninstall keys, and only then is
                        // GetMcAfeeStatus asked.
                        if (IsMcafeePresent())
                        {
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("macfee is present on this machine");
                            }
                            mStatus = mcAfeeAPI.GetMcAfeeStatus();
                        }
                    }

                    DebugLog.LogDebugMessage("McAfee status is null: " + (mStatus == null).ToString());
                    if (mStatus != null)
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("McAfee status：" + mStatus.IsPaid.ToString() + "," + mStatus.IsActive.ToString() + "," + mStatus.DaysLeft.ToString() + "," + mStatus.DaysSinceExpiry.ToString());
                        }

                        devicesKey.SetValue("IsPaid", mStatus.IsPaid ? "1" : "0");

                        if (mStatus.IsActive)
                        {
                            devicesKey.SetValue("McAfee", true);
                            int daysLeft = mStatus.DaysLeft;
                            string mcSub = "";
                            // McAfeeSub is today's UTC date plus DaysLeft, formatted yyyyMMdd with
                            // en-US digits. Example: DaysLeft 30 writes the date thirty days
                            // ahead. A negative DaysLeft writes no date.
                            if (daysLeft >= 0)
                            {
                                DateTime dtCurrent = DateTime.UtcNow;
                                var newDateTmp = dtCurrent.AddDays(daysLeft);
                                mcSub = newDateTmp.ToString("yyyyMMdd", new CultureInfo("en-US"));
                                devicesKey.SetValue("McAfeeSub", mcSub);
                            }
                        }
                        else
                        {
                            devicesKey.SetValue("NoAV", true);
                            devicesKey.SetValue("McAfee", false);

                            int daysLeft = mStatus.DaysLeft;
                            string mcSub = "";
                            // When the status is inactive and DaysLeft is zero or less, McAfeeSub
                            // is the expiry date: today minus DaysSinceExpiry. Example:
                            // DaysSinceExpiry 10 writes the UTC date ten days ago.
                            if (daysLeft <= 0)
                            {
                                int daysSinceExpiry = mStatus.DaysSinceExpiry;
                                DateTime dtCurrent = DateTime.UtcNow;
                                var newDateTmp = dtCurrent.AddDays(-daysSinceExpiry);
                                mcSub = newDateTmp.ToString("yyyyMMdd", new CultureInfo("en-US"));
                                devicesKey.SetValue("McAfeeSub", mcSub);
                            }
                        }
                    }
                }
                else
                {
                    // Only Defender products are present, so there is no third-party protection.
                    // NoAV is set before the Defender check below can clear it.
                    devicesKey.SetValue("NoAV", true);
                    devicesKey.SetValue("McAfee", false);
                }

                IEnumerable<McAfeeAPI.AVProduct> defenderChecks = aVProducts.Where(e => e.Status.ToString().ToLower() == "on" && (e.Name.Contains("Windows Defender") || e.Name.Contains("Microsoft Defender")));
                if (defenderChecks != null && defenderChecks.Count() > 0)
                {
                    devicesKey.SetValue("NoAV", false);
                    devicesKey.SetValue("Defender", "on");
                }
                else
                {
                    devicesKey.DeleteValue("Defender", false);
                }
            }
            else
            {
                // An empty product list means no protection at all, and the Defender check is
                // skipped.
                devicesKey.SetValue("NoAV", true);
                devicesKey.SetValue("McAfee", false);
            }
        }


        /// <summary>
        /// Returns 'WOW6432Node\' on a 64-bit operating system and an empty string otherwise.
        /// Unlike GetCCC, this tests the operating system rather than the process bitness.
        /// </summary>
        public static string Set64BitPath()
        {
            if (!Is64BitSystem)
            {
                return string.Empty;
            }
            else
            {
                return @"WOW6432Node\";
            }
        }

        /// <summary>
        /// It seems not possible for Windows Security Center API to provide the current McAfee license status.
        /// As a result, we use McAfee's registry key to check if the McAfee present.
        /// </summary>
        /// <returns></returns>
        private static bool IsMcafeePresent()
        {
            bool mcafeePresent = false;
            #region Publisher
            // The MSC uninstall entry is checked first. The agent entry is consulted only when MSC
            // is absent, not when MSC exists with another publisher. The Publisher must contain
            // the vendor name in any case.
            string mscRegRoot = "SOFTWARE\\" + Set64BitPath() + "Microsoft\\Windows\\CurrentVersion\\Uninstall\\MSC";
            RegistryKey mscKey = Registry.LocalMachine.OpenSubKey(mscRegRoot);
            if (mscKey != null)
            {
                string publisher = (string)mscKey.GetValue("Publisher", string.Empty);
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Publisher for Mcafee in mscKey:" + publisher);
                }
                if (!string.IsNullOrEmpty(publisher) && publisher.ToLowerInvariant().Contains("mcafee"))
                {
                    mcafeePresent = true;
                }
            }
            else
            {
                string mscAgentRegRoot = "SOFTWARE\\" + Set64BitPath() + "Microsoft\\Windows\\CurrentVersion\\Uninstall\\McAfeeAgent";
                RegistryKey mscAgentKey = Registry.LocalMachine.OpenSubKey(mscAgentRegRoot);
                if (mscAgentKey != null)
                {
                    string publisher = (string)mscAgentKey.GetValue("Publisher", string.Empty);
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Publisher for Mcafee in mscAgentKey:" + publisher);
                    }
                    if (!string.IsNullOrEmpty(publisher) && publisher.ToLowerInvariant().Contains("mcafee"))
                    {
                        mcafeePresent = true;
                    }
                }
            }
            #endregion Publisher

            return mcafeePresent;
        }

        /// <summary>
        /// Infers a 64-bit Windows from a notepad.exe in syswow64 on the system drive, a folder
        /// that only 64-bit Windows has. Each access checks the file system again.
        /// </summary>
        public static bool Is64BitSystem
        {
            get
            {
                return File.Exists(Path.GetPathRoot(Environment.SystemDirectory) + @"Windows\syswow64\notepad.exe");
            }
        }

        #region McAfeeRegKeyReads

        /// <summary>
        /// Parses a yyyyMMdd string and returns the whole days from that date to today. Example: a
        /// date 40 days ago gives 40. A string shorter than eight characters, or one that is not a
        /// valid date, is logged and gives 0.
        /// </summary>
        private static int calculateAge(string dateStr)
        {
            try
            {
                int age = 0;

                int year = int.Parse(dateStr.Substring(0, 4));
                int month = int.Parse(dateStr.Substring(4, 2));
                int day = int.Parse(dateStr.Substring(6, 2));

                DateTime dt = new DateTime(year, month, day);
                age = DateTime.Today.Subtract(dt).Days; 

                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("The machine has been alive for " + age + " days  \r\n");
                }
                return age;
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception getting days from BOD: " + e.Message + " \r\n");
                }
                return 0;
            }
        }
        /// <summary>
        /// Returns WSD from the Warranty key, or an empty string when the value is absent. A
        /// missing Warranty key throws inside the try, which also returns an empty string.
        /// </summary>
        private static string getDateFromReg()
        {
            try
            {
                string date = string.Empty;
                RegistryKey keyWSD = Registry.LocalMachine.OpenSubKey(@"Software\" + Set64BitPath() + @"HP\HPActiveSupport\HPSF\Warranty");
                if ((string)keyWSD.GetValue("WSD") != null)
                {
                    date = (string)keyWSD.GetValue("WSD");
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("The born on date for this machine is " + date + " \r\n");
                    }
                    return date;
                }
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("The born on date for this machine is " + date + " \r\n");
                }
                return date;
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception getting date from registry: " + e.Message + " \r\n");
                }
                return string.Empty;
            }
        }
        /// <summary>
        /// True only when the registry date lies more than 35 days before today. An empty or
        /// unparsable date gives age 0 and therefore false. Example: 36 days gives true, 35 gives
        /// false.
        /// </summary>
        private static bool CheckMcAfeeClause()
        {
            bool mcafeeAllow = false;
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("Starting ***  Check McAfee exclusivity clause  ****");
            }
            try
            {
                if (calculateAge(getDateFromReg()) > 35)
                {
                    mcafeeAllow = true;
                }
                else
                {
                    mcafeeAllow = false;
                }
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Is the Machine age is upper than 35 days? " + mcafeeAllow.ToString());
                }
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("An exception occurred while Checking McAfee exclusivity clause: " + e.ToString());
                }
            }
            return mcafeeAllow;
        }
        #endregion McAfeeRegKeyReads

        private bool IfUWPWindiagInstalled()
        {
            bool result = false;
            #region //check for windiag uwp exe and run by command
            var currentUserSID = Common.GetCurrentUserSID();
            var pcHardwareDiagnosticsWindowsKey = Registry.Users.OpenSubKey(currentUserSID + @"\SOFTWARE\Classes\Local Settings\Software\Microsoft\Windows\CurrentVersion\AppModel\Repository\Packages");

            if (pcHardwareDiagnosticsWindowsKey != null)
            {
                string[] subKeyNames = pcHardwareDiagnosticsWindowsKey.GetSubKeyNames();
                if (subKeyNames != null && subKeyNames.Length > 0)
                {
                    foreach (var stringToCheck in subKeyNames)
                    {
                        if (stringToCheck.StartsWith("AD2F1837.HPPCHardwareDiagnosticsWindows"))
                        {
                            int idxStart = stringToCheck.IndexOf("_");
                            int idxEnd = stringToCheck.IndexOf("_", idxStart + 1);
                            if (idxStart > 0 && idxEnd > 0 && idxStart < idxEnd)
                            {
                                var version = new Version(stringToCheck.Substring(idxStart + 1, idxEnd - idxStart - 1));
                                var versionToComapre = new Version("1.5.6.0");
                                if (version >= versionToComapre) //for windiag, the application identify include the version
                                {
                                    result = true;
                                }
                                else
                                {
                                    DebugLog.LogDebugMessage("windiag version is lower than 1.5.6.0");
                                }
                            }
                        }
                    }
                }
            }
            #endregion check for windiag uwp exe and run by command

            return result;
        }

        /// <summary>
        /// Runs one action selected by the lowercased action string. Known switches run fixed
        /// tasks. The default case starts a signed recovery tool for the '/cb_' and '/hp_'
        /// prefixes, and otherwise opens a web page named by the action. Some cases return instead
        /// of break, and /isadminstrator ends the process.
        /// </summary>
        private void ActionDispatcher(string action)
        {
            string mainAPPPath = String.Empty;
            // Install folder: Program Files (x86) for a 64-bit process, Program Files for a 32-bit
            // one. It always ends in a backslash so subpaths can be appended directly.
            if (IntPtr.Size == 8)
            {
                mainAPPPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
            }
            else
            {
                mainAPPPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            }
            mainAPPPath = mainAPPPath + @"\HP\HP Support Framework\";

            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage(string.Format("In launcher mainAPPPath is {0} and action is {1}", mainAPPPath,action));
            }

            switch (action)
            {
                // Matches only an argument with no protocol prefix, because protocol parsing
                // leaves a leading slash. It clears and then rewrites four values: whether the
                // desktop edition exists and its product version read through the shortcut target,
                // and whether the package exists and the version taken from its name.
                case "iswindiaguwpexist":
                    try
                    {
                        string activeSupportKeyPath = @"Software\" + Set64BitPath() + @"HP\HPActiveSupport";
                        // Opened writable, and created when missing, so the writes below have a
                        // target.
                        RegistryKey activeSupportKey = Registry.LocalMachine.OpenSubKey(activeSupportKeyPath, true);
                        if (activeSupportKey == null)
                        {
                            activeSupportKey = Registry.LocalMachine.CreateSubKey(activeSupportKeyPath);
                        }
                        activeSupportKey.DeleteValue("IsWindiagExist", false);
                        activeSupportKey.DeleteValue("WindiagVersion", false);
                        activeSupportKey.DeleteValue("IsWindiagUWPExist", false);
                        activeSupportKey.DeleteValue("WindiagUWPVersion", false);

                        string windiagShortcutPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                        windiagShortcutPath += @"\Microsoft\Windows\Start Menu\Programs\HP Help and Support\HP PC Hardware Diagnostics Windows.lnk";
                        if (File.Exists(windiagShortcutPath))
                        {
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("Windiag win32 exist");
                            }
                            activeSupportKey.SetValue("IsWindiagExist", "true");
                            FileVersionInfo windiagVersionInfo = FileVersionInfo.GetVersionInfo(Common.GetShortcutTarget(windiagShortcutPath));
                            activeSupportKey.SetValue("WindiagVersion", windiagVersionInfo.ProductVersion.ToString());
                        }

                        string userSID = Common.GetCurrentUserSID();
                        RegistryKey packagesKey = Registry.Users.OpenSubKey(userSID + @"\SOFTWARE\Classes\Local Settings\Software\Microsoft\Windows\CurrentVersion\AppModel\Repository\Packages");
                        if (packagesKey != null)
                        {
                            string[] packageNames = packagesKey.GetSubKeyNames();
                            if (packageNames != null && packageNames.Length > 0)
                            {
                                foreach (var packageName in packageNames)
                                {
                                    // Every matching package overwrites the previous values, so
                                    // when several are listed the last one wins.
                                    if (packageName.StartsWith("AD2F1837.HPPCHardwareDiagnosticsWindows"))
                                    {
                                        activeSupportKey.SetValue("IsWindiagUWPExist", "true");
                                        int versionStart = packageName.IndexOf("_");
                                        int versionEnd = packageName.IndexOf("_", versionStart + 1);
                                        if (versionStart > 0 && versionEnd > 0 && versionStart < versionEnd)
                                        {
                                            string uwpVersion = packageName.Substring(versionStart + 1, versionEnd - versionStart - 1);
                                            activeSupportKey.SetValue("WindiagUWPVersion", uwpVersion);
                                        }
                                    }
                                }
                            }
                        }

                        if (activeSupportKey != null)
                        {
                            activeSupportKey.Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("Exception when try to check if windiag exist: " + ex.ToString());
                        }
                    }
                    break;
                case "/isadminstrator":
                    // The exit code carries the answer: 0 when the identity has the Administrators
                    // SID, 1 otherwise. Nothing after this line runs.
                    if (IsUserAdministrator())
                    {
                        Environment.Exit(0);
                    }
                    else
                    {
                        Environment.Exit(1);
                    }
                    break;
                case "/mcafee"://only for full version,not trail version
                    try
                    {
                        // Logs every Security Center entry. Without an ANTIVIRUS entry nothing
                        // changes and the method returns.
                        DebugLog.LogDebugMessage("Check Computer Status from SecurityCenter Class");
                        var dicStatus = SecurityCenter.GetComputerStatus();
                        foreach (var item in dicStatus.Keys)
                        {
                            DebugLog.LogDebugMessage("key=" + item + ", value=" + dicStatus[item]);
                        }

                        if (!dicStatus.ContainsKey("ANTIVIRUS"))
                        {
                            DebugLog.LogDebugMessage("security center does not contains ANTIVIRUS, so return directly");
                            return;
                        }

                        // Opened writable for SetMcAfeeKeys, which deletes and sets values on it.
                        var devicesKey = Registry.LocalMachine.OpenSubKey(Parser.Devices_HKLM, true);
                        // Wait returns true when the worker finishes within 10 seconds, so
                        // isResultTimeOut actually means it did not time out. Only in that case is
                        // the vendor service unregistered again.
                        bool isResultTimeOut = Task.Run(() => { SetNoAVKey(devicesKey); }).Wait(10000);
                        if (isResultTimeOut)
                        {
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("set NOAVKey without timeout");
                            }

                            McAfeeAPI mcAfeeAPI = new McAfeeAPI();
                            mcAfeeAPI.UnRegisterMcAfeeService();
                        }
                    }
                    catch (Exception ex)
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("Exception when run McAfee: " + ex.ToString());
                        }
                    }
                    break;
                case "/launchhphwdiag":
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("enter the /launchhphwdiag case");
                    }
                    // Running as SYSTEM cannot see the user's package state, so the whole command
                    // is replayed as the logged-on user through an instant task and this run
                    // stops.
                    if (Common.IsRunningAsSYSTEMAccount())
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("Since it is running as SYSTEM, it will fail to check if HDD is installed. Create instant task to run with logged on user.");
                        }
                        RestartByInstantTask();
                        return;
                    }

                    string fileInstalledPath = string.Empty;

                    string windiagShortcut = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                    windiagShortcut += @"\Microsoft\Windows\Start Menu\Programs\HP Help and Support\HP PC Hardware Diagnostics Windows.lnk";
                    // The desktop edition is preferred. Its shortcut starts in a normal window,
                    // and this thread blocks until that process exits.
                    if (File.Exists(windiagShortcut))
                    {
                        fileInstalledPath = windiagShortcut;
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("run desktop shortcut:" + fileInstalledPath);
                        }
                        Process shortcutProcess = new Process();
                        shortcutProcess.StartInfo.FileName = windiagShortcut;
                        shortcutProcess.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
                        shortcutProcess.Start();

                        // Spins without sleeping until the started process reports a main window.
                        // Refresh is needed because Process caches MainWindowHandle.
                        while (shortcutProcess.MainWindowHandle == IntPtr.Zero)
                        {
                            shortcutProcess.Refresh();
                        }
                        if (shortcutProcess.MainWindowHandle != IntPtr.Zero)
                        {
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("set top most for windiag win32 window:" + shortcutProcess.MainWindowTitle);
                            }
                            SetWindowPos(shortcutProcess.MainWindowHandle, HWND_TOPMOST, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE | SWP_SHOWWINDOW);
                        }

                        IntPtr win32Handle = IntPtr.Zero;
                        Process win32Process = new Process();
                        // Polls every 100 ms over all processes for a window whose title contains
                        // the tool's title text. It stops when a window is found or when the
                        // shortcut process exits. Minimise, restore, topmost and then non-topmost
                        // bring that window forward without pinning it.
                        while (win32Handle == IntPtr.Zero && !shortcutProcess.HasExited)
                        {
                            var win32Processes = Process.GetProcesses().Where(p => p.MainWindowTitle.ToString().ToLowerInvariant().Contains("hp pc hardware diagnostics"));
                            if (win32Processes.Count() > 0)
                            {
                                win32Process = win32Processes.FirstOrDefault();
                                win32Handle = win32Process.MainWindowHandle;
                            }
                            Thread.Sleep(100);
                        }
                        if (win32Handle != IntPtr.Zero)
                        {
                            ShowWindow(win32Handle, 6/*SW_MINIMIZE*/);
                            ShowWindow(win32Handle, 9/*SW_RESTORE*/);
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("set top most for windiag win32 window:" + win32Process.MainWindowTitle);
                            }
                            SetWindowPos(win32Handle, HWND_TOPMOST, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE | SWP_SHOWWINDOW);
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("set Non top most for windiag win32 window:hp pc hardware diagnostics");
                            }
                            SetWindowPos(win32Handle, HWND_NONTOPMOST, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE | SWP_SHOWWINDOW);
                        }
                        shortcutProcess.WaitForExit();
                    }

                    if (string.IsNullOrEmpty(fileInstalledPath))
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("Check if installed UWP version of HP PC Hardware Diagnostics Windows");
                        }

                        //check for windiag uwp exe and run by command
                        var currentUserSID = Common.GetCurrentUserSID();
                        RegistryKey pcHardwareDiagnosticsWindowsKey = Registry.Users.OpenSubKey(currentUserSID + @"\SOFTWARE\Classes\Local Settings\Software\Microsoft\Windows\CurrentVersion\AppModel\Repository\Packages");

                        if (pcHardwareDiagnosticsWindowsKey != null)
                        {
                            string[] subKeyNames = pcHardwareDiagnosticsWindowsKey.GetSubKeyNames();
                            if (subKeyNames != null && subKeyNames.Length > 0)
                            {
                                foreach (var stringToCheck in subKeyNames)
                                {
                                    if (DebugLog.IsDebug)
                                    {
                                        DebugLog.LogDebugMessage("[" + stringToCheck + "]");
                                    }
                                    if (stringToCheck.StartsWith("AD2F1837.HPPCHardwareDiagnosticsWindows"))
                                    {
                                        if (DebugLog.IsDebug)
                                        {
                                            DebugLog.LogDebugMessage("Get AD2F1837.HPPCHardwareDiagnosticsWindows");
                                        }

                                        int idxStart = stringToCheck.IndexOf("_");
                                        int idxEnd = stringToCheck.IndexOf("_", idxStart + 1);
                                        if (idxStart > 0 && idxEnd > 0 && idxStart < idxEnd)
                                        {
                                            var version = new Version(stringToCheck.Substring(idxStart + 1, idxEnd - idxStart - 1));
                                            var versionToComapre = new Version("1.5.5.0");
                                            if (version >= versionToComapre) //for windiag, the application identify include the version
                                            {
                                                fileInstalledPath = "HP PC Hardware Diagnostics Windows UWP";
                                                if (DebugLog.IsDebug)
                                                {
                                                    DebugLog.LogDebugMessage("AD2F1837.HPPCHardwareDiagnosticsWindows version >= 1.5.5.0");
                                                }
                                                try
                                                {
                                                    if (DebugLog.IsDebug)
                                                    {
                                                        DebugLog.LogDebugMessage("the received windiag param is:"+ action);
                                                    }

                                                    var process = new Process();
                                                    // The end of the action picks the protocol target:
                                                    // shortdst or batterytest, otherwise the bare
                                                    // protocol. Example: '/launchhphwdiag' ends with
                                                    // neither, so the bare protocol is opened.
                                                    if (action.EndsWith("shortdst"))
                                                    {
                                                        process = Process.Start("hpdiags://shortdst");
                                                    }
                                                    else if (action.EndsWith("batterytest"))
                                                    {
                                                        process = Process.Start("hpdiags://batterytest");
                                                    }
                                                    else
                                                    {
                                                        process = Process.Start("hpdiags://");
                                                    }

                                                    // To bring window top when start
                                                    bool hasError = false;
                                                    try
                                                    {
                                                        // Process.Start with a URI can return null. The
                                                        // exception that follows is caught and sets
                                                        // hasError, and the window search below still runs.
                                                        while (process.MainWindowHandle == IntPtr.Zero)
                                                        {
                                                            process.Refresh();
                                                        }
                                                        if (process.MainWindowHandle != IntPtr.Zero)
                                                        {
                                                            if (DebugLog.IsDebug)
                                                            {
                                                                DebugLog.LogDebugMessage("set top most for windiag uwp window:" + process.MainWindowTitle);
                                                            }
                                                            SetWindowPos(process.MainWindowHandle, HWND_TOPMOST, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE | SWP_SHOWWINDOW);
                                                        }
                                                    }
                                                    catch (Exception)
                                                    {
                                                        if (DebugLog.IsDebug)
                                                        {
                                                            DebugLog.LogDebugMessage("process.MainWindowHandle is not valid");
                                                        }
                                                        hasError = true;
                                                    }

                                                    // To bring window top in foreground
                                                    IntPtr ptr = IntPtr.Zero;
                                                    Process processTmp = new Process();
                                                    // Polls up to 6000 times, 100 ms apart (about ten
                                                    // minutes), for the tool's window. With hasError
                                                    // only topmost is set; otherwise the minimise,
                                                    // restore, topmost and non-topmost sequence brings
                                                    // the window forward.
                                                    for (int i = 0; ptr == IntPtr.Zero && i < 6000; i++)//continue check for no more than 10mins=600s
                                                    {
                                                        var processes = System.Diagnostics.Process.GetProcesses().Where(p => p.MainWindowTitle.ToString().ToLowerInvariant().Contains("hp pc hardware diagnostics"));
                                                        if (processes.Count() > 0)
                                                        {
                                                            processTmp = processes.FirstOrDefault();
                                                            ptr = processTmp.MainWindowHandle;
                                                        }
                                                        Thread.Sleep(100);
                                                    }
                                                    if (ptr != IntPtr.Zero)
                                                    {
                                                        if (DebugLog.IsDebug)
                                                        {
                                                            DebugLog.LogDebugMessage("set top most for windiag uwp window:" + processTmp.MainWindowTitle);
                                                        }

                                                        if (hasError)
                                                        {
                                                            if (DebugLog.IsDebug)
                                                            {
                                                                DebugLog.LogDebugMessage("set top most for windiag uwp window again");
                                                            }
                                                            SetWindowPos(ptr, HWND_TOPMOST, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE | SWP_SHOWWINDOW);
                                                        }
                                                        else
                                                        {
                                                            ShowWindow(ptr, 6/*SW_MINIMIZE*/);
                                                            ShowWindow(ptr, 9/*SW_RESTORE*/);
                                                            SetWindowPos(ptr, HWND_TOPMOST, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE | SWP_SHOWWINDOW);
                                                            SetWindowPos(ptr, HWND_NONTOPMOST, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE | SWP_SHOWWINDOW);
                                                        }
                                                    }

                                                    process.WaitForExit();
                                                }
                                                catch (Exception ex)
                                                {
                                                    if (DebugLog.IsDebug)
                                                    {
                                                        DebugLog.LogDebugMessage("Exception to start the hpdiags:// by cmd.exe:" + ex.ToString());
                                                    }
                                                }
                                                // Stops scanning packages after the first qualifying
                                                // one.
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    try
                    {
                        // Last local fallback when neither edition started. The viewer shows
                        // Solution_WinDiags.html when it exists under the solutions folder, in the
                        // subfolder named by Lang from the HPHC key. A failed read leaves Lang
                        // empty.
                        if (string.IsNullOrEmpty(fileInstalledPath))
                        {
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("Windiag run HPSFViewer.exe to show Solution_WinDiags.html");
                            }

                            #region 3
                            string pcHardwareDiagnosticsWindowsSolutionsDirectory = string.Empty;
                            try
                            {
                                pcHardwareDiagnosticsWindowsSolutionsDirectory = mainAPPPath + @"solutions\";
                            }
                            catch (Exception ex)
                            {
                                if (DebugLog.IsDebug)
                                {
                                    DebugLog.LogDebugMessage("in launcher, exception when get SolutionsDirectory :" + ex.ToString());
                                }
                            }

                            string launcherLocale = string.Empty;
                            try
                            {
                                launcherLocale = "";
                                try
                                {
                                    launcherLocale = (string)Registry.LocalMachine.OpenSubKey(@"Software\" + (IntPtr.Size == 8 ? @"Wow6432Node\" : "") + @"HP\HPActiveSupport\HPHC").GetValue("Lang");
                                }
                                catch
                                { }
                            }
                            catch (Exception ex)
                            {
                                if (DebugLog.IsDebug)
                                {
                                    DebugLog.LogDebugMessage("in launcher, exception when get Locale :" + ex.ToString());
                                }
                            }

                            string fileFullPath = pcHardwareDiagnosticsWindowsSolutionsDirectory + launcherLocale + @"\Solution_WinDiags.html";
                            if (File.Exists(fileFullPath))
                            {
                                if (DebugLog.IsDebug)
                                {
                                    DebugLog.LogDebugMessage("Send the solution file in following location:" + fileFullPath);
                                }
                                try
                                {
                                    fileInstalledPath = fileFullPath;
                                    Process process = new Process();
                                    // The viewer receives only the file name and runs with the
                                    // install folder as its working directory.
                                    var processStartInfo = new ProcessStartInfo
                                    {
                                        FileName = mainAPPPath + @"Resources\HPSFViewer.exe",
                                        Arguments = "Solution_WinDiags.html",
                                        WindowStyle = ProcessWindowStyle.Hidden,
                                        WorkingDirectory = mainAPPPath
                                    };
                                    process.StartInfo = processStartInfo;
                                    process.Start();
                                }
                                catch (Exception ex)
                                {
                                    if (DebugLog.IsDebug)
                                    {
                                        DebugLog.LogDebugMessage("Exception when HPSFViewer.exe run, will let redirect user to install file page, the exception:" + fileInstalledPath + Environment.NewLine + ex.ToString());
                                    }
                                    // If the viewer fails to start, fileInstalledPath is cleared
                                    // so that the learnwindiags page opens instead.
                                    fileInstalledPath = string.Empty;
                                }
                            }
                            #endregion 3
                        }
                    }
                    catch
                    {

                    }

                    if (!string.IsNullOrEmpty(fileInstalledPath))
                    {
                        break;
                    }
                    else
                    {
                        // Nothing could be launched locally, so the learnwindiags web page is
                        // opened through the low-privilege path.
                        OpenWebBrowserWithLowPrivilege("learnwindiags");
                    }
                    break;
                case "/eventsjsondelete":
                    DeleteEventsJsonFile();
                    break;
                case "/launchhphwdiagshortdst":
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("enter the /launchhphwdiagshortdst case");
                    }
                    // Running as SYSTEM, the protocol launch cannot work, so the command reruns
                    // through an elevated instant task. This call blocks until that task stops or
                    // about ten minutes pass.
                    if (Common.IsRunningAsSYSTEMAccount())
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("Since running as SYSTEM, it will fail to launch HDD UWP by protocol. Create instant task to run with administrator account");
                        }
                        RestartToRunAsAdministrator();
                        return;
                    }

                    // The mutex grants Modify and Synchronize to the Everyone SID, so runs under
                    // different accounts can share the global name.
                    SecurityIdentifier sid = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                    MutexSecurity mutexSecurity = new MutexSecurity();
                    MutexAccessRule mutexAccessRule = new MutexAccessRule(sid, MutexRights.Modify | MutexRights.Synchronize, AccessControlType.Allow);
                    mutexSecurity.AddAccessRule(mutexAccessRule);
                    Mutex mutexHdd;
                    bool createdNew;
                    bool ownsMutex = false;
                    try
                    {
                        // Opening succeeds when another run already created the mutex. Only when
                        // opening fails is the mutex created, initially owned, with createdNew
                        // reporting whether this run made it.
                        mutexHdd = Mutex.OpenExisting("Global\\launchhphwdiagshortdst", MutexRights.FullControl);
                        createdNew = false;
                    }
                    catch (Exception)
                    {
                        mutexHdd = new Mutex(true, "Global\\launchhphwdiagshortdst", out createdNew, mutexSecurity);
                    }
                    try
                    {
                        // The creator runs the test and releases the mutex. A later caller blocks
                        // in WaitOne until the creator releases, then releases at once in finally
                        // without rerunning the test.
                        if (createdNew)
                        {
                            ownsMutex = true;
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("Begin Run Hdd Test");
                            }
                            IsExistHDWiags();
                            var dateTimeUtil = DateTime.Now.ToUniversalTime();
                            // Start time in UTC, with nine zero fractional digits and a Z,
                            // matching the SystemTime form in the event query so that only records
                            // written from now on are read. Example: 14:03:07 becomes
                            // T14:03:07.000000000Z.
                            var dateTimeForNow = $"{dateTimeUtil.Year}-{dateTimeUtil.Month.ToString("D2")}-{dateTimeUtil.Day.ToString("D2")}T{dateTimeUtil.Hour.ToString("D2")}:{dateTimeUtil.Minute.ToString("D2")}:{dateTimeUtil.Second.ToString("D2")}.000000000Z";

                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("the running test time is:" + dateTimeForNow);
                            }

                            if (IsExistHDWExe())
                            {
                                if (DebugLog.IsDebug)
                                {
                                    DebugLog.LogDebugMessage("begin run windiags exe version in launchhphwdiagshortdst");
                                }
                                var pcHardwareDiagnosticsWindowsPath = Common.ProgramDataPath() + @"\Microsoft\Windows\Start Menu\Programs\HP Help and Support\HP PC Hardware Diagnostics Windows.lnk";
                                string fileName = Common.GetShortcutTarget(pcHardwareDiagnosticsWindowsPath);

                                //check windiag version first if can support uwp HDD direct run function
                                Version checkVersionWebcam = new Version(Common.GetWindiagVersion(false));//for win32 uwp is different
                                if (checkVersionWebcam >= new Version("1.5.6.0"))
                                {
                                    int maxHddTestWaitTime = 600000; //10Mins is the max running time for a raid config
                                    string argu = "-shortdst";
                                    //-launchpoint=76 is a flag for MS that is launch by HSA client
                                    if (checkVersionWebcam >= new Version("1.6.1.0"))
                                    {
                                        argu = "-shortdst -launchpoint=76";
                                    }
                                    // The test runs on a worker thread. If it does not finish
                                    // within 600000 ms (ten minutes), the results are not parsed.
                                    // Only a finished run calls ParseCeementLogForTest with the
                                    // start time.
                                    if (Task.Run(() => RunTestWithArguments(argu, fileName)).Wait(maxHddTestWaitTime))
                                    {
                                        if (DebugLog.IsDebug)
                                        {
                                            DebugLog.LogDebugMessage("run windiags exe version::HDDTest is finished");
                                        }
                                        ParseCeementLogForTest(dateTimeForNow);
                                    }
                                }
                            }
                            else if (IfUWPWindiagInstalled())
                            {
                                if (DebugLog.IsDebug)
                                {
                                    DebugLog.LogDebugMessage("begin run windiags uwp version in launchhphwdiagshortdst");
                                }

                                Version checkVersionUWP = new Version(Common.GetWindiagVersion(true));
                                int maxHddTestWaitTime = 600000; //10Mins is the max running time for a raid config
                                //launchpoint=76 is a param for the backup pc for launched by third party
                                string protocol = "hpdiags://shortdst";
                                if (checkVersionUWP >= new Version("1.6.1.0"))
                                {
                                    protocol = "hpdiags://shortdst&launchpoint=76";
                                }
                                if (Task.Run(() => RunTestWithArguments("", protocol, true)).Wait(maxHddTestWaitTime))
                                {
                                    if (DebugLog.IsDebug)
                                    {
                                        DebugLog.LogDebugMessage("run windiags uwp version::HDDTest is finished");
                                    }
                                    ParseCeementLogForTest(dateTimeForNow);
                                }
                            }
                            else
                            {
                                DebugLog.LogDebugMessage("windiag UWP not exist. so do nothing.");
                            }

                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("End Run Hdd Test");
                            }
                            // The creator releases here and clears ownsMutex, so finally does not
                            // release a second time. Finally still disposes the handle.
                            mutexHdd.ReleaseMutex();
                            ownsMutex = false;
                            DebugLog.LogDebugMessage("Release the Mutex");
                        }
                        else
                        {
                            DebugLog.LogDebugMessage("try to run windiag again, wait until the first one exist");
                            mutexHdd.WaitOne();
                            ownsMutex = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("Exception in RunHDDTestSilently:" + ex.ToString());
                        }
                    }
                    finally
                    {
                        if (mutexHdd != null)
                        {
                            if (ownsMutex)
                            {
                                mutexHdd.ReleaseMutex();
                            }
                            mutexHdd.Dispose();
                            mutexHdd = null;
                        }
                    }
                    break;

                case "/launchprinterhome":
                    string location = string.Empty;
                    // serialNumber names the subkey. With an empty serial, the Devices key itself
                    // is read.
                    string deviceKeyName = @"Software\HP\HPSF\Devices\" + serialNumber;
                    RegistryKey deviceKey = null;
                    try
                    {
                        deviceKey = Registry.CurrentUser.OpenSubKey(deviceKeyName);
                        if (deviceKey != null)
                        {
                            object tmpobj = deviceKey.GetValue("Location", null);
                            if (tmpobj != null)
                            {
                                location = tmpobj.ToString();
                            }
                        }

                        if(string.IsNullOrEmpty(location))
                        {
                            deviceKeyName = @"Software\" + (IntPtr.Size == 8 ? @"Wow6432Node\" : "") + @"HP\HPActiveSupport\Devices\" + serialNumber;
                            deviceKey = Registry.LocalMachine.OpenSubKey(deviceKeyName);
                            if (deviceKey != null)
                            {
                                object tmpobj = deviceKey.GetValue("Location", null);
                                if (tmpobj != null)
                                {
                                    location = tmpobj.ToString();
                                }
                            }
                        }

                        if (!string.IsNullOrEmpty(location))
                        {
                            // Ping the printer to see if it is online.
                            bool shouldShowOfflineMessage = false;
                            try
                            {
                                Ping ping = new Ping();
                                PingReply pingReply = ping.Send(location, 3000);
                                if (pingReply.Status == IPStatus.Success)
                                {
                                    string url = "http://" + location;
                                    Uri uriResult = new Uri(url);
                                    // A location that produces a query string is not opened, and
                                    // no message is shown in that case.
                                    if (string.IsNullOrEmpty(uriResult.Query))
                                    {
                                        if (DebugLog.IsDebug)
                                        {
                                            DebugLog.LogDebugMessage("No query string valid = true");
                                        }
                                        Process.Start(url);
                                    }
                                }
                                else
                                {
                                    shouldShowOfflineMessage = true;
                                }
                            }
                            catch
                            {
                                shouldShowOfflineMessage = true;
                            }

                            if (shouldShowOfflineMessage)
                            {
                                string messageTitle = "Printer Home Page";
                                MessageBox.Show("Because the printer is not responding, the printer home page is unavailable at this time. Check the printer power and if printer is connected and try again.", messageTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("In Parser.cs, Exception when get location of device:" + Environment.NewLine + ex.ToString());
                        }
                    }
                    finally
                    {
                        if (deviceKey != null)
                        {
                            deviceKey.Close();
                        }
                    }
                    return;

                case "/bingmetricscollect":
                    RegistryKey bingKey = null;
                    string taskBingCheck = null;
                    
                    // Clears BrowserInfos, then stores whatever GetBrowserErrorInfo reports. An
                    // empty report leaves the value absent.
                    bingKey = Registry.LocalMachine.OpenSubKey(DORDALIO_HKLM, true);
                    bingKey.DeleteValue("BrowserInfos", false);

                    taskBingCheck = BingMetrics.GetBrowserErrorInfo();

                    if (!string.IsNullOrEmpty(taskBingCheck))
                    {
                        bingKey.SetValue("BrowserInfos", taskBingCheck);
                    }

                    break;

                case "/chrome":
                    UpdateRegistryForChromePlugin(mainAPPPath);
                    break;

                case "/ispsdrpresent":
                    SetIsPSDRPresentKey(mainAPPPath);
                    break;

                case "/perfmon":
                    // Each tool case supplies a System32 executable, a name and description for
                    // the task used on the elevated path, and optional arguments, and
                    // LaunchResourceWithLowPrivilege handles the rest.
                    string perfmonPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "perfmon.exe");
                    const string perfmonName = "PerfMon";
                    const string perfmonDescription = "Launches Resource Monitor.";
                    const string perfmonParameters = "/res";
                    LaunchResourceWithLowPrivilege(perfmonName, perfmonDescription, perfmonPath, perfmonParameters);
                    break;

                case "/sysprops":
                    string systemPropsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "SystemPropertiesComputerName.exe");
                    const string systemPropsName = "SysProps";
                    const string systemPropsDescription = "Launches system properties window.";
                    LaunchResourceWithLowPrivilege(systemPropsName, systemPropsDescription, systemPropsPath, null);
                    break;

                case "/securitycenter":
                    string securityCenterPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "Control.exe");
                    const string securityCenterName = "SecurityCenter";
                    const string securityCenterDescription = "Launches Security and Maintenance control panel.";
                    const string securityCenterParameters = "/name Microsoft.SecurityCenter";
                    LaunchResourceWithLowPrivilege(securityCenterName, securityCenterDescription, securityCenterPath, securityCenterParameters);
                    break;

                case "/diskcleanup":
                    string diskCleanupPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "cleanmgr.exe");
                    const string diskCleanupName = "DiskCleanup";
                    const string diskCleanupDescription = "Launches disk cleanup tool.";
                    LaunchResourceWithLowPrivilege(diskCleanupName, diskCleanupDescription, diskCleanupPath, null);
                    break;

                case "/useraccounts":
                    string userAccountsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "Control.exe");
                    const string userAccountsName = "UserAccounts";
                    const string userAccountsDescription = "Launches control panel user accounts.";
                    const string userAccountsParameters = "userpasswords";
                    LaunchResourceWithLowPrivilege(userAccountsName, userAccountsDescription, userAccountsPath, userAccountsParameters);
                    break;

                case "/hpuserguide":
                    UserGuide userGuide = new UserGuide();
                    userGuide.LaunchUserGuide();
                    break;

                case "/unregmokservice":
                    McAfeeAPI.UnRegisterOldMcAfeeService();
                    break;

                case "/defaultbrowser":
                    // Clears defaultBrowser, then writes the text form of GetDefaultBrowserV2's
                    // result when that text is not empty.
                    RegistryKey dordaLio = Registry.LocalMachine.OpenSubKey(DORDALIO_HKLM,true);
                    dordaLio.DeleteValue("defaultBrowser", false);
                    var defaultBrowser = BingMetrics.GetDefaultBrowserV2();
                    string strTemp = defaultBrowser.ToString();
                    if (!string.IsNullOrEmpty(strTemp))
                    {
                        dordaLio.SetValue("defaultBrowser", strTemp);
                    }
                    break;

                default:
                    try
                    {
                        // An empty action does nothing.
                        if (!string.IsNullOrEmpty(action))
                        {
                            if (action.StartsWith("/cb_"))
                            {
                                // Rebuilds the action from context by dropping its first four
                                // characters and adding a slash. Context holds the raw first
                                // argument unless an '&' pair replaced it with the lowercased
                                // action text.
                                action = @"/" + context.Substring(4);
                                try
                                {
                                    string programFilesPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);

                                    // On a 64-bit system the 32-bit Program Files folder is used.
                                    // The check avoids adding ' (x86)' twice when this process is
                                    // already 32-bit.
                                    if (Is64BitSystem && programFilesPath.IndexOf(" (x86)") == -1)//for x86 os,(x86) will be not existed
                                    {
                                        programFilesPath = programFilesPath + " (x86)";
                                    }

                                    string appPath = string.Empty;

                                    string appPath1 = programFilesPath + "\\HP\\HP Recovery Manager" + "\\rebecca.exe";
                                    string appPath2 = programFilesPath + "\\MellaDor\\HP Recovery Manager\\rebecca.exe";
                                    string appPath3 = programFilesPath + "\\MellaDor\\Recovery\\RecoveryMgr.exe";
                                    var useNewParam = false;
                                    // The candidates are tried in order. Only the third one
                                    // receives the rebuilt action as its argument.
                                    if (File.Exists(appPath1)) //path for win8 and 10
                                    {
                                        appPath = appPath1;
                                    }
                                    else if (File.Exists(appPath2))
                                    {
                                        appPath = appPath2;
                                    }
                                    else if (File.Exists(appPath3))
                                    {
                                        appPath = appPath3;
                                        useNewParam = true;
                                    }

                                    if (string.IsNullOrEmpty(appPath) || !File.Exists(appPath))
                                    {
                                        break;
                                    }

                                    // The tool starts only when Validation.VerifyHPSignature
                                    // accepts one of the listed signer names. Otherwise the case
                                    // ends without any message.
                                    if (Security.Validation.VerifyHPSignature(appPath, "cyberlink") || Security.Validation.VerifyHPSignature(appPath, "mellador") || Security.Validation.VerifyHPSignature(appPath, "mellador") || Security.Validation.VerifyHPSignature(appPath, "hp inc"))
                                    {
                                        ProcessStartInfo processStartInfo = new ProcessStartInfo();
                                        if (useNewParam)
                                        {
                                            processStartInfo.Arguments = action;
                                        }
                                        processStartInfo.FileName = appPath;
                                        Process process = new Process();
                                        process.StartInfo = processStartInfo;
                                        process.Start();
                                        break;
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                                catch
                                {
                                    break;
                                }
                            }
                            // '/hp_' names an executable inside the recovery folder, and the text
                            // after the prefix is the file name. Example: '/hp_tool.exe' looks for
                            // 'tool.exe'.
                            if (action.StartsWith("/hp_"))
                            {
                                action = action.Substring(4);
                                try
                                {
                                    string programFilesPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                                    string recoveryFolder = programFilesPath + "\\MellaDor\\HP Recovery Manager";
                                    string appPath = recoveryFolder + "\\" + action;
                                    // On a 64-bit system the 32-bit Program Files folder is tried
                                    // next. A file missing from both places ends the case.
                                    if (!File.Exists(appPath))
                                    {
                                        if (Is64BitSystem)
                                        {
                                            if (programFilesPath.IndexOf(" (x86)") > 0)
                                            {
                                                recoveryFolder = programFilesPath + "\\MellaDor\\HP Recovery Manager";
                                                appPath = recoveryFolder + "\\" + action;
                                            }
                                            else
                                            {
                                                recoveryFolder = programFilesPath + " (x86)" + "\\MellaDor\\HP Recovery Manager";
                                                appPath = recoveryFolder + "\\" + action;
                                            }

                                            if (!File.Exists(appPath))
                                            {
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            break;
                                        }
                                    }

                                    // Both paths are resolved, and a file that lands outside the
                                    // folder is refused. Example: '..\x.exe' resolves to the
                                    // parent folder and is not started.
                                    if (!IsInsideFolder(recoveryFolder, appPath))
                                    {
                                        break;
                                    }

                                    if (Security.Validation.VerifyHPSignature(appPath, "mellador") || Security.Validation.VerifyHPSignature(appPath, "mellador") || Security.Validation.VerifyHPSignature(appPath, "hp inc"))
                                    {
                                        ProcessStartInfo processStartInfo = new ProcessStartInfo();
                                        // The serial number, when known, is the only argument
                                        // passed.
                                        if (!string.IsNullOrEmpty(serialNumber))
                                        {
                                            processStartInfo.Arguments = serialNumber;
                                        }
                                        processStartInfo.FileName = appPath;
                                        Process process = new Process();
                                        process.StartInfo = processStartInfo;
                                        process.Start();
                                        break;
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                                catch
                                {
                                    break;
                                }
                            }

                            // Any other action opens a web page named by the action without its
                            // leading slash. Example: '/support' becomes 'support'.
                            if (action[0] == '/')
                            {
                                action = action.Substring(1, action.Length - 1);
                            }
                            OpenWebBrowserWithLowPrivilege(action);
                        }
                    }
                    catch
                    {

                    }
                    break;
            }
        }

        /// <summary>
        /// True when filePath resolves to a location under folder. The folder gets exactly one
        /// trailing backslash before the prefix test, so 'Manager2\x.exe' does not count as inside
        /// 'Manager'. The comparison ignores case.
        /// </summary>
        private static bool IsInsideFolder(string folder, string filePath)
        {
            string fullFolder = Path.GetFullPath(folder).TrimEnd('\\') + "\\";
            string fullPath = Path.GetFullPath(filePath);
            return fullPath.StartsWith(fullFolder, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Checks the Administrators role of the current token. This check splits the elevated
        /// paths from the direct paths in the helpers below.
        /// </summary>
        private bool IsAdministrator()
        {
            bool isAdmin = new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("isAdministrator: " + isAdmin);
            }
            return isAdmin;
        }

        /// <summary>
        /// Check process is run by admin.
        /// If the process is in Administration group, will return true.
        /// If the process is not in Administration group, will return false.
        /// </summary>
        /// <returns></returns>
        private bool IsUserAdministrator()
        {
            // Returns true on the first claim whose value equals the Administrators SID string,
            // and false when no claim matches.
            SecurityIdentifier isMember = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
            foreach (Claim c in WindowsIdentity.GetCurrent().Claims)
            {
                if (c.Value == isMember.Value)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("isUserAdministrator: admin");
                    }
                    return true;
                }
            }
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("isUserAdministrator: non-admin");
            }
            return false;
        }
        /// <summary>
        /// If current user is admin, will use Tast to start a new process as non-admin for opening web browser.
        /// If current user is not admin, will directly open web browser.
        /// </summary>
        /// <param name="action"></param>
        private void OpenWebBrowserWithLowPrivilege(string action)
        {
            try
            {
                // When elevated and not yet relaunched, this executable reruns as the logged-on
                // user with the same arguments plus the marker, and that copy reaches the RegURL
                // branch. The task is removed after a fixed 5-second pause.
                if (IsAdministrator()) //DORDALIO is running as administrator
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("LordaRix - Parser.cs - OpenWebBrowserWithLowPrivilege() - LordaRix was launched as administrator.");
                    }

                    #region Open Website
                    if (_isLaunchedByTask)
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("LordaRix - Parser.cs - OpenWebBrowserWithLowPrivilege() - DORDALIO Launcher was launched by instant task. Open the web page directly.");
                        }

                        new RegURL().OpenRegURL(action, serialNumber, ""); // Invoke RegURL.exe to open corresponding web page.
                    }
                    else
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("LordaRix - Parser.cs - OpenWebBrowserWithLowPrivilege() - Create task to open web page without elevated.");
                        }
                        // Path of the running executable, rebuilt from the base directory and the
                        // app domain's friendly name.
                        string lordaRixFullPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, AppDomain.CurrentDomain.FriendlyName);
                        TaskCreator.CreateInstantTaskForLoggedOnUser("DORDALIO Launcher", "Run DORDALIO Launcher", lordaRixFullPath, _launcherArgs + _launchedByTaskFlag);
                        TaskCreator.StartTask("DORDALIO Launcher");
                        Thread.Sleep(5000);
                        TaskCreator.RemoveTask("DORDALIO Launcher");
                    }
                    #endregion Open Website
                }
                else //DORDALIO is not running as administrator
                {
                    new RegURL().OpenRegURL(action, serialNumber, ""); // Invoke RegURL.exe to open corresponding web page.
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("LordaRix - Parser.cs - OpenWebBrowserWithLowPrivilege() - Exception: " + ex.Message);
                }
            }
        }
        /// <summary>
        /// LordaRix runs as SYSTEM account. We create an instant task to run LordaRix with logged on user.
        /// This is usually for opening web page or launching UI.
        /// </summary>
        private void RestartByInstantTask()
        {
            try
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("LordaRix - Parser.cs - RestartByInstantTask() - Create instant task to run LordaRix without elevated.");
                }

                // Same relaunch as the elevated web path, used for commands that must run as the
                // logged-on user. The fixed 5-second pause is all the wait before the task
                // definition is removed.
                string lordaRixFullPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, AppDomain.CurrentDomain.FriendlyName);
                TaskCreator.CreateInstantTaskForLoggedOnUser("DORDALIO Launcher", "Run DORDALIO Launcher", lordaRixFullPath, _launcherArgs + _launchedByTaskFlag);
                TaskCreator.StartTask("DORDALIO Launcher");
                Thread.Sleep(5000);
                TaskCreator.RemoveTask("DORDALIO Launcher");
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("LordaRix - Parser.cs - RestartByInstantTask() - Exception: " + ex.Message);
                }
            }
        }
        /// <summary>
        /// Reruns the same command through an elevated instant task with its own name. It waits 5
        /// seconds, then checks up to 6000 times, 100 ms apart, for the task to stop before
        /// removing it. When this returns, the elevated run has ended or about ten minutes have
        /// passed.
        /// </summary>
        private void RestartToRunAsAdministrator()
        {
            try
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("LordaRix - Parser.cs - RestartToRunAsAdministrator() - Create instant task to run LordaRix as administrator");
                }

                string lordaRixFullPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, AppDomain.CurrentDomain.FriendlyName);
                string taskName = "DORDALIO Launcher for HDD";
                TaskCreator.CreateInstantTask(taskName, "Run DORDALIO Launcher", lordaRixFullPath, _launcherArgs + _launchedByTaskFlag, true);
                TaskCreator.StartTask(taskName);
                //wait until task is finished
                Thread.Sleep(5000);
                for (int i = 0; i < 6000; i++)//continue check for no more than 10mins=600s
                {
                    if (!TaskCreator.IsTaskRunning(taskName))
                    {
                        break;
                    }
                    Thread.Sleep(100);
                }
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("LordaRix - Parser.cs - RestartToRunAsAdministrator() - Instant task finished.");
                }
                TaskCreator.RemoveTask(taskName);
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("LordaRix - Parser.cs - RestartToRunAsAdministrator() - Exception: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Starts a system tool without elevation. Non-elevated runs, and copies that were
        /// relaunched, start it directly. An elevated first run creates a per-resource instant task
        /// that reruns this executable with the marker. The path and arguments are not passed to
        /// the task; the rerun copy derives them again from the original action.
        /// </summary>
        private void LaunchResourceWithLowPrivilege(string resourceName, string resourceDescription, string resourceFullPath, string resourceParameters)
        {
            try
            {
                if (IsAdministrator()) //DORDALIO is running as administrator
                {
                    #region Open Resource
                    if (_isLaunchedByTask)
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("LordaRix - Parser.cs - LaunchResourceWithLowPrivilege() - LordaRix was launched by instant task. Start process for resource directly.");
                        }

                        StartProcess(resourceFullPath, resourceParameters);
                    }
                    else
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("LordaRix - Parser.cs - LaunchResourceWithLowPrivilege() - Create task to launch LordaRix without elevated.");
                        }
                        string lordaRixFullPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, AppDomain.CurrentDomain.FriendlyName);
                        string taskName = "DORDALIO Launcher for " + resourceName;
                        TaskCreator.CreateInstantTask(taskName, resourceDescription, lordaRixFullPath, _launcherArgs + _launchedByTaskFlag, false);
                        TaskCreator.StartTask(taskName);
                        Thread.Sleep(5000);
                        TaskCreator.RemoveTask(taskName);
                    }
                    #endregion Open Resource
                }
                else //DORDALIO is not running as administrator
                {
                    StartProcess(resourceFullPath, resourceParameters);
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("LordaRix - Parser.cs - LaunchResourceWithLowPrivilege() - Exception: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Deletes the same Events.json that ParseCeementLogForTest writes, so the next test run
        /// starts with no previous events. Errors are only logged.
        /// </summary>
        private void DeleteEventsJsonFile()
        {
            try
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Delete Events Json File in Launcher");
                }
                string filePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\HP\HP Support Framework\Devices" + @"\Events.json";
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception DeleteEventsJsonFile in launcher:" + ex.ToString());
                }
            }
        }
        /// <summary>
        /// setup registry for hp network check
        /// </summary>
        /// <param name="mainAPPPath"></param>
        private void UpdateRegistryForChromePlugin(string mainAPPPath)
        {
            try
            {
                // The manifest file name ends in .x64.json on a 64-bit system and in .json
                // otherwise.
                string jsonFilePath = mainAPPPath + @"Resources\HPNetworkCheck\Resources\ProcessHolder\com.hp.network.check." + (Is64BitSystem ? @"x64.json" : @"json");
                // Opens HKLM in the view that matches the operating system, so on a 64-bit system
                // the host key goes to the 64-bit hive even from a 32-bit process.
                RegistryKey localMachineRegistryKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, Is64BitSystem ? RegistryView.Registry64 : RegistryView.Registry32);

                RegistryKey chromeHostKey = localMachineRegistryKey.OpenSubKey
                    (@"SOFTWARE\Google\Chrome\NativeMessagingHosts\com.hp.network.check", true);

                //this key holds location of json to be used for adding a new proces to Chrome's proces list
                if (chromeHostKey != null)
                {
                    DebugLog.LogDebugMessage("chrome sub key com.hp.network.check is existed and update its value");
                    // The key's default value holds the manifest path that the browser reads to
                    // locate the native messaging host.
                    chromeHostKey.SetValue("", jsonFilePath);
                }
                else
                {
                    DebugLog.LogDebugMessage("create sub key com.hp.network.check for Chrome");
                    chromeHostKey = localMachineRegistryKey.CreateSubKey(@"SOFTWARE\Google\Chrome\NativeMessagingHosts\com.hp.network.check");
                    chromeHostKey.SetValue("", jsonFilePath);
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception UpdateRegistryForChromePlugin in launcher:" + ex.ToString());
                }
            }
        }

        /// <summary>
        /// Setting registry HKLM:\SOFTWARE\HP\HPActiveSupport\IsPSDRPresent
        /// </summary>
        /// <param name="mainAppPath">DORDALIO folder</param>
        private static void SetIsPSDRPresentKey(string mainAppPath)
        {
            bool isPSDPPresnet = false;

            try
            {
                string dllPath = mainAppPath + "Modules\\PSDR\\PrintScanDoctor.dll";
                if (File.Exists(dllPath))
                {
                    FileVersionInfo itemFvi = System.Diagnostics.FileVersionInfo.GetVersionInfo(dllPath);

                    var dllFileVersion = itemFvi.FileVersion;
                    var dllFileVersionSplitLengh = dllFileVersion.Split('.').Count();
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("print scan doctor dll fileversion is:" + dllFileVersion + "_" + dllFileVersionSplitLengh);
                    }

                    var dllFileVersionNew = new Version(itemFvi.FileVersion);
                    if ((dllFileVersionSplitLengh == 4 && dllFileVersionNew >= new Version("3.2.0.0")) || ((dllFileVersionSplitLengh == 3 && dllFileVersionNew >= new Version("3.2.0"))))
                    {
                        isPSDPPresnet = true;
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("set PSDRPresent key Successfully:");
                        }
                    }
                    else
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("not set PSDRPresent key");
                        }
                    }
                }
                else
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("print scan doctor dll is not present");
                    }
                }
                RegistryKey regkey = Registry.LocalMachine.OpenSubKey(DORDALIO_HKLM,true);
                // Written as a bool, which is stored as the string True or False.
                regkey.SetValue("IsPSDRPresent", isPSDPPresnet);
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in SetPSDRPresentKey method:" + ex.Message);
                }
            }
        }
        #region Display HAM/Agent To Front

        #region Unmanaged functions
        /// <summary>
        /// Returns a window's title, using a buffer sized to the text length plus one for the
        /// terminator. A length of zero, which includes failure, gives an empty string.
        /// </summary>
        public static string GetWindowText(IntPtr hWnd)
        {
            int size = GetWindowTextLength(hWnd);
            if (size > 0)
            {
                var builder = new StringBuilder(size + 1);
                GetWindowText(hWnd, builder, builder.Capacity);
                return builder.ToString();
            }

            return String.Empty;
        }
        /// <summary>
        /// Find all windows that match the given filter
        /// </summary>
        /// <param name="filter"> A delegate that returns true for windows
        ///    that should be returned and false for windows that should
        ///    not be returned</param>
        public static IEnumerable<IntPtr> FindWindows(EnumWindowsProc filter)
        {
            // Filled synchronously: EnumWindows returns only after the callback has seen every
            // top-level window, so the list is complete when it is returned.
            List<IntPtr> windows = new List<IntPtr>();

            EnumWindows(delegate (IntPtr wnd, IntPtr param)
            {
                if (filter(wnd, param))
                {
                    // only add the windows that pass the filter
                    windows.Add(wnd);
                }

                // but return true here so that we iterate all windows
                return true;
            }, IntPtr.Zero);

            return windows;
        }

        /// <summary>
        /// Find all windows that contain the given title text
        /// </summary>
        /// <param name="titleText"> The text that the window title must contain.</param>
        public static IEnumerable<IntPtr> FindWindowsWithText(string titleText)
        {
            // Only the window title is lowercased, so titleText must already be lowercase to
            // match.
            return FindWindows(delegate (IntPtr wnd, IntPtr param)
            {
                return GetWindowText(wnd).ToLowerInvariant().Contains(titleText);
            });
        }
        #endregion 
        #endregion Display HAM To Front
    }

}
