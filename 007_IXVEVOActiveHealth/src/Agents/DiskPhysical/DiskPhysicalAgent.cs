/*
 * Collects physical disk inventory from the WMI Win32_DiskDrive class, adds serial number and
 * drive type from SMART data loaded from a shared DiskCheck folder, and merges the result with
 * entries kept in a JSON state file. CollectNewDataClasses drives the run. GetNewDataClasses
 * checks the DiskCheck executable's signature, reads stored entries, queries WMI and builds one
 * entry per row. It then attaches SMART data by disk index, combines old and new lists, rewrites
 * or deletes the state file, and returns the entries for the collector. The protected virtual
 * helpers keep WMI, SMART and signature access replaceable by a subclass.
 */
using IXVEVO.ActiveHealth.DataClasses.DiskPhysical;
using IXVEVO.ActiveHealth.Commons.Objects;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using IXVEVO.ActiveHealth.Commons;
using log4net;
using IXVEVO.ActiveHealth.Commons.Utils;
using IXVEVO.ActiveHealth.Commons.Interfaces;

namespace IXVEVO.ActiveHealth.Agents.DiskPhysical
{
    public class DiskPhysicalAgent : Commons.Agent
    {

        private static readonly ILog LOG = LogManager.GetLogger(typeof(IXVEVO.ActiveHealth.Agents.DiskPhysical.DiskPhysicalAgent));

        public override string Name => "DiskPhysical";

        public override Type DataClassType => typeof(DiskPhysicalDataClass);

        public override WindowsEventCodes DefaultErrorCode => WindowsEventCodes.DiskPhysicalErrorCode;

        /// <summary>
        /// Returns null when the signature check fails, and an empty list when WMI cannot be
        /// queried or iterated; in both cases the state file is left untouched.
        /// </summary>
        private List<DataClass> GetNewDataClasses(FileInfo agentStateFile)
        {
            //if the executable is not signed do not run it and return null
            if (!ExecutableIsSigned())
            {
                return null;
            }

            List<DiskPhysicalDataClass> existingEntries =
                (List<DiskPhysicalDataClass>)DataClassUtils.DeserializeArrayFromJson<DiskPhysicalDataClass>(agentStateFile);

            // A null result from the helper becomes an empty list, so every disk found this run
            // counts as new.
            if (existingEntries == null)
            {
                existingEntries = new List<DiskPhysicalDataClass>();
            }

            List<DiskPhysicalDataClass> newEntries = new List<DiskPhysicalDataClass>();

            AgentDataQuery results;
            // Query creation has its own try, so a WMI failure ends the run with an empty list
            // instead of an exception reaching the collector.
            try
            {
                results = GetWmiQueryResult();
            }
            catch (Exception e)
            {
                string warning = $"Error while fetching values from WMI: {e.Message}";
                LOG.Warn(warning, e);
                EventLogUtils.WriteEntryInEvents(warning, EventLogEntryType.Warning, WindowsEventCodes.DiskPhysicalInitError);
                return new List<DataClass>();
            }

            try
            {
                // Each WMI row becomes one entry. A row that fails to parse is logged and skipped,
                // while an error from MoveNext itself discards all rows gathered so far.
                while (results.MoveNext())
                {
                    DiskPhysicalDataClass newEntry = new DiskPhysicalDataClass();

                    // This data class is considered detectable
                    newEntry.Detected = "detected";

                    try
                    {
                        newEntry.Name = results.ReadString("Name");
                        newEntry.Manufacturer = results.ReadString("Manufacturer");
                        newEntry.Model = results.ReadString("Model");
                        // Integer division turns bytes into mebibytes and drops the remainder:
                        // 500107862016 / 1024 / 1024 gives 476940.
                        newEntry.Size = (results.ReadLong("Size") / 1024 / 1024);
                        newEntry.DriveSN = results.ReadString("SerialNumber");
                        // Index is the key used later to match this disk with its SMART data.
                        newEntry.Index = results.ReadInt("Index");
                        newEntry.FirmwareRevision = results.ReadString("FirmwareRevision");
                        newEntry.InterfaceType = results.ReadString("InterfaceType");
                        newEntry.DriveStatus = results.ReadString("Status");
                        newEntry.Partitions = results.ReadInt("Partitions");
                        newEntry.SectorsPerTrack = results.ReadInt("SectorsPerTrack");
                        newEntry.TotalCylinders = results.ReadLong("TotalCylinders");
                        newEntry.TotalHeads = results.ReadInt("TotalHeads");
                        newEntry.TotalSectors = results.ReadLong("TotalSectors");
                        newEntry.TotalTracks = results.ReadLong("TotalTracks");
                        newEntry.TracksPerCylinder = results.ReadInt("TracksPerCylinder");
                        newEntry.DateTime = DateTime.Now; //Collected timestamp

                        newEntries.Add(newEntry);
                    }
                    catch (Exception e)
                    {
                        LOG.Warn("Could not parse DiskPhysical", e);
                        EventLogUtils.WriteEntryInEvents($"Could not parse DiskPhysical: {e.ToString()}", EventLogEntryType.Error, WindowsEventCodes.DiskPhysicalParseError);
                    }
                }
            }
            catch (Exception e)
            {
                string warning = $"Error while iterating values from WMI: {e.Message}";
                LOG.Warn(warning, e);
                EventLogUtils.WriteEntryInEvents(warning, EventLogEntryType.Warning, WindowsEventCodes.DiskPhysicalIterateValuesError);
                return new List<DataClass>();
            }

            // SMART data is loaded once per run, after WMI parsing, and is looked up by the same
            // disk index.
            Dictionary<int, SmartDiskAttributes> smartEntries = GetSmartAttributes();

            foreach (DiskPhysicalDataClass newEntry in newEntries)
            {
                // Zero out value
                newEntry.DriveSN = null;
                newEntry.Type = null;

                // DriveSN and Type come only from SMART data, so the WMI serial does not survive
                // this loop, and a disk with no SMART entry for its index keeps both null.
                if (smartEntries.ContainsKey(newEntry.Index))
                {
                    var drive = smartEntries[newEntry.Index];
                    newEntry.DriveSN = drive.DriveSerialNumber;
                    newEntry.Type = drive.DriveType;
                }
            }

            // Combine with existing entries
            MergedLists<DiskPhysicalDataClass> data = DataClassUtils.CombineEntries(existingEntries, newEntries);

            // Record back to the state file
            if (agentStateFile != null)
            {
                // An empty ToWrite deletes the state file, so no stored entries remain for the
                // next run.
                if (data.ToWrite.Count > 0)
                {
                    FileVersioning.Instance.AddJsonSerializable(agentStateFile,
                        data.ToWrite.ConvertAll(item => (DataClass)item));
                }
                else
                {
                    agentStateFile.Delete();
                }
            }

            // This agent never assigns "missing" itself, so such entries come from stored or
            // merged data; only they get the current time, while detected entries keep their
            // collection time.
            data.ToReturn.ForEach(delegate (DiskPhysicalDataClass dataClass)
            {
                // For debugging and alerting only
                if (dataClass.Detected == "missing")
                {
                    dataClass.DateTime = DateTime.Now; //Timestamp for when message was sent
                }
            });

            return data.ToReturn.ConvertAll(obj => (DataClass)obj);
        }

