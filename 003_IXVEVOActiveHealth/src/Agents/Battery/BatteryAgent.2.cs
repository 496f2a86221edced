/*
 * Runs an external battery test executable, parses the XML it writes, and turns each result
 * element into a BatteryDataClass that is merged with the entries kept in the agent state file.
 * CollectNewDataClasses calls GetNewDataClasses, which first calls GenerateBatteryResult to check
 * CASL support, verify the executable's signature, wait out any running instance and launch it.
 * Only on exit code 0 are records read from the XML via GetXmlResult; otherwise an empty list is
 * returned and the state file is left untouched. GenerateBatteryResult stores the executable's
 * product version in _batteryTestVersion, which stamps every new record, so it must run before the
 * records are built.
 */
using IXVEVO.ActiveHealth.Commons;
using IXVEVO.ActiveHealth.Commons.Interfaces;
using IXVEVO.ActiveHealth.Commons.Objects;
using IXVEVO.ActiveHealth.Commons.Utils;
using IXVEVO.ActiveHealth.DataClasses.Battery;
using IXVEVO.Talsatro.TransferInterface.Utils;
using log4net;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Xml;

namespace IXVEVO.ActiveHealth.Agents.Battery
{
    public class BatteryAgent : Agent
    {
        /// <summary>
        /// Set by GenerateBatteryResult before the signature check and copied into TestVersion of
        /// each record built afterward; it stays null until that step is reached.
        /// </summary>
        private string _batteryTestVersion;
        private readonly static ILog LOG = LogManager.GetLogger(typeof(BatteryAgent));

        //get test result path
        private readonly string _batteryTestResultPath = string.Format(@"{0}\MellaDor\IXVEVO Support Framework\Resources\Temp\Battery.xml", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));

        public override string Name
        {
            get { return "Battery"; }
        }

        public override Type DataClassType
        {
            get { return typeof(BatteryDataClass); }
        }

        public override WindowsEventCodes DefaultErrorCode
        {
            get { return WindowsEventCodes.EVENT_ACTIVE_HEALTH_BATTERY; }
        }

