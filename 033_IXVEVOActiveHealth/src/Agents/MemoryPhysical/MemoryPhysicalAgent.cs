/*
 * Reads every Win32_PhysicalMemory row through WMI, turns each one into a MemoryPhysicalDataClass
 * and hands the results to the collector. GetNewDataClasses builds the current list, then loads
 * the list saved in the agent state file and merges the two with DataClassUtils.CombineEntries.
 * The merge's ToReturn list is what the collector receives. Its ToWrite list, when not empty, is
 * added back to the same state file, so the file is read before it is written within one call.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using IXVEVO.ActiveHealth.Commons;
using IXVEVO.ActiveHealth.Commons.Interfaces;
using IXVEVO.ActiveHealth.Commons.Objects;
using IXVEVO.ActiveHealth.Commons.Utils;
using log4net;
using IXVEVO.ActiveHealth.DataClasses.MemoryPhysical;

namespace IXVEVO.ActiveHealth.Agents.MemoryPhysical
{
    public class MemoryPhysicalAgent : Agent
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(MemoryPhysicalAgent));

        public override string Name
        {
            get { return "MemoryPhysical"; }
        }

        public override Type DataClassType
        {
            get
            {
                return typeof(MemoryPhysicalDataClass);
            }
        }

        public override WindowsEventCodes DefaultErrorCode
        {
            get { return WindowsEventCodes.ERROR_AGENT_MEMORYPHYSICAL; }
        }

        /// <summary>
        /// Virtual so a subclass can supply a different query; it is only called inside a try, so a
        /// failure while building the query is caught by the caller.
        /// </summary>
        protected virtual AgentDataQuery GetWmiQuery()
        {
            return new AgentDataQuery("SELECT * FROM Win32_PhysicalMemory");
        }

        /// <inheritdoc />
        public override void CollectNewDataClasses(FileInfo agentStateFile, IDataClassCollector dataClassColector)
        {
            // Each merged entry is passed to the collector separately, in the order of the
            // ToReturn list.
            this.GetNewDataClasses(agentStateFile).ForEach(dataClass =>
                dataClassColector.Collect(this, dataClass, true));
        }

        private List<DataClass> GetNewDataClasses(FileInfo agentStateFile)
        {
            List<MemoryPhysicalDataClass> memoryDataList = new List<MemoryPhysicalDataClass>();
            // read values from wmi
            AgentDataQuery wmiIterator;

            try
            {
                // If the query cannot be created, an empty list is returned at once, and the state
                // file is neither read nor written in that run.
                wmiIterator = this.GetWmiQuery();
            }
            catch (Exception e)
            {
                string warning = "Error while fetching values from WMI: " + e.Message;
                LOG.Warn(warning, e);
                EventLogUtils.WriteEntryInEvents(
                    warning, 
                    EventLogEntryType.Warning, 
                    WindowsEventCodes.ERROR_AGENT_MEMORYPHYSICAL_WMI_QUERY_FAILED);
                return new List<DataClass>();
            }

            while (wmiIterator.MoveNext())
            {
                // Each row has its own try, so a row whose properties fail to read is logged and
                // skipped while the other modules are still collected.
                try
                {
                    // Capacity is turned from bytes into whole MiB by integer division, e.g.
                    // 8589934592 / 1024 / 1024 = 8192. Every live reading is stamped with the
                    // current time and marked "detected".
                    memoryDataList.Add(new MemoryPhysicalDataClass
                    {
                        MemorySn = wmiIterator.ReadString("SerialNumber"),
                        BankLabel = wmiIterator.ReadString("BankLabel"),
                        Capacity = wmiIterator.ReadUlong("Capacity") / 1024 / 1024,
                        DeviceLocator = wmiIterator.ReadString("DeviceLocator"),
                        Manufacturer = wmiIterator.ReadString("Manufacturer"),
                        PartNumber = wmiIterator.ReadString("PartNumber"),
                        PositionInRow = wmiIterator.ReadUint("PositionInRow"),
                        Speed = wmiIterator.ReadUint("Speed"),
                        DateTime = DateTime.Now,
                        DataWidth = wmiIterator.ReadUshort("DataWidth"),
                        FormFactor = wmiIterator.ReadUshort("FormFactor"),
                        MemoryType = wmiIterator.ReadUshort("MemoryType"),
                        TotalWidth = wmiIterator.ReadUshort("TotalWidth"),
                        TypeDetail = wmiIterator.ReadUshort("TypeDetail"),
                        Detected = "detected"
                    });
                }
                catch (Exception e)
                {
                    string warning = "Exception parsing Memory data: " + e.Message;
                    LOG.Warn(warning, e);
                    EventLogUtils.WriteEntryInEvents( 
                        warning, 
                        EventLogEntryType.Warning,
                        WindowsEventCodes.ERROR_AGENT_MEMORYPHYSICAL_WMI_RESULT_PARSING);
                }
            }
            List<MemoryPhysicalDataClass> memoryDataListPrevious =
               (List<MemoryPhysicalDataClass>)DataClassUtils.DeserializeArrayFromJson<MemoryPhysicalDataClass>(agentStateFile);
            // A null result from deserializing is replaced by an empty list, so the merge still
            // runs on a first run.
            if (memoryDataListPrevious == null)
            {
                memoryDataListPrevious = new List<MemoryPhysicalDataClass>();
            }
            MergedLists<MemoryPhysicalDataClass> merged = DataClassUtils.CombineEntries(memoryDataListPrevious, memoryDataList);
            merged.ToReturn.ForEach(dataClass =>
            {
                // Only entries whose Detected value is "missing" get a new timestamp; all other
                // merged entries keep the DateTime they already carry.
                if (dataClass.Detected == "missing")
                {
                    dataClass.DateTime = DateTime.Now;
                }
            });
            // The state file gets a new entry only when the merge reports something to write.
            if (merged.ToWrite.Count > 0)
            {
                FileVersioning.Instance.AddJsonSerializable(
                    agentStateFile,
                    merged.ToWrite.ConvertAll(item => (DataClass)item));
            }
            // Converts the typed list to the base DataClass list that CollectNewDataClasses
            // forwards.
            return merged.ToReturn.ConvertAll(obj => (DataClass)obj);
        }
    }
}
