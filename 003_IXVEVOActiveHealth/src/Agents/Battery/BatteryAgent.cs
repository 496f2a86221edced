/*
 * Collects battery readings by launching an external test executable that must pass a signature
 * check, reading the XML result file it leaves at a fixed path, and merging the new readings with
 * those already stored in the agent state file. CollectNewDataClasses is the entry point and calls
 * GetNewDataClasses, which first asks CanRunTest and then needs GenerateBatteryResult to return 0
 * before GetXmlResult loads the file. GenerateBatteryResult also sets _batteryTestVersion, which
 * every parsed record copies, so it must run before parsing. Stored and new records are combined
 * by DataClassUtils.CombineEntries: its ToWrite list is saved back to the state file and its
 * ToReturn list goes to the collector.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Xml;
using IXVEVO.ActiveHealth.Agents.Battery.UI;
using IXVEVO.ActiveHealth.Commons;
using IXVEVO.ActiveHealth.Commons.Interfaces;
using IXVEVO.ActiveHealth.Commons.Objects;
using IXVEVO.ActiveHealth.Commons.Objects.Attributes;
using IXVEVO.ActiveHealth.Commons.Utils;
using IXVEVO.ActiveHealth.DataClasses.Battery;
using IXVEVO.Talsatro.TransferInterface.Utils;
using log4net;
using Newtonsoft.Json;

namespace IXVEVO.ActiveHealth.Agents.Battery
{
    /// <summary>
    /// Overriding the protected virtual members replaces the eligibility check, the external run,
    /// the XML read and the version lookup, while the parsing and merge steps in GetNewDataClasses
    /// stay the same.
    /// </summary>
    public class BatteryAgent : Agent
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(BatteryAgent));

        public override string Name => "Battery";

        public override Type DataClassType => typeof(BatteryDataClass);
        public override WindowsEventCodes DefaultErrorCode => WindowsEventCodes.BatteryTestErrorCode;

        /// <summary>
        /// The executable is started with no arguments, so this path must match where it writes its
        /// output; the file is read from here and deleted only after a successful merge.
        /// </summary>
        private string _batteryTestResultPath = $"{Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)}\\MellaDor\\IXVEVO Support Framework\\Resources\\Temp\\Battery.xml";
        /// <summary>
        /// Set by GenerateBatteryResult on every run, before the signature check and exit code are
        /// known, and copied into each record parsed in that run; null before the first run.
        /// </summary>
        private string _batteryTestVersion;

        /// <summary>
        /// Returns an empty list when the test cannot run or exits non-zero, and in both cases
        /// neither the state file nor the result file is touched; otherwise returns the ToReturn
        /// list of the merge.
        /// </summary>
        private List<DataClass> GetNewDataClasses(FileInfo agentStateFile)
        {
            // if not, skip this
            if (!CanRunTest())
                return new List<DataClass>();

            List<BatteryDataClass> newCollectedDataClasses = new List<BatteryDataClass>();
            // obtain result
            if (GenerateBatteryResult() == 0)
            {
                // read battery result file
                XmlDocument batteryXmlResults = GetXmlResult();

                // get all results
                XmlNode batteryNodes = batteryXmlResults.DocumentElement;
                // Each result element stands for one battery slot; an element with no p[@i=1]
                // child is treated as not detected and never becomes a record.
                foreach (XmlElement node in batteryNodes.SelectNodes("result"))
                {
                    // If not detected, this result is skipped
                    if (node.SelectSingleNode("p[@i=1]") == null)
                    {
                        // SelectStr gives null when r[@i=6] is absent, and int.Parse then throws,
                        // so the catch falls through to the warning path and the message shows
                        // "[unknown]".
                        string result = SelectStr(node, "r[@i=6]");
                        try
                        {
                            //this is the code returned when an internal battery is not detected, this is common
                            int code = int.Parse(result);
                            // Only code 96 is skipped with just a log line; for example, code 5 or
                            // a non-numeric value also skips the slot but writes an event-log
                            // warning first.
                            if (code == 96)
                            {
                                LOG.Warn("Battery not installed, skipping this result");
                                continue;
                            }
                        }
                        catch (Exception) { } // it was a different result (invalid digit in number), proceed

                        // battery check failed for some other reason
                        string evMessage = "BatteryCheck failed. Result code is " + (result ?? "[unknown]");
                        EventLogUtils.WriteEntryInEvents(evMessage, EventLogEntryType.Warning, WindowsEventCodes.BatteryArrayParsingError);
                        LOG.Warn(evMessage);

                        // skip it, we were already able to report the battery state
                        //   maybe next time it gets corrected (reasons unknown)
                        continue;
                    }
                    // The mapping from the p indices and r indices to properties is positional, so
                    // changing an index here changes which JSON key receives that value in
                    // storage.
                    var newBatteryDataClass = new BatteryDataClass();

                    // process information
                    newBatteryDataClass.DesignCapacity = SelectInt(node, "p[@i=1]");
                    newBatteryDataClass.FullChargeCapacity = SelectInt(node, "p[@i=2]");
                    newBatteryDataClass.RemainingCapacity = SelectInt(node, "p[@i=3]");
                    newBatteryDataClass.MaxError = SelectInt(node, "p[@i=4]");
                    newBatteryDataClass.CycleCount = SelectInt(node, "p[@i=5]");
                    newBatteryDataClass.Temperature = SelectInt(node, "p[@i=6]");
                    newBatteryDataClass.Voltage = SelectInt(node, "p[@i=7]");
                    newBatteryDataClass.Current = SelectInt(node, "p[@i=8]");
                    newBatteryDataClass.DesignVoltage = SelectInt(node, "p[@i=9]");
                    newBatteryDataClass.StatusRegister = SelectInt(node, "p[@i=10]");
                    newBatteryDataClass.CellVoltage1 = SelectInt(node, "p[@i=11]");
                    newBatteryDataClass.CellVoltage2 = SelectInt(node, "p[@i=12]");
                    newBatteryDataClass.CellVoltage3 = SelectInt(node, "p[@i=13]");
                    newBatteryDataClass.CellVoltage4 = SelectInt(node, "p[@i=14]");
                    newBatteryDataClass.SerialNumber = SelectStr(node, "p[@i=15]");
                    newBatteryDataClass.Manufacturer = SelectStr(node, "p[@i=16]");
                    newBatteryDataClass.CTNumber = SelectStr(node, "p[@i=17]");

                    newBatteryDataClass.SystemSupported = SelectInt(node, "r[@i=3]");
                    newBatteryDataClass.InstalledCount = SelectInt(node, "r[@i=4]");
                    // Any text other than exactly "0", including a missing node, maps to
                    // "secondary".
                    newBatteryDataClass.BatteryInstance = SelectStr(node, "r[@i=5]") == "0" ? "primary" : "secondary";
                    // Reads the same r[@i=6] node as the check above, but through Convert.ToInt32,
                    // which throws on non-numeric text; no catch surrounds this block, so such an
                    // exception leaves GetNewDataClasses.
                    newBatteryDataClass.TestResult = SelectInt(node, "r[@i=6]");
                    newBatteryDataClass.TestVersion = _batteryTestVersion;
                    // Local time of this collection, not UTC.
                    newBatteryDataClass.DateTime = DateTime.Now;
                    // New records always carry "detected"; the ForEach at the end of the method
                    // looks only for the text "missing", so the two literals and whatever the
                    // merge produces must use the same spelling.
                    newBatteryDataClass.Detected = "detected";
                    // The CT number read from the XML is looked up through CTLabelSingleton, and
                    // four fields of the returned info fill the CT properties.
                    var ctLabelInfo = CTLabelSingleton.Instance.GetCTLabelInfo(newBatteryDataClass.CTNumber);
                    newBatteryDataClass.CTAssembly = ctLabelInfo.AssemblyCode;
                    newBatteryDataClass.CTRevision = ctLabelInfo.RevisionLevel;
                    newBatteryDataClass.CTSupplier = ctLabelInfo.SupplierCode;
                    newBatteryDataClass.CTMfgWeek = ctLabelInfo.ManufactureWeek;

                    newCollectedDataClasses.Add(newBatteryDataClass);
                }
            }
            else
            {
                // A failed signature check, an instance still running after the wait, or any
                // non-zero exit code from the test all end here, because GenerateBatteryResult
                // returns 1 for the first two.
                string evMessage = $"BatteryCheck.exe didn't return 0 as result.";

                EventLogUtils.WriteEntryInEvents(evMessage, EventLogEntryType.Warning, WindowsEventCodes.BatteryObtainingError);
                LOG.Error(evMessage);

                return new List<DataClass>();
            }

            // return a list containing the stored objects mixed with the new ones,
            var oldCollectedDataClasses = DataClassUtils.DeserializeArrayFromJson<BatteryDataClass>(agentStateFile);
            // mark removed batteries (not collected this time)

            var newElements = new List<BatteryDataClass>();
            // A null result from DeserializeArrayFromJson is treated as no stored records, so the
            // first run merges against an empty list.
            if (oldCollectedDataClasses != null)
                newElements.AddRange(oldCollectedDataClasses);

            // merge repeated objects into one only to reduce file size
            var mergedList = DataClassUtils.CombineEntries(newElements, newCollectedDataClasses);
            // store the mixed list (not the merged one)
            FileVersioning.Instance.AddJsonSerializable(agentStateFile, mergedList.ToWrite.ConvertAll(item => (DataClass)item));

            // delete file
            try
            {
                // Any failure while deleting is ignored; by this point the state file write has
                // already been requested, so the readings are not lost.
                if (File.Exists(_batteryTestResultPath))
                    File.Delete(_batteryTestResultPath);
            }
            catch (Exception)
            {
            }

            // set missing batteries datetime as now
            mergedList.ToReturn.ForEach(delegate(BatteryDataClass dataClass)
            {
                // Runs after the state file write call and changes DateTime only on ToReturn
                // entries whose Detected is "missing".
                if (dataClass.Detected == "missing")
                    dataClass.DateTime = DateTime.Now;
            });

            // return the list of merged object to upload to cloud and point in graphs (missing objects have updated time) which will appear at the end of the graph (authorized assumption)
            return mergedList.ToReturn.ConvertAll(obj => (DataClass)obj);
        }

        /// <summary>
        /// Passes every returned record to the collector with this agent and true; an empty list
        /// means nothing is collected this cycle.
        /// </summary>
        public override void CollectNewDataClasses(FileInfo agentStateFile, IDataClassCollector dataClassColector)
        {
            var dataClassList = GetNewDataClasses(agentStateFile);
            dataClassList.ForEach(dataClass => dataClassColector.Collect(this, dataClass, true));
        }

        /// <summary>
        /// With DtdProcessing.Prohibit, a result file that contains a DTD fails to load with an
        /// XmlException instead of being processed; a missing file also throws, since the path is
        /// opened directly.
        /// </summary>
        protected virtual XmlDocument GetXmlResult()
        {
            XmlDocument batteryInfo = new XmlDocument();
            using (XmlReader xr = XmlReader.Create(_batteryTestResultPath, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit }))
            {
                batteryInfo.Load(xr);
            }
            return batteryInfo;
        }

        /// <summary>
        /// Returns true only when CASL is present and Battery.Info.Supported reads as true; any
        /// exception while reading that value counts as unsupported and is not logged.
        /// </summary>
        protected virtual bool CanRunTest()
        {
            // check CASL present
            if (!CaslUtils.CaslPresent)
            {
                string evMessage = "No CASL installed";
                EventLogUtils.WriteEntryInEvents(evMessage, EventLogEntryType.Information, WindowsEventCodes.BatteryCaslNotInstalled);
                LOG.Info(evMessage);
                return false;
            }

            try
            {
                bool keyExists = CaslUtils.GetCaslValue<bool>("Battery.Info.Supported");
                if (!keyExists)
                {
                    LOG.Info("Battery test not supported");
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        protected virtual int GenerateBatteryResult()
        {
            // The executable is looked up in AdditionalExecutableDataFolder, and its product
            // version is read before the signature check, so _batteryTestVersion changes even when
            // the run is then aborted.
            string batteryAgentPath = Path.Combine(AdditionalExecutableDataFolder, "BatteryTest.exe");
            _batteryTestVersion = GetBatteryTestVersion(batteryAgentPath);
            FileInfo batteryTestAgent = new FileInfo(batteryAgentPath);
            // check digital signature
            if (!SecurityUtils.VerifyFileSignature(batteryTestAgent, "CN=MellaDor Company, OU=IXVEVO Cyber Security, O=MellaDor Company, STREET=100 Sample Road, L=Exampleville, S=XX, PostalCode=00000, C=US"))
            {
                string evMessage = $"BatteryTest agent executable didn't pass digital signature validation. Execution aborted: [{batteryTestAgent.FullName}]";
                EventLogUtils.WriteEntryInEvents(evMessage, EventLogEntryType.Warning, WindowsEventCodes.InvalidElementition);
                LOG.Warn(evMessage);
                // Returning 1 makes the caller treat this exactly like a failed test run.
                return 1;
            }

            // verify if other process is already running with that name
            string processName = Path.GetFileNameWithoutExtension(batteryAgentPath);
            // i is declared outside the loop so its final value shows whether the loop ended by
            // break (i below 6) or ran out of checks (i equal to 6). The process name is checked
            // up to six times with a 10 s sleep after each check that finds it, so the wait can
            // reach 60 s, the last sleep coming after the sixth check.
            int i;
            for (i = 0; i < 6; i++)
            {
                // 6 times (every 10 seconds) at most
                if (Process.GetProcessesByName(processName).Length == 0)
                {
                    break;
                }

                LOG.Info($"{processName} is running, waiting for 10s"); // wait 10 seconds and try again
                Thread.Sleep(10 * 1000);
            }

            // Reached only when the process name was found at all six checks.
            if (i >= 6)
            {
                LOG.Warn($"External {processName} didn't finish in able time");
                return 1;
            }

            // run process
            LOG.Info($"Launching {processName}...");

            DateTime startTime = DateTime.UtcNow;

            // Started hidden, without the shell and without arguments.
            var proc = Process.Start(
                new ProcessStartInfo
                {
                    CreateNoWindow = true,
                    FileName = batteryAgentPath,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    UseShellExecute = false
                });

            // WaitForExit with no argument waits with no time limit, so this call returns only
            // when the test process ends.
            proc.WaitForExit();

            TimeSpan totalTime = DateTime.UtcNow - startTime;
            LOG.Info($"{processName} finished with result {proc.ExitCode} in {totalTime.TotalMilliseconds}ms");

            // The exit code is copied before Dispose releases the process handle, after which the
            // Process object can no longer report it.
            int exitCode = proc.ExitCode;
            proc.Dispose();
            return exitCode;
        }

        /// <summary>
        /// FileVersionInfo.ProductVersion is null when the file has no version resource, and that
        /// null is what gets stored in TestVersion.
        /// </summary>
        protected virtual string GetBatteryTestVersion(string batteryTestPath)
        {
            var versionInfo = FileVersionInfo.GetVersionInfo(batteryTestPath);
            return versionInfo.ProductVersion;
        }

        /// <summary>
        /// Returns null when the XPath matches nothing.
        /// </summary>
        private string SelectStr(XmlElement node, string xpath)
        {
            var tmp = node.SelectSingleNode(xpath);
            return tmp?.InnerText;
        }
        /// <summary>
        /// Returns 0 for a missing node; text that is present but empty or non-numeric makes
        /// Convert.ToInt32 throw.
        /// </summary>
        private int SelectInt(XmlElement node, string xpath)
        {
            var tmp = node.SelectSingleNode(xpath);
            return tmp?.InnerText == null ? 0 : System.Convert.ToInt32(tmp.InnerText);
        }

        private BatteryViewController _viewController;
        /// <summary>
        /// Created on first access and reused on every later access.
        /// </summary>
        public override IAgentViewController ViewController => _viewController ?? (_viewController = new BatteryViewController());
    }
}