        /// <summary>
        /// After a successful run, merges the freshly parsed records with those read from
        /// agentStateFile, saves the merge's ToWrite list back to the state file and returns its
        /// ToReturn list. The result XML is then deleted, with any error ignored, so a later run
        /// does not find this run's output.
        /// </summary>
        private List<DataClass> GetNewDataClasses(FileInfo agentStateFile)
        {
            var result = new List<BatteryDataClass>();
            if (this.GenerateBatteryResult() == 0)
            {
                var doc = this.GetXmlResult();
                var documentElement = doc.DocumentElement;

                // An empty document yields no new records, but the stored entries are still merged
                // and returned.
                var nodes = documentElement.SelectNodes("result");
                foreach (XmlElement node in nodes)
                {
                    //a result without battery data means the test failed
                    if (node.SelectSingleNode("p[@i=1]") == null)
                    {
                        // If r[@i=6] is absent or not an integer, int.Parse throws, the exception
                        // is swallowed and the element is reported as a failure, with the code
                        // shown as the raw text or "[unknown]".
                        string testResult = SelectStr(node, "r[@i=6]");
                        try
                        {
                            int resultInt = int.Parse(testResult);
                            //skip missing battery nodes
                            if (resultInt == 96)
                            {
                                LOG.Warn("Battery not installed, skipping this result");
                                // Code 96 only writes a log line, with no event log entry.
                                continue;
                            }
                        }
                        catch (Exception) { }
                        var message = "BatteryCheck failed. Result code is " + (testResult ?? "[unknown]");
                        EventLogUtils.WriteEntryInEvents(message, EventLogEntryType.Warning, WindowsEventCodes.EVENT_ACTIVE_HEALTH_BATTERY_TEST_FAILURE);
                        LOG.Warn(message);
                        continue;
                    }

                    // A missing p or r node becomes 0 for integer fields and null for string
                    // fields. BatteryInstance is "primary" only when r[@i=5] is exactly "0", so a
                    // missing node gives "secondary". DateTime is the parse time, not a time from
                    // the test.
                    var batteryDataClass = new BatteryDataClass()
                    {
                        DesignCapacity = this.SelectInt(node, "p[@i=1]"),
                        FullChargeCapacity = this.SelectInt(node, "p[@i=2]"),
                        RemainingCapacity = this.SelectInt(node, "p[@i=3]"),
                        MaxError = this.SelectInt(node, "p[@i=4]"),
                        CycleCount = this.SelectInt(node, "p[@i=5]"),
                        Temperature = this.SelectInt(node, "p[@i=6]"),
                        Voltage = this.SelectInt(node, "p[@i=7]"),
                        Current = this.SelectInt(node, "p[@i=8]"),
                        DesignVoltage = this.SelectInt(node, "p[@i=9]"),
                        StatusRegister = this.SelectInt(node, "p[@i=10]"),
                        CellVoltage1 = this.SelectInt(node, "p[@i=11]"),
                        CellVoltage2 = this.SelectInt(node, "p[@i=12]"),
                        CellVoltage3 = this.SelectInt(node, "p[@i=13]"),
                        CellVoltage4 = this.SelectInt(node, "p[@i=14]"),
                        SerialNumber = this.SelectStr(node, "p[@i=15]"),
                        Manufacturer = this.SelectStr(node, "p[@i=16]"),
                        CTNumber = this.SelectStr(node, "p[@i=17]"),
                        SystemSupported = this.SelectInt(node, "r[@i=3]"),
                        InstalledCount = this.SelectInt(node, "r[@i=4]"),
                        BatteryInstance = (this.SelectStr(node, "r[@i=5]") == "0") ? "primary" : "secondary",
                        TestResult = this.SelectStr(node, "r[@i=6]"),
                        TestVersion = this._batteryTestVersion,
                        DateTime = DateTime.Now,
                        Detected = "detected"
                    };
                    result.Add(batteryDataClass);
                }
            }
            else
            {
                string message = string.Format("BatteryCheck.exe didn't return 0 as result.");
                EventLogUtils.WriteEntryInEvents(message, EventLogEntryType.Warning, WindowsEventCodes.EVENT_ACTIVE_HEALTH_BATTERY_TEST_RUN_FAILURE);
                LOG.Error(message);
                // Returning here skips the merge and the delete, so the state file and any result
                // XML stay as they were.
                return new List<DataClass>();
            }

            // A null result is treated as no stored entries, so the first run merges against an
            // empty list.
            var storedResult = DataClassUtils.DeserializeArrayFromJson<BatteryDataClass>(agentStateFile);
            var oldResult = new List<BatteryDataClass>();
            if (storedResult != null)
                oldResult.AddRange(storedResult);

            var merged = DataClassUtils.CombineEntries(oldResult, result);
            FileVersioning.Instance.AddJsonSerializable(agentStateFile, merged.ToWrite.ConvertAll(item => (DataClass)item));

            //delete test result
            try
            {
                if (File.Exists(_batteryTestResultPath))
                    File.Delete(_batteryTestResultPath);
            }
            catch (Exception) { }//ignore all exceptions

            // Freshly parsed records are always "detected", so this only restamps entries marked
            // "missing" that came through the merge.
            merged.ToReturn.ForEach(dataClass =>
            {
                if (dataClass.Detected == "missing")
                {
                    dataClass.DateTime = DateTime.Now;
                }
            });

            return merged.ToReturn.ConvertAll(obj => (DataClass)obj);
        }

        public override void CollectNewDataClasses(FileInfo agentStateFile, IDataClassCollector dataClassColector)
        {
            // Runs the whole test, parse and merge cycle synchronously, which can block for about
            // a minute of waiting on another instance plus the test's own runtime.
            this.GetNewDataClasses(agentStateFile).ForEach(dataClass => dataClassColector.Collect(this, dataClass, true));
        }