        public override void CollectNewDataClasses(FileInfo agentStateFile, IDataClassCollector dataClassColector)
        {
            // A null result from a failed signature check is skipped by the null-conditional call;
            // otherwise each returned entry goes to the collector with this agent as its source.
            var dataClasses = GetNewDataClasses(agentStateFile);

            dataClasses?.ForEach(dataClass => dataClassColector.Collect(this, dataClass, true));
        }

        /// <summary>
        /// Obtain smart attributes
        /// </summary>
        protected virtual Dictionary<int, SmartDiskAttributes> GetSmartAttributes()
        {
            // Both the DiskCheck data folder and its executable folder go to the loader, whose
            // result is keyed by disk index.
            string additionalShared = AdditionalSharedDataFolder("DiskCheck");
            string additionalSharedExecutable = AdditionalSharedExecutableDataFolder("DiskCheck");
            return DiskCheckUtils.LoadDiskAttributes(additionalShared, additionalSharedExecutable);
        }

        /// <summary>
        /// Checks whether the disk check executable passes digital signature validation.
        /// If it doesn't, the error is logged and the executable is not run.
        /// </summary>
        protected virtual bool ExecutableIsSigned()
        {
            // GetNewDataClasses calls this before any other work, so a failed check also prevents
            // the WMI query and the state file update.
            string additionalSharedExecutableDataFolder = AdditionalSharedExecutableDataFolder("DiskCheck");

            if (DiskCheckUtils.ExecutableIsSigned(additionalSharedExecutableDataFolder))
            {
                return true;
            }

            string warning = $"DiskPhysical executable didn't pass digital signature validation. Execution aborted: [{Path.Combine(additionalSharedExecutableDataFolder, "ETD_GetSMART.exe")}]";
            EventLogUtils.WriteEntryInEvents(warning, EventLogEntryType.Error, WindowsEventCodes.DiskPhysicalProcessExeIsNotSignedError);
            LOG.Error(warning);

            return false;
        }

        /// <summary>
        /// Launches the WMI query.
        /// </summary>
        protected virtual AgentDataQuery GetWmiQueryResult()
        {
            // Selects all columns of every Win32_DiskDrive instance; the row loop reads the ones
            // it needs by name.
            return new AgentDataQuery("SELECT * FROM Win32_DiskDrive");
        }
    }
}
