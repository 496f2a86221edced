/*
 * Reads the machine's logical disks from WMI, turns each row into a DiskLogicalDataClass, and
 * merges the fresh rows with the previous run's rows loaded from a JSON state file. Each disk's
 * Encryption flag is looked up in a set of drive letters whose Win32_EncryptableVolume
 * ProtectionStatus is 1, read from the MicrosoftVolumeEncryption namespace. The merge result has
 * two lists: ToWrite goes back into the state file, or the file is deleted when ToWrite is empty,
 * and ToReturn is handed to the collector. The disk query and the encrypted-volume lookup are
 * virtual and can be overridden.
 */
using IXVEVO.ActiveHealth.Commons;
using IXVEVO.ActiveHealth.Commons.Objects;
using IXVEVO.ActiveHealth.Commons.Utils;
using IXVEVO.ActiveHealth.DataClasses.DiskLogical;
using log4net;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using IXVEVO.ActiveHealth.Commons.Interfaces;
using Newtonsoft.Json;

namespace IXVEVO.ActiveHealth.Agents.DiskLogical
{

    public class DiskLogicalAgent : Agent
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(DiskLogicalAgent));

        public override string Name
        {
            get { return "DiskLogical"; }
        }

        public override Type DataClassType
        {
            get { return typeof(DiskLogicalDataClass); }
        }

        public override WindowsEventCodes DefaultErrorCode
        {
            get { return WindowsEventCodes.AGENT_DISKLOGICAL_DEFAULT_ERROR_CODE; }
        }


        /// <summary>
        /// The caller catches any exception thrown while building this query, logs it, and returns
        /// an empty list without touching the state file.
        /// </summary>
        protected virtual AgentDataQuery GetWmiQuery()
        {
            return new AgentDataQuery("SELECT * FROM Win32_LogicalDisk");
        }

        /// <summary>
        /// The keys are DriveLetter values, and VolumeIsEncrypted matches them against
        /// Win32_LogicalDisk DeviceID, so both must use the same drive form. The set is empty when
        /// no volume reports ProtectionStatus 1.
        /// </summary>
        protected virtual HashSet<string> GetEncryptedVolumes()
        {
            HashSet<string> volumes = new HashSet<string>();

            var wmiQuery = new AgentDataQuery(
                "SELECT DriveLetter, ProtectionStatus " + 
                "FROM Win32_EncryptableVolume WHERE ProtectionStatus = 1",
                "root\\cimv2\\Security\\MicrosoftVolumeEncryption");

            while (wmiQuery.MoveNext())
            {
                volumes.Add(wmiQuery.ReadString("DriveLetter"));
            }

            return volumes;
        }

        /// <summary>
        /// Returns false, not null, when either argument is null. A failed encrypted-volume lookup
        /// therefore reports every disk as unencrypted.
        /// </summary>
        protected virtual bool VolumeIsEncrypted(string name, HashSet<string> volumes)
        {
            if (name == null || volumes == null)
            {
                return false;
            }

            return volumes.Contains(name);
        }

        /// <summary>
        /// Builds the fresh rows, merges them with the stored ones, updates the state file and
        /// returns the merged entries. It returns an empty list on a query failure or an iteration
        /// failure.
        /// </summary>
        private List<DataClass> GetNewDataClasses(FileInfo agentStateFile)
        {
            List<DiskLogicalDataClass> previousDiskLogicalDataClasses =
                (List<DiskLogicalDataClass>) DataClassUtils.DeserializeArrayFromJson<DiskLogicalDataClass>(agentStateFile);

            // A missing or unreadable state file gives a null result. Treating that as an empty
            // list makes every current disk count as new for the merge.
            if (previousDiskLogicalDataClasses == null)
                previousDiskLogicalDataClasses = new List<DiskLogicalDataClass>();

            var freshDiskLogicalDataClasses = new List<DiskLogicalDataClass>();

            AgentDataQuery query;
            try
            {
                query = GetWmiQuery();
            }
            catch (Exception e)
            {
                var error = string.Format("Error while fetching values from WMI: {0}", e.Message);
                LOG.Warn(error, e);
                EventLogUtils.WriteEntryInEvents(error, EventLogEntryType.Warning, WindowsEventCodes.AGENT_DISKLOGICAL_ERROR_FETCHING_WMI_LOGICALDISK);
                return new List<DataClass>();
            }

            try
            {
                HashSet<string> encryptedVolumes;
                try
                {
                    encryptedVolumes = GetEncryptedVolumes();
                }
                catch (Exception e)
                {
                    LOG.WarnFormat("Could not read encrypted volumes: {0}", e.ToString());
                    // A failure here is only logged and does not stop collection. The null set
                    // makes VolumeIsEncrypted return false for every disk.
                    encryptedVolumes = null;
                }

                // The outer catch drops the rows read before a failure, and nothing is merged.
                while (query.MoveNext())
                {
                    // A row that fails to parse is logged and skipped, and iteration continues
                    // with the next row.
                    try
                    {
                        // Sizes are converted from bytes to whole MiB by integer division. For
                        // example, 500107862016 / 1024 / 1024 gives 476940, and the remainder is
                        // dropped.
                        freshDiskLogicalDataClasses.Add(new DiskLogicalDataClass
                        {
                            DateTime = System.DateTime.Now,
                            Detected = "detected",
                            LogicalID = query.ReadString("DeviceID"),
                            VolumeName = query.ReadString("VolumeName"),
                            DiskSN = query.ReadString("VolumeSerialNumber"),
                            FileSystem = query.ReadString("FileSystem"),
                            Size = query.ReadLong("Size") / 1024 / 1024,
                            FreeSpace = query.ReadLong("FreeSpace") / 1024 / 1024,
                            Compressed = query.ReadBool("Compressed"),
                            Encryption = VolumeIsEncrypted(query.ReadString("DeviceID"), encryptedVolumes)
                        });
                    }
                    catch (Exception e)
                    {
                        LOG.WarnFormat("Could not parse DiskLogical: {0}", e.ToString());
                        EventLogUtils.WriteEntryInEvents(string.Format("Could not parse DiskLogical: {0}", e.ToString()), EventLogEntryType.Error, WindowsEventCodes.AGENT_DISKLOGICAL_ERROR_PARSING_WMI_LOGICALDISK);
                    }
                }

            }
            catch (Exception e)
            {
                LOG.WarnFormat("Error iterating on DiskLogical. Fetched {0} records. Exception is {1}", freshDiskLogicalDataClasses.Count, e.ToString());
                EventLogUtils.WriteEntryInEvents(string.Format("Error iterating on DiskLogical. Fetched {0} records. Exception is: {1}", freshDiskLogicalDataClasses.Count, e.ToString()), EventLogEntryType.Error, WindowsEventCodes.AGENT_DISKLOGICAL_ERROR_ITERATING_WMI_LOGICALDISK);
                // Returning here leaves the state file as it was, so the next run merges against
                // the same previous rows.
                return new List<DataClass>();
            }

            var mergedDiskLogicalDataClasses = DataClassUtils.CombineEntries(previousDiskLogicalDataClasses, freshDiskLogicalDataClasses);

            if (agentStateFile != null)
            {
                // Deleting the file when there is nothing to write means the next run starts from
                // an empty previous list.
                if (mergedDiskLogicalDataClasses.ToWrite.Count > 0)
                    FileVersioning.Instance.AddJsonSerializable(agentStateFile, mergedDiskLogicalDataClasses.ToWrite.ConvertAll<DataClass>(item => item));
                else
                    agentStateFile.Delete();
            }
               
            
            // Fresh rows are built with Detected set to "detected". Any returned row marked
            // "missing" is stamped with the current time.
            mergedDiskLogicalDataClasses.ToReturn.ForEach(dataClass => { if (dataClass.Detected == "missing") dataClass.DateTime = DateTime.Now; });

            return mergedDiskLogicalDataClasses.ToReturn.ConvertAll<DataClass>(obj => obj);
        }
        
        public override void CollectNewDataClasses(FileInfo agentStateFile, IDataClassCollector dataClassColector)
        {
            var list = GetNewDataClasses(agentStateFile);
            // Every merged entry from ToReturn is passed to the collector with this agent as its
            // source.
            list.ForEach(dataClass => dataClassColector.Collect(this, dataClass, true));
        }
    }
}