        protected virtual XmlDocument GetXmlResult()
        {
            XmlDocument doc = new XmlDocument();
            // Prohibiting DTD processing makes a document containing a DTD throw an XmlException
            // instead of loading; a missing file also throws, and nothing here catches either.
            using (XmlReader reader = XmlReader.Create(_batteryTestResultPath, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit }))
            {
                doc.Load(reader);
            }
            return doc;
        }

        /// <summary>
        /// Returns 1 for each local refusal and otherwise the test's exit code, so a refusal looks
        /// the same as a test that exited with 1.
        /// </summary>
        protected virtual int GenerateBatteryResult()
        {
            //check if caslcontrol exists
            if (!CaslUtils.CaslPresent)
            {
                String info = "No CASL installed";
                EventLogUtils.WriteEntryInEvents(info, EventLogEntryType.Information, WindowsEventCodes.EVENT_ACTIVE_HEALTH_BATTERY_NO_CASL);
                LOG.Info(info);
                return 1;
            }

            bool supported;
            try
            {
                // Any failure reading this CASL value returns 1 without a log line or event log
                // entry.
                supported = CaslUtils.GetCaslValue<bool>("Battery.Info.Supported");
                LOG.DebugFormat("Battery Info Supported = {0}", supported);
                if (!supported)
                {
                    String info = "Not supported by CASL";
                    EventLogUtils.WriteEntryInEvents(info, EventLogEntryType.Warning, WindowsEventCodes.EVENT_ACTIVE_HEALTH_BATTERY_NOT_SUPPORTED_BY_CASL);
                    LOG.Warn(info);
                    return 1;
                }
            }
            catch (Exception)
            {
                return 1;
            }

            var path = Path.Combine(this.AdditionalExecutableDataFolder, "BatteryTest.exe");
            // Read before the signature check, so the version is recorded even when execution is
            // then refused.
            this._batteryTestVersion = GetBatteryTestVersion(path);

            //check signature
            var file = new FileInfo(path);
            if (!SecurityUtils.VerifyFileSignature(file, "CN=MellaDor Company, OU=Digital ID Class 3 - Microsoft Software Validation v2, O=MellaDor Company, L=Andover, S=Massachusetts, C=US"))
            {
                string errorMessage = string.Format("BatteryTest executable didn't pass digital signature validation. Execution aborted: [{0}]", file.FullName);
                EventLogUtils.WriteEntryInEvents(errorMessage, EventLogEntryType.Error, WindowsEventCodes.EVENT_ACTIVE_HEALTH_BATTERY_INVALID_SIGNATURE);
                LOG.Error(errorMessage);
                return 1;
            }

            //check if battery test is currently running. wait for 1 min
            String batteryTestName = "BatteryTest";
            // Starting at -1 makes the pre-increment test checks 0 to 5: at most six 10-second
            // sleeps. If an instance is still found at check 5, counter becomes 6, the loop ends
            // without another process check and the method returns 1.
            var counter = -1;
            while (++counter < 6 && Process.GetProcessesByName(batteryTestName).Length != 0)
            {
                LOG.InfoFormat("BatteryTest is running, waiting for 10s");
                Thread.Sleep(10000);
            }

            if (counter >= 6)
            {
                LOG.WarnFormat("External BatteryTest didn't finish in able time");
                return 1;
            }

            LOG.Info("Launching BatteryTest...");
            var start = DateTime.UtcNow;
            // The test runs hidden with no shell; GetNewDataClasses later reads the XML from
            // _batteryTestResultPath.
            using (var process = Process.Start(new ProcessStartInfo()
            {
                CreateNoWindow = true,
                FileName = path,
                WindowStyle = ProcessWindowStyle.Hidden,
                UseShellExecute = false
            }))
            {
                process.WaitForExit();
                LOG.InfoFormat("BatteryCheck finished with result {0} in {1}ms", process.ExitCode, (DateTime.UtcNow - start).TotalMilliseconds);

                return process.ExitCode;
            }
        }

        protected virtual string GetBatteryTestVersion(String batteryTestPath)
        {
            // ProductVersion is null when the file has no version resource; that null is stored as
            // is.
            return FileVersionInfo.GetVersionInfo(batteryTestPath).ProductVersion;
        }

        private string SelectStr(XmlElement node, string xpath)
        {
            var xmlNode = node.SelectSingleNode(xpath);
            return xmlNode == null ? null : xmlNode.InnerText;
        }

        private int SelectInt(XmlElement node, string xpath)
        {
            var xmlNode = node.SelectSingleNode(xpath);
            // An absent node gives 0, so a missing reading cannot be told from a real zero;
            // present text that is not numeric makes Convert.ToInt32 throw out of
            // GetNewDataClasses.
            return xmlNode == null || xmlNode.InnerText == null ? 0 : Convert.ToInt32(xmlNode.InnerText);
        }
    }
}
